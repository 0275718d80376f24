/*
 * Row model for a save-on-close list. Only IsCheck raises change notification, which keeps a bound
 * checkbox in step with the code; Content and Header are plain properties.
 */
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    /// <summary>
    /// 保存对话框中的一行：视图、标题与是否保存
    /// </summary>
    public class closeInfo : NotifyPropertyChanged
    {
        private bool _isCheck;

        public object Content { get; set; }

        public string Header { get; set; }

        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }
    }
}
