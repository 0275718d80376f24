/*
 * View-model nodes for the reference tree, each wrapping one RefGroup. A node copies the group's
 * name and, for groups flagged EnableHighlight, the span of referenced text to highlight. Nodes
 * start expanded, with rename disabled and the context menu cleared, and SaveModel writes nothing
 * back.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;

namespace ZALVIRIO.SCADA.Reference.ViewModel
{
    public class ReferenceTreeNodeViewModel : TreeNodeBaseViewModel
    {
        private string _Name;
        public override string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // PropertyChanged is raised only when the name actually changes.
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public ReferenceTreeNodeViewModel()
        {
            ContextMenu?.Clear();
            AllowReName = false;
            IsExpanded = true;
        }

        /// <summary>
        /// Model must be set before LoadModel, which reads it.
        /// </summary>
        public ReferenceTreeNodeViewModel(RefGroup model):this()
        {
            Model = model;
            LoadModel();
        }

        /// <summary>
        /// 实现基类
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return new ReferenceTreeNodeViewModel();
        }

        public override void LoadModel()
        {
            RefGroup model = Model as RefGroup;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            Name = model.Name;

            if (model.EnableHighlight)
            {
                HightlightTreeViewItemTextBlockVisibility = Visibility.Visible;
                // The start is ColumnIndex minus one; for example, ColumnIndex 5 and Value "Tag1"
                // highlight 4 characters starting at index 4.
                HighlightTextStartIndex = model.RefValue.ColumnIndex - 1;
                HighlightTextLength = model.RefValue.Value.Length;
            }
            
        }
        public override void SaveModel()
        {
        }
    }
    /// <summary>
    /// Plain tree data built by ReferenceDisplayView; ChildGroups starts as an empty list, so it is
    /// non-null unless replaced.
    /// </summary>
    public class RefGroup
    {
        public List<RefGroup> ChildGroups { get; set; } = new List<RefGroup>();
        public RefGroup(Common.Reference.RefValue refValue)
        {
            RefValue = refValue;
        }
        public Common.Reference.RefValue RefValue { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public bool EnableHighlight { get; set; }
    }
}
