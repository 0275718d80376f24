/*
 * Wraps a WebApiLink as a collection with one child WebApiConfigViewModel built from the link's
 * LinkConfig, and forwards SaveModel to that child. Enable reads and writes the child's flag
 * instead of keeping its own.
 */
using System.ComponentModel;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
     public class WebApiViewModel : BaseCollectionViewModel<BaseViewModel>
     {
        private readonly WebApiLink _webapiLink;
        private readonly DataLinkViewModel _dataLinkViewModel;

        protected override bool IsModelMap { get; set; } = true;

        public WebApiConfigViewModel WebApiConfigViewModel { get; set; }


        [DisplayName("是否启用")]
        [AutoViewProperty("是否启用", LanguageSourceKey = "WhethertoEnable")]
        public bool Enable
        {
            // Reports false while no child exists, and the setter is ignored in that case. Setting
            // it also changes the child's flag, which itself marks the link view model modified.
            get => this.WebApiConfigViewModel != null && WebApiConfigViewModel.Enable;
            set
            {
                if (this.WebApiConfigViewModel != null && value != WebApiConfigViewModel.Enable)
                {
                    WebApiConfigViewModel.Enable = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("Enable");
                }
            }
        }

        public WebApiViewModel(WebApiLink webApiLink, DataLinkViewModel dataLinkViewModel)
        {
            _webapiLink = webApiLink;
            Model = webApiLink;
            _dataLinkViewModel = dataLinkViewModel;

            LoadModel();
        }

        public override void LoadModel()
        {
            // Each call builds and adds a new child; a LinkConfig that is not a WebApiConfig is
            // passed on as null.
            WebApiConfigViewModel = new WebApiConfigViewModel(_webapiLink.LinkConfig as WebApiConfig, _dataLinkViewModel);
            this.AddChild(WebApiConfigViewModel);
        }

        public override void SaveModel()
        {
            if (WebApiConfigViewModel != null)
            {
                WebApiConfigViewModel.SaveModel();
            }
        }
    }
}
