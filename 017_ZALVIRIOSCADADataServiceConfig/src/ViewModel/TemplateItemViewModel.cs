/*
 * Grid row for one message template, mapping a Template model to editable columns for name, topic
 * format, message format and description. LoadModel copies the model into properties and then
 * clears IsModify. SaveModel copies them back, creating a CustomFormat when topic text exists
 * without a topic template. The message format is not typed into the grid:
 * MessageOpenBrowserCommand opens a format dialog whose result replaces MessageTemplate, and the
 * grid shows only the shortened SubStringFormat. Renames are recorded in NameChangedCache and
 * passed to the reference view.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using syncFusion = Syncfusion.Licensing.SyncfusionLicenseProvider;
using IFormat = ZALVIRIO.SCADA.DataService.Templates.IFormat;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class TemplateItemViewModel : BaseCustomDataGridRow
    {
        protected override bool IsModelMap { get; set; } = true;

        #region 私有变量
        private string _description;

        /// <summary>
        /// Topic format object; its Format string is edited through TopicFormat and written back on
        /// save.
        /// </summary>
        private IFormat _topicTemplate;
        /// <summary>
        /// Message format object produced by the format dialog; MessageFormat mirrors its Format
        /// string.
        /// </summary>
        private IFormat _messageTemplate;
        private string _topicFormat;
        /// <summary>
        /// Display-only shortened copy of _messageFormat.
        /// </summary>
        private string _subStringFormat;
        private string _messageFormat;
        private string _formatName;

        #endregion

        public UICommand TopicOpenBrowserCommand { get; set; }
        public UICommand MessageOpenBrowserCommand { get; set; }
        public UICommand DeleteMessageStringCommand { get; set; }
        public UICommand DeleteTopicStringCommand { get; set; }

        /// <summary>
        /// A null template is replaced with an empty one, and LoadModel runs after Model is set so
        /// the properties reflect that template.
        /// </summary>
        public TemplateItemViewModel(TemplatesViewModel parent, Template template)
        {
            if (template == null)
                template = new Template();

            Parent = parent;
            Model = template;

            //打开编辑界面的Command
            MessageOpenBrowserCommand = new UICommand(MessageOpenBrowser);

            DeleteMessageStringCommand = new UICommand(DeleteMessageString);

            LoadModel();
        }

        /// <summary>
        /// Clears the message text and the template's Format, but keeps the template object and
        /// FormatName.
        /// </summary>
        private object DeleteMessageString(object[] paremeters)
        {
            MessageFormat = string.Empty;
            if (MessageTemplate != null)
                MessageTemplate.Format = string.Empty;

            return null;
        }

        private object DeleteTopicString(object[] paremeters)
        {
            TopicFormat = string.Empty;
            return null;
        }

        private object MessageOpenBrowser(object[] paremeters)
        {
            // A null result means the dialog was not confirmed, and the current template stays
            // unchanged.
            IFormat testResult = OpenConfigView(MessageTemplate);
            if (testResult != null)
            {
                MessageTemplate = testResult;
                MessageFormat = MessageTemplate.Format;
                FormatName = MessageTemplate.FormatType.ToString();
            }
            return null;
        }

        private IFormat OpenConfigView(IFormat format)
        {
            var formatViewModel = new FormatViewModel(format);
            // The Syncfusion license is registered every time the dialog opens, before the format
            // view is created.
            syncFusion.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            var formatCfgView = new DataServiceConfig.View.FormatConfig(formatViewModel);
            // ShowWindow returns a nullable bool; only true yields the view's Result, so false and
            // null both return null.
            bool? dialogResult = UICore.Workbench.ScadaWorkbenchManager.ShowWindow(formatCfgView.CreateWindowSetting());

            if (dialogResult == true)
            {
                return formatCfgView.Result;
            }
            else
            {
                return null;
            }
        }

        #region 公共属性

        [CustomDatagridCol(ColumnType.String, "名称", "Name", Order = 0)]
        public override string Name
        {
            get { return base.Name; }
            set 
            {
                // Only a real change is handled here; the PropertyChanged event below is raised
                // even when the value is unchanged.
                if (value != base.Name)
                {
                    // A rename is logged only when there was a previous non-empty name, so the
                    // first assignment from an empty name records nothing.
                    if (!string.IsNullOrEmpty(base.Name))
                    {
                        var model = new NameChangedCache();
                        model.OldName = base.Name;
                        model.NewName = value;
                        NameChangedCache.CacheList.Add(model);
                    }
                    base.Name = value;

                    // If a reference view instance is available, it is asked to display entries
                    // for the new FullName.
                    IReferenceView iReference = ScadaWindowManager.GetInstance<IReferenceView>();
                    //获取引用数据并进行替换
                    iReference?.Display(new string[] { FullName });
                }
                OnPropertyChanged("Name"); ;
            }
        }

        [CustomDatagridCol(ColumnType.String, "主题格式", "TopicFormat", Order = 1, MinWidth = 200)]
        public string TopicFormat
        {
            get { return _topicFormat; }
            set
            {
                // Typing in the topic column sets IsModify; SaveModel later copies this text into
                // TopicTemplate.Format.
                if (_topicFormat != value)
                {
                    _topicFormat = value;
                    IsModify = true;
                    OnPropertyChanged("TopicFormat");
                }
            }
        }

        /// <summary>
        /// Shown as the message-format column. The chooser and delete buttons bind to the commands
        /// by name, and the text cannot be edited directly.
        /// </summary>
        [CustomDatagridCol(ColumnType.SSelect, "消息格式", "SubStringFormat", Order = 2, MinWidth = 200, DataGridColTextDialogEditable = false,
            ChooseButtonCommand = "MessageOpenBrowserCommand", DeleteButtonCommand = "DeleteMessageStringCommand")]
        public string SubStringFormat
        {
            get { return _subStringFormat; }
            set
            {
                if (_subStringFormat != value)
                {
                    _subStringFormat = value;
                    OnPropertyChanged("SubStringFormat");
                }
            }
        }

        public string MessageFormat
        {
            get { return _messageFormat; }
            set
            {
                // Unlike the other setters this one has no equality check, so every assignment
                // marks the row modified and refreshes SubStringFormat.
                _messageFormat = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Newlines, spaces, tabs and carriage returns are removed, and text longer
                    // than 20 characters is cut to 20 plus "......". A 35-character compact string
                    // shows as its first 20 characters followed by six dots, while { "a": 1 }
                    // shows as {"a":1}.
                    string str = value.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                    SubStringFormat = str.Length > 20 ? str.Substring(0, 20) + "......" : str;
                }
                else
                {
                    SubStringFormat = string.Empty;
                }
                IsModify = true;
                OnPropertyChanged("MessageFormat");
            }
        }

        [CustomDatagridCol(ColumnType.Text, "消息格式类型", "FormatName", MinWidth = 100)]
        public string FormatName
        {
            get { return _formatName; }
            set
            {
                // Changing FormatName does not mark the row modified; it is set on load or from
                // the dialog result.
                if (_formatName != value)
                {
                    _formatName = value;
                    OnPropertyChanged("FormatName");
                }
            }
        }

        [CustomDatagridCol(ColumnType.String, "描述", "Description", MinWidth = 240)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    IsModify = true;
                    OnPropertyChanged("Description");
                }
            }
        }

        public IFormat TopicTemplate
        {
            get { return _topicTemplate; }
            set
            {
                if (_topicTemplate != value)
                {
                    _topicTemplate = value; IsModify = true;
                    OnPropertyChanged("TopicTemplate");
                }
            }
        }

        public IFormat MessageTemplate
        {
            get { return _messageTemplate; }
            set
            {
                if (_messageTemplate != value)
                {
                    _messageTemplate = value;
                    // Setting MessageTemplate does not mark the row modified, but MessageFormat,
                    // which is set alongside it, does.
                    OnPropertyChanged("MessageTemplate");
                }
            }
        }

        #endregion

        #region 公共方法

        public override void LoadModel()
        {
            Template model = Model as Template;
            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                Name = model.Name;
                TopicTemplate = model.TopicTemplate;
                // Formats are read through ?. so a missing template yields null text instead of an
                // exception.
                TopicFormat = TopicTemplate?.Format;
                MessageTemplate = model.MessageTemplate;
                MessageFormat = MessageTemplate?.Format;
                // FormatName is the string form of the template's FormatType, or null when there
                // is no message template.
                FormatName = MessageTemplate?.FormatType.ToString();
                Description = model.Description;


            }
            catch (Exception ex)
            {
                // A failure is logged and loading stops at that property, but IsModify is still
                // cleared below.
                Logger.Exception(ex);
            }
            //此时由于数据初始化，需要重置Modify为false
            IsModify = false;
        }

        public override void SaveModel()
        {
            Template template = Model as Template;
            if (template == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                template.Name = Name;
                // The message template is saved as the object returned by the dialog; only the
                // topic template's Format is rewritten here.
                template.MessageTemplate = MessageTemplate;
                if (TopicTemplate == null && !string.IsNullOrEmpty(TopicFormat))
                    _topicTemplate = new CustomFormat();
                if (TopicTemplate != null)
                    TopicTemplate.Format = TopicFormat;
                template.TopicTemplate = TopicTemplate;
                template.Description = Description;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        #endregion

    }
}
