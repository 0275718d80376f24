/*
 * Acts as the root redundancy view model. It wraps one RDDCSettings object, creates the
 * communication and services child view models over that same object and registers them as
 * children. LoadModel and SaveModel call both children in order and then clear IsModify, so
 * changes the children flag while loading don't count as edits. Children call SetModify to mark
 * the whole configuration as changed.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.RDDC.Model;

namespace ZALVIRIO.SCADA.RDDCConfig.ViewModel
{
    /// <summary>
    /// 冗余配置ViewModel
    /// </summary>
    public class ConfigViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private readonly RDDCSettings _setting;
        public CommunicationViewModel CommunicationViewModel { get; set; }

        public ProvidedServicesViewModel ProvidedServicesViewModel { get; set; }

        public ConfigViewModel(RDDCSettings settings)
        {
            Name = settings.Name;
            // One settings instance is shared by this view model and both children, so their
            // SaveModel calls all write into the same object.
            Model = _setting = settings;

            CommunicationViewModel = new CommunicationViewModel(this, settings);
            ProvidedServicesViewModel = new ProvidedServicesViewModel(this, settings);

            this.AddChild(CommunicationViewModel);
            this.AddChild(ProvidedServicesViewModel);
        }

        public override void LoadModel()
        {
            CommunicationViewModel.LoadModel();
            ProvidedServicesViewModel.LoadModel();
            IsModify = false;
        }

        public override void SaveModel()
        {
            CommunicationViewModel.SaveModel();
            ProvidedServicesViewModel.SaveModel();
            IsModify = false;
        }

        public void SetModify(bool isModified)
        {
            IsModify = isModified;
        }

        protected override bool IsModelMap { get; set; } = true;
    }
}
