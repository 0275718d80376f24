/*
 * Edits a URL-type MES resource: the server address, the credentials and a token expiration time.
 * The constructor attaches a MesUrlResource, creating a new one if none is given, and calls
 * LoadModel. LoadModel copies a named resource into the properties and rebuilds ConfigDisplay.
 * SaveModel writes the properties back to the same Model, and DeleteConfig clears the address and
 * credentials before handing off to the base delete.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class UrlResourceViewModel : MesResourceBaseItemViewModel
    {
        /// <summary> 
        /// 构造函数 
        /// </summary> 
        /// <param name="item">Properties</param> 
        public UrlResourceViewModel(MesUrlResource item) : base()
        {
            if (item == null)
            {
                item = new MesUrlResource();
            }
            ResourceType = "Url";
            MesResourceType = MesResourceType.Url;
            Model = item;
            LoadModel();
        }

        private string _mesUrl;
        /// <summary> 
        /// Mes服务器地址
        /// </summary> 
        public string MesUrl
        {
            get
            {
                return _mesUrl;
            }

            set
            {
                // Changes set IsModify, so values copied in by LoadModel also mark the view model
                // as modified.
                if (_mesUrl != value)
                {
                    _mesUrl = value;
                    IsModify = true;
                    OnPropertyChanged("MesUrl");
                }
            }
        }

        /// <summary>
        /// Starts at 30, so a new or unnamed resource shows that value until one is loaded or typed
        /// in.
        /// </summary>
        private int _ExpirationTime = 30;

        /// <summary> 
        /// Mes令牌超时时间
        /// </summary> 
        public int ExpirationTime
        {
            get
            {
                return _ExpirationTime;
            }

            set
            {
                if (_ExpirationTime != value)
                {
                    // Negative values are dropped silently: the old value stays and no change is
                    // raised. A negative ExpirationTime on a loaded model therefore leaves 30 in
                    // place on a fresh view model.
                    if (value < 0)
                    {
                        return;
                    }
                    _ExpirationTime = value;
                    IsModify = true;
                    OnPropertyChanged("ExpirationTime");
                }
            }
        }

        public override void LoadModel()
        {
            if (Model == null)
            {
                return;
            }
            var item = Model as MesUrlResource;

            // A resource with an empty Name is not copied into the properties, but ConfigDisplay
            // is still refreshed.
            if (!string.IsNullOrEmpty(item.Name))
            {
                Name = item.Name;
                MesUrl = item.MesServerUrl;
                Password = item.Password;
                UserName = item.UserName;
                ExpirationTime = item.ExpirationTime;
                Description = item.Description;
                ContainTitle = item.ContainTitle;
                MesResourceType = item.MesResourceType;
            }
            UpdataConfigDisplay();
        }

        public override void SaveModel()
        {
            var item = Model as MesUrlResource;
            if (item == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Failures while copying are logged and not rethrown, so the model may be left partly
            // updated.
            try
            {
                item.Name = Name;
                item.MesServerUrl = MesUrl;
                item.Password = Password;
                item.UserName = UserName;
                item.ExpirationTime = ExpirationTime;
                item.Description = Description;
                item.ContainTitle = ContainTitle;
                item.MesResourceType = MesResourceType;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }


        internal override void UpdataConfigDisplay()
        {
            var display = string.Empty;
            if (!string.IsNullOrEmpty(MesUrl))
            {
                display += $"{MesUrl};";
            }
            // Zero is left out of the summary. For example, MesUrl "srv", ExpirationTime 30 and an
            // empty UserName give "srv;30;", while ExpirationTime 0 gives "srv;".
            if (ExpirationTime > 0)
            {
                display += $"{ExpirationTime.ToString()};";
            }
            if (!string.IsNullOrEmpty(UserName))
            {
                display += $"{UserName};";
            }
            ConfigDisplay = display;
        }

        protected override object DeleteConfig(object[] paremeters)
        {
            // Any other model type is logged and returns null, without clearing fields or calling
            // the base delete.
            if (!(Model is MesUrlResource item))
            {
                Logger.Info("Model is Null");
                return null;
            }
            Password = string.Empty;
            UserName = string.Empty;
            MesUrl = string.Empty;
            return base.DeleteConfig(paremeters);
        }
    }
}
