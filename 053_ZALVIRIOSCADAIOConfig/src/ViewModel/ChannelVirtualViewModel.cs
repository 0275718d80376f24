/*
 * Edits a virtual channel, which has no settings beyond the base channel ones; loading and saving
 * delegate to ChannelViewModel and then clear IsModify.
 */
using ZALVIRIO.SCADA.IOCore.Channel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class ChannelVirtualViewModel : ChannelViewModel
    {
        public ChannelVirtualViewModel(VirtualChannel virtualChannel) : base(virtualChannel)
        {
            LoadModel();
        }

        public override void LoadModel()
        {
            base.LoadModel();
            IsModify = false;
        }

        public override void SaveModel()
        {
            base.SaveModel();
            IsModify = false;
        }
    }
}
