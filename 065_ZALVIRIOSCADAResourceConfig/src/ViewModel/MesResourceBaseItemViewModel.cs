/*
 * Defines a data-grid row for an MES resource, plus a converter that shortens long text for
 * display. Each row has choose and delete commands. The choose command opens a modal
 * MesSourceConfigView over a MesConfigViewModel built from the row, and the delete command clears
 * the ConfigDisplay text. When the dialog returns true, the virtual UpdataConfigDisplay hook
 * refreshes the summary. Name changes are filtered so that blank names, names with spaces and
 * names already used in the parent list are rejected.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.ResourceConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// The attributes on the properties below define the grid columns: their type, header, width
    /// and the commands bound to the buttons.
    /// </summary>
    public class MesResourceBaseItemViewModel : BaseCustomDataGridRow
    {
        private IUICommand _chooseConfigCmd;
        public IUICommand ChooseConfigCmd
        {
            get { return _chooseConfigCmd; }
            set
            {
                if (value != _chooseConfigCmd)
                {
                    _chooseConfigCmd = value;
                    OnPropertyChanged("ChooseConfigCmd");
                }
            }
        }
        private IUICommand _deleteConfigCmd;
        public IUICommand DeleteConfigCmd
        {
            get { return _deleteConfigCmd; }
            set
            {
                if (value != _deleteConfigCmd)
                {
                    _deleteConfigCmd = value;
                    OnPropertyChanged("DeleteConfigCmd");
                }
            }
        }
        [CustomDatagridCol(ColumnType.Text, "名称", "Name", LanguageSourceKey = "Name")]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                // A rejected value is dropped silently: the name stays as it was and no
                // notification is raised.
                if (IsUnique(value))
                {
                    base.Name = value;
                }
                
            }
        }

        public bool ContainTitle
        {
            get; set;
        }
        private string _resourceType;
        [CustomDatagridCol(ColumnType.String, "资源类型", "ResourceType", MinWidth = 150, LanguageSourceKey = "ResourceType")]
        public string ResourceType
        {
            get { return _resourceType; }
            set
            {
                if (value != _resourceType)
                {
                    _resourceType = value;
                    OnPropertyChanged("ResourceType");
                }
            }
        }

        private MesResourceType _MesResourceType;

        public MesResourceType MesResourceType
        {
            get { return _MesResourceType; }
            set
            {
                if (value != _MesResourceType)
                {
                    _MesResourceType = value;
                    OnPropertyChanged("MesResourceType");
                }
            }
        }

        /// <summary>
        /// Converter instance kept on the row. Its conversion truncates long text to 50 characters.
        /// </summary>
        public ConfigDisplayConverter ConfigDisplayConverter
        {
            get; set;
        }


        private string _configDisplay;
        /// <summary>
        /// The column's choose and delete buttons bind by name to ChooseConfigCmd and
        /// DeleteConfigCmd, and editability follows the ReadOnly property.
        /// </summary>
        [System.ComponentModel.DisplayName("资源配置")]
        [UICommon.AutoUI.AutoViewProperty("资源配置",LanguageSourceKey = "ResourceConfiguration")]
        [CustomDatagridCol(ColumnType.StringWithDialog, "资源配置", "ConfigDisplay", MinWidth = 300, LanguageSourceKey = "ResourceConfiguration",
           ChooseButtonCommand = "ChooseConfigCmd", DeleteButtonCommand = "DeleteConfigCmd", IsReadOnlySource = "ReadOnly",DataGridColTextDialogEditable =false)]
        public string  ConfigDisplay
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
                    OnPropertyChanged("ConfigDisplay");
                }
            }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 150, LanguageSourceKey = "Description")]
        public string Description
        {
            get => _description;
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }

		/// <summary>
		/// Starts as true, and the ConfigDisplay column reads it through IsReadOnlySource.
		/// </summary>
		public bool ReadOnly { get; set; } = true;

		private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                    IsModify = true;
                }
            }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// Both commands are always enabled and show the text "..." instead of an icon.
        /// </summary>
        public MesResourceBaseItemViewModel()
        {
            ChooseConfigCmd = new UICommand(ChooseConfig, () => true, null, "...")
            {
                DisplayMode = DisplayMode.TextOnly
            };
            DeleteConfigCmd = new UICommand(DeleteConfig, () => true, null, "...")
            {
                DisplayMode = DisplayMode.TextOnly
            };
        }

        private bool IsUnique(string value)
        {
            // Null, empty, or containing any space character is never accepted.
            if (string.IsNullOrEmpty(value)||value.Contains(" "))
            {
                return false;
            }
            // A row without a MesResourceItemsViewModel parent has no siblings to clash with, so
            // any non-blank name without spaces passes.
            if (!(Parent is MesResourceItemsViewModel contact))
            {
                return true;
            }
            foreach (BaseViewModel baseViewModel in contact.ChildViewModels)
            {
                // This is a direct cast, so every child of the parent must be a
                // MesResourceBaseItemViewModel, or an InvalidCastException is thrown.
                MesResourceBaseItemViewModel item = (MesResourceBaseItemViewModel)baseViewModel;
                // This row is part of the list being checked. With siblings "A" and "B", setting
                // "B" on any row, including the row already named "B", returns false.
                if (item.Name==value)
                {
                    return false;
                }
            }
            return true;
        }

        private object ChooseConfig(object[] paremeters)
        {
            // The dialog's view model receives this row itself, so whatever it saves is written
            // directly into this instance.
            MesConfigViewModel mesConfigView = new MesConfigViewModel(this);
            // Setting Owner to the application's main window makes the dialog stay above that
            // window while it is open.
            MesSourceConfigView window = new MesSourceConfigView(mesConfigView) { Owner = System.Windows.Application.Current.MainWindow };
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool, so the summary is refreshed only on an explicit
            // true. False and null both skip the refresh.
            if (result == true)
            {
                UpdataConfigDisplay();
            }
            return null; 
        }

        /// <summary>
        /// Clears only the summary text. The stored connection fields are left untouched.
        /// </summary>
        protected virtual object DeleteConfig(object[] paremeters)
        {
            ConfigDisplay = string.Empty;
            return null;
        }

        /// <summary>
        /// A virtual hook that is empty in this class and runs after a confirmed dialog.
        /// </summary>
        internal virtual void UpdataConfigDisplay()
        {

        }
    }
    /// <summary>
    /// A one-way display converter: null or empty values become an empty string.
    /// </summary>
    public class ConfigDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str=value?.ToString();
            if(string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // A 60-character value becomes its first 50 characters followed by "......", 56
            // characters in total. Values of exactly 50 characters pass through unchanged.
            if (str.Length>50)
            {
                return str.Substring(0, 50) + "......";
            }
            else
            {
                return str;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the incoming value as it is, so a truncated display string is never expanded
            // back.
            return value;
        }
    }
}
