/*
 * Holds the chosen content items for a notification as grid rows, with the tool panel hidden.
 * LoadModel turns each key in ChooseContents into a ContentItemViewModel row. The row is labelled
 * with its display name from SourceContentsDic when the key is there, and with the key itself
 * otherwise. AddContents copies rows picked in another grid into this one, and RemoveContents
 * drops selected rows. SaveModel rebuilds ChooseContents from the rows in their current order, so
 * ChooseContents reflects grid edits only after SaveModel has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Notification;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class DesContentItemsViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; }

        public Dictionary<string, string> SourceContentsDic { get; set; }


        public List<string> ChooseContents { get; set; }


        /// <summary>
        /// No rows are built here; LoadModel reads both collections later, so they must be set
        /// before that call.
        /// </summary>
        public DesContentItemsViewModel(Dictionary<string, string> sourceContentsDic, List<string> chooseContents) : base()
        {
            this.HiddenToolPanel = true;
            this.SourceContentsDic = sourceContentsDic;
            this.ChooseContents = chooseContents;
        }

        /// <summary>
        /// Adds a single row; a null or empty key or display name adds nothing rather than a
        /// half-filled row.
        /// </summary>
        public void AddContent(string content, string displayName)
        {
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(displayName))
            {
                return;
            }
            this.AddChild(new ContentItemViewModel(content, displayName));
        }

        /// <summary>
        /// Each selected row is copied into a new ContentItemViewModel with the same key and name,
        /// so the source grid keeps its own instance. Null entries are skipped, and keys already
        /// present are not checked, so picking an item twice gives two rows.
        /// </summary>
        public void AddContents(System.Collections.IList SelectedRows)
        {
            if (SelectedRows == null)
            {
                return;
            }
            foreach (var item in SelectedRows)
            {
                if (item == null)
                {
                    continue;
                }
                var contentItem = item as ContentItemViewModel;
                this.AddChild(new ContentItemViewModel(contentItem.Content,contentItem.Name));
            }
        }

        /// <summary>
        /// Removes the given row objects themselves, by reference; null entries are skipped.
        /// </summary>
        public void RemoveContents(List<Object> SelectedRows)
        {
            if (SelectedRows == null)
            {
                return;
            }
            foreach (var item in SelectedRows)
            {
                if (item == null)
                {
                    continue;
                }
                var contentItem = item as ContentItemViewModel;
                this.RemoveChild(contentItem, true);
            }
        }

        /// <summary>
        /// A null or empty ChooseContents leaves the grid without rows. Example: ChooseContents
        /// ["A", "B"] with SourceContentsDic {A: "Alpha"} gives the rows (A, Alpha) and (B, B).
        /// </summary>
        public override void LoadModel()
        {
            if (ChooseContents == null || ChooseContents.Count <=0)
            {
                return;
            }
            foreach (var item in ChooseContents)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                // Keys missing from the dictionary still get a row, named by the key, so a chosen
                // value is kept even when the source no longer offers it.
                if (SourceContentsDic != null && SourceContentsDic.Count > 0 && SourceContentsDic.ContainsKey(item))
                {
                    this.AddChild(new ContentItemViewModel(item, SourceContentsDic[item]));
                }
                else
                {
                    this.AddChild(new ContentItemViewModel(item, item));
                }

            }
        }

   
        public override void SaveModel()
        {
            // ChooseContents is replaced with a fresh list rather than cleared, so a list
            // reference obtained before SaveModel keeps its old contents; with no rows the result
            // is an empty list, not null.
            this.ChooseContents = new List<string>();
            if (this.ChildViewModels?.Count > 0)
            {
                foreach (var item in this.ChildViewModels)
                {
                    var childItem = item as ContentItemViewModel;
                    this.ChooseContents.Add(childItem.Content);
                }
            }

        }




    }
}
