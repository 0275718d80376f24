/*
 * Base row for notification grids: a uniquely named row with a read-only notice type, an editable
 * description and a configuration summary. Attributes on the properties tell the custom grid which
 * column each one becomes and how it is edited. The summary column's button runs ChooseConfig,
 * which builds a NotificationConfigViewModel around this row and shows a modal dialog owned by the
 * main window. On confirmation it calls UpdataConfigDisplay, which is empty here and virtual for
 * derived rows. ConfigDisplayConverter shortens long summaries for display.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.NotificationConfig.View;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationBaseItemViewModel : BaseCustomDataGridRow
    {
        private IUICommand _chooseConfigCmd;


        /// <summary>
        /// Set from outside; nothing in this class reads it.
        /// </summary>
        internal NotificationRulesViewModel NotificationRulesViewModel { get; set; }

        public IUICommand ChooseConfigCmd
        {
            get { return _chooseConfigCmd; }
            set
            {
                if (value != _chooseConfigCmd)
                {
                    _chooseConfigCmd = value;
                    this.OnPropertyChanged("ChooseConfigCmd");
                }
            }
        }

        [CustomDatagridCol(ColumnType.EditText, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // A rejected value, whether empty or already used by a sibling row, keeps the old
                // name without raising an error.
                base.Name = this.IsUnique(value) ? value : base.Name;
            }
        }

        public bool ContainTitle { get; set; }

        private string _noticeType;
        [CustomDatagridCol(ColumnType.NoEditText, "通知类型", "NoticeType", MinWidth = 150)]
        public string NoticeType
        {
            get
            {
                return _noticeType;
            }
            set
            {
                if (value != _noticeType)
                {
                    _noticeType = value;
                    this.OnPropertyChanged("NoticeType");
                }
            }
        }

        public ConfigDisplayConverter ConfigDisplayConverter { get; set; }

        private string _configDisplay;
        /// <summary>
        /// Shown in a button-and-text column whose button runs ChooseConfigCmd and whose read-only
        /// state comes from ReadOnly; the text cannot be edited in the cell.
        /// </summary>
        [DisplayName("通知配置")]
        [CustomDatagridCol(ColumnType.ButtonTextDialog, "通知配置", "ConfigDisplay", MinWidth = 300, ChooseButtonCommand = "ChooseConfigCmd", IsReadOnlySource = "ReadOnly", DataGridColTextDialogEditable = false)]
        public string ConfigDisplay
        {
            get
            {
                return _configDisplay;
            }
            set
            {
                if (_configDisplay != value)
                {
                    _configDisplay = value;
                    this.OnPropertyChanged("ConfigDisplay");
                }
            }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.EditText, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    this.OnPropertyChanged("Description");
                    // Marks the row as changed; the NoticeType and ConfigDisplay setters do not do
                    // this.
                    this.IsModify = true;
                }
            }
        }

        /// <summary>
        /// Defaults to true, so the configuration column starts read-only.
        /// </summary>
        public bool ReadOnly { get; set; } = true;

        public NotificationBaseItemViewModel()
        {
            // Created once per row; its can-execute delegate always returns true, so availability
            // is not decided by the command.
            this.ChooseConfigCmd = new UICommand(new DelegateCommand(ChooseConfig), () => { return true; }, null, "...") { DisplayMode = DisplayMode.PannelMode };
        }


        /// <summary>
        /// 判断是否唯一
        /// </summary>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            // Rows without a NotificationItemsViewModel parent accept any non-empty name.
            // Siblings, this row included, are compared with case-sensitive string equality.
            // Re-entering the current name therefore counts as taken, and the setter keeps that
            // same name.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            var parent = this.Parent as NotificationItemsViewModel;
            if (parent == null)
            {
                return true;
            }
            foreach (var item in parent.ChildViewModels)
            {

                if (((NotificationBaseItemViewModel)item).Name == value)
                {
                    return false;
                }
            }
            return true;
        }


        private object ChooseConfig(object[] paremeters)
        {
            NotificationConfigViewModel notificationConfigViewModel = new NotificationConfigViewModel(this);
            NotificationConfigView notificationConfigView = new NotificationConfigView(notificationConfigViewModel)
            {
                Owner = Application.Current.MainWindow
            };
            var result = notificationConfigView.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true refreshes the summary, so
            // cancelling or closing leaves it untouched.
            if (result==true)
            {
                UpdataConfigDisplay();
            }
            return null;
        }

        internal virtual void UpdataConfigDisplay()
        {
        }


    }



    public class ConfigDisplayConverter : IValueConverter
    {

        /// <summary>
        /// Null or empty input gives an empty string. Text longer than 50 characters is cut to its
        /// first 50 plus six dots, so a 60-character summary shows 50 characters followed by
        /// "......".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var text = value?.ToString();
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            if (text.Length>50)
            {
                return text.Substring(0, 50) + "......";
            }
            return text;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes the value back unchanged; the shortening is not reversed.
            return value;
        }


    }

}
