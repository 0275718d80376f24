/*
 * Lists the source contents that can still be picked. LoadModel shows every entry of
 * SourceContentsDic that is not already in ChooseContents. When both grids load from the same
 * data, a key therefore appears in at most one of them. Rows moved back through AddContents are
 * accepted only if their key exists in SourceContentsDic. SaveModel is empty, so this grid writes
 * no model data back.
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
    public class SourceContentItemsViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; }
        public Dictionary<string, string> SourceContentsDic { get; set; }

        public List<string> ChooseContents { get; set; }

        public SourceContentItemsViewModel(Dictionary<string, string> sourceContentsDic, List<string> chooseContents) : base()
        {
            this.HiddenToolPanel = true;
            this.SourceContentsDic = sourceContentsDic;
            this.ChooseContents = chooseContents;
        }



        /// <summary>
        /// Rows whose key is not in SourceContentsDic are not added, so chosen values the source no
        /// longer offers do not come back here. SourceContentsDic must be non-null when this runs.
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
                if (SourceContentsDic.ContainsKey(contentItem.Content))
                {
                    this.AddChild(new ContentItemViewModel(contentItem.Content, contentItem.Name));
                }

            }
        }

        /// <summary>
        /// Removes the given row objects by reference, skipping null entries.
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

        public override void LoadModel()
        {
            if (SourceContentsDic ==null ||SourceContentsDic.Count <= 0)
            {
                return;
            }
            // Collects chosen keys that exist in the source; a key listed twice in ChooseContents
            // makes Add throw ArgumentException.
            Dictionary<string, string> choosedDic = new Dictionary<string, string>();
            if (ChooseContents != null && ChooseContents.Count > 0)
            {
                foreach (var item in ChooseContents)
                {
                    if (string.IsNullOrEmpty(item) || !SourceContentsDic.ContainsKey(item))
                    {
                        continue;
                    }
                    choosedDic.Add(item, SourceContentsDic[item]);
                }
            }
            foreach (var item in SourceContentsDic)
            {
                // Entries with an empty key or display name are not offered. Example: source {One:
                // "First", Two: "Second"} with chosen [One] gives the single row (Two, Second).
                if (string.IsNullOrEmpty(item.Key) || string.IsNullOrEmpty(item.Value) || choosedDic.ContainsKey(item.Key))
                {
                    continue;
                }
                this.AddChild(new ContentItemViewModel(item.Key, item.Value));
            }
            
        }

        public override void SaveModel()
        {

        }


    }
}
