/*
 * View models for an entity's properties. PropertiesViewModel wraps each Property in a list as a
 * PropertyViewModel under the same EntityViewModel parent. Each PropertyViewModel copies its
 * Property's values into bindable fields and offers commands to pick or clear a linked tag and to
 * edit dispatch settings in a dialog. Edits stay in the view model;
 * IOTServiceManageViewModel.SaveModel reads PropertyName, Setting, TagPath and the other fields
 * back when it rebuilds the entities.
 */
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using ZALVIRIO.SCADA.UICore.Dispatch.View;
using System.Windows;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOTServiceConfig.ViewModel
{
    public class PropertiesViewModel : BaseCollectionViewModel<PropertyViewModel>
    {
        List<Property> _propertys;
        /// <summary>
        /// LoadModel runs here, so the children exist as soon as construction ends, and the list is
        /// held by reference.
        /// </summary>
        public PropertiesViewModel(EntityViewModel entityViewModel, List<Property> propertys)
        {
            _propertys = propertys;
            Parent = entityViewModel;
            LoadModel();
        }
        public override void LoadModel()
        {
            foreach (var item in _propertys)
            {
                // Parent is cast back to EntityViewModel; the constructor sets it before this
                // runs.
                AddChild(new PropertyViewModel((EntityViewModel)Parent, item));
            }
        }

        public override void SaveModel()
        {
            foreach (var item in ChildViewModels)
            {
                item.SaveModel();
            }
        }

    }

    public class PropertyViewModel : BaseViewModel
    {

        public Property _perperty;

        #region 命令定义


        public UICommand ChooseLinkTagCommand { get; set; }

        public UICommand DeleteLinkTagCommand { get; set; }

        /// <summary>
        /// Dispatch settings loaded from the Property; DispatchConfig holds the display text that
        /// DispatcherUtil builds from them.
        /// </summary>
        public DispatcherSetting Setting { get; set; }

        public UICommand ChooseDispatchConfigCommand { get; set; }

        public UICommand DeleteDispatchConfigCommand { get; set; }
        /// <summary>
        /// Name is set and LoadModel runs before the commands are created; LoadModel's final
        /// IsModify reset means construction leaves the view model unmodified.
        /// </summary>
        public PropertyViewModel(EntityViewModel parent, Property property)
        {
            _perperty = property;
            this.Name = property.Name;
            this.Parent = parent;
            LoadModel();
            ChooseLinkTagCommand = new UICommand(ChooseLinkTag, null, null, string.Empty);
            DeleteLinkTagCommand = new UICommand(DeleteLinkTag, null, null, string.Empty);
            ChooseDispatchConfigCommand = new UICommand(OpenDispatchBrowser, null, null, string.Empty);
            DeleteDispatchConfigCommand = new UICommand(DeleteDispatch, null, null, string.Empty);
        }

        private object DeleteDispatch(object[] paremeters)
        {
            return null;

        }
        private string _dispatchConfig;
        /// <summary>
        /// Unlike most setters here, this one has no equality check, so every assignment raises the
        /// change and marks the model modified.
        /// </summary>
        public string DispatchConfig
        {
            get
            {
                return _dispatchConfig;
            }
            set
            {
                _dispatchConfig = value;
                IsModify = true;
                OnPropertyChanged("DispatchConfig");
            }
        }
        /// <summary>
        /// Opens a modal dialog over Setting. Only a confirmed dialog (ShowDialog returning true)
        /// rebuilds the DispatchConfig summary from Setting; cancelling or closing leaves it
        /// unchanged.
        /// </summary>
        private object OpenDispatchBrowser(object[] paremeters)
        {
            Window dispatchView = new DispatchView(new DispatchViewModel(Setting), true);
            dispatchView.Title = "生产方式";
            bool? result = dispatchView.ShowDialog();
            if (result == true)
            {
                DispatchConfig = GetDispatchConfig(Setting);
                IsModify = true;
            }
            return null;
        }
        public string GetDispatchConfig(DispatcherSetting setting)
        {
            return DispatcherUtil.GetDispatchConfig(setting);
        }
        /// <summary>
        /// Opens the tag browser over module and service tags, starting at the current TagPath. An
        /// empty or null result counts as cancel and keeps the old path, and failures are logged
        /// and shown to the user rather than propagated.
        /// </summary>
        private object ChooseLinkTag(object[] parameters)
        {
            try
            {
                string path = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>() { ModuleType.ModuleTag, ModuleType.ServiceTag }, TagPath, null, ValueEnum.Value);
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                else
                {
                    TagPath = path;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        /// <summary>
        /// Clearing to an empty string goes through the TagPath setter, so it marks the model
        /// modified when a path was set.
        /// </summary>
        private object DeleteLinkTag(object[] parameters)
        {
            TagPath = "";
            return null;
        }
        #endregion



        private string _Id;

        /// <summary>
        /// Id and TagPath mark the model modified on change; FriendlyName, PropertyName, Desc, Unit
        /// and Type only raise change notification.
        /// </summary>
        public string Id
        {
            get { return _Id; }
            set
            {

                if (value != _Id)
                {
                    _Id = value;
                    IsModify = true;
                    OnPropertyChanged("Id");
                }
            }
        }



        private string _FriendlyName;

        public string FriendlyName
        {
            get { return _FriendlyName; }
            set
            {

                if (value != _FriendlyName)
                {
                    _FriendlyName = value;
                    OnPropertyChanged("FriendlyName");
                }
            }
        }

        private string _PropertyName;

        public string PropertyName
        {
            get { return _PropertyName; }

            set
            {
                if (value != _PropertyName)
                {

                    _PropertyName = value;
                    OnPropertyChanged("PropertyName");
                }
            }

        }

        private string _Desc;

        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }

        private string _Unit;

        public string Unit
        {
            get { return _Unit; }
            set
            {
                if (value != _Unit)
                {
                    _Unit = value;
                    OnPropertyChanged("Unit");
                }
            }
        }

        private string _Type;

        public string Type
        {
            get { return _Type; }
            set
            {
                if (value != _Type)
                {
                    _Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }


        private string _tagPath;
        public string TagPath
        {
            get
            {
                return _tagPath;
            }
            set
            {
                if (_tagPath != value)
                {
                    _tagPath = value;
                    IsModify = true;
                    OnPropertyChanged("TagPath");
                }
            }
        }

        /// <summary>
        /// Values go straight into the backing fields, so loading raises no notifications and sets
        /// no modified flag. DispatchConfig is the exception: its setter marks the model modified,
        /// which is why IsModify is cleared last.
        /// </summary>
        public override void LoadModel()
        {
            this._Id = _perperty.Id;
            this._FriendlyName = _perperty.FriendlyName;
            this._PropertyName = _perperty.Name;
            this._Desc = _perperty.Desc;
            this._Unit = _perperty.Unit;
            this._Type = _perperty.Type;
            this.Setting = _perperty.DispatcherConfig;
            this.DispatchConfig = GetDispatchConfig(Setting);
            this._tagPath = _perperty.TagPath;
            IsModify = false;
        }

        public override void SaveModel()
        {


        }
    }
}
