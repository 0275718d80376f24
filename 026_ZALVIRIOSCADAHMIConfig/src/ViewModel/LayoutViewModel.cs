/*
 * Editable layout settings for the HMI runtime: the default view and whether a browser starts at
 * run time. Each setter marks the model modified and raises a change notification only when the
 * value differs. ViewConfigSelectItem is a value/text pair used for the default view options.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.HMIConfig.ViewModel
{
    public class LayoutViewModel : BaseViewModel
    {
        private readonly HMI.HMIConfig _hmiConfig;
        private readonly HMIServer _hmiServer;

        /// <summary>
        /// Choices for defaultView, each given as a value/text pair.
        /// </summary>
        public List<ViewConfigSelectItem> defaultViewOptions { get; set; } =
           new List<ViewConfigSelectItem>();

        public LayoutViewModel()
        {
        }
        public LayoutViewModel(HMI.HMIConfig hmiConfig, HMIServer hmiServer)
        {
            _hmiConfig = hmiConfig;
            _hmiServer = hmiServer;
        }

        /// <summary>
        /// Required, so the default view has to be set for validation to pass.
        /// </summary>
        [DisplayName("默认画面"), Limitative(CanEdit = true),Required]
        public string defaultView
        {
            get => _defaultView;
            set
            {
                // Assigning the same value does nothing, which avoids false modified flags when
                // the UI writes back an unchanged value.
                if (_defaultView != value)
                {
                    _defaultView = value;
                    IsModify = true;
                    OnPropertyChanged("defaultView");
                }
            }
        }

        /// <summary>
        /// 是否在启动时启动浏览器
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [DisplayName("运行时启动浏览器")]
        public bool startBrower { get => _startBrower;
            set
            {
                if (_startBrower!= value)
                {
                    _startBrower = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(startBrower));
                }
            }
        }

        private string _defaultView;
        private Dictionary<string, string> _views;
        private bool _startBrower;

        protected override bool IsModelMap { get; set; } = false;

        public void Refresh()
        {
        }


        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }

        public void SaveToFile()
        {
        }

    }
    public class ViewConfigSelectItem
    {
        public string value { get; set; }
        public string text { get; set; }
    }
}
