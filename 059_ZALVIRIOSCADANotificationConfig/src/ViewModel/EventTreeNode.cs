/*
 * Tree node that keeps three-state check boxes consistent between a node, its children and its
 * parent.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class EventTreeNode : TreeNodeNomalViewModel
    {

        /// <summary>
        /// A definite true or false is pushed down to every child, while null leaves the children
        /// as they are. The parent is then recomputed from all its children. All true gives true,
        /// all false gives false, and any mix or any null gives null; for example, children true
        /// and false give null.
        /// </summary>
        public override void NotifyChildChanged(bool? isChecked)
        {
            if (isChecked == true)
            {
                foreach (var item in this.ChildViewModels)
                {
                    item.IsChecked = true;
                }
            }
            else if (isChecked == false)
            {
                foreach (var item in this.ChildViewModels)
                {
                    item.IsChecked = false;
                }
            }
            if (this.ParentNode != null)
            {
                bool havetrue = false;
                bool havefalse = false;
                bool havenull = false;
                foreach (var item in this.ParentNode.ChildViewModels)
                {
                    if (item.IsChecked == true)
                    {
                        havetrue = true;
                    }
                    else if (item.IsChecked == false)
                    {
                        havefalse = true;
                    }
                    else
                    {
                        havenull = true;
                    }
                }
                if (havetrue && !havefalse && !havenull)
                {
                    this.ParentNode.IsChecked = true;
                }
                else if (havefalse && !havetrue && !havenull)
                {
                    this.ParentNode.IsChecked = false;
                }
                else
                {
                    this.ParentNode.IsChecked = null;
                }

            }
        }

    }
}
