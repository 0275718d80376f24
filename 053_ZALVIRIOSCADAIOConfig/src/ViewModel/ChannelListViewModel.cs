/*
 * Builds and edits the channel list of one device. The constructor stores the device and loads its
 * channels, and AddChannel wraps each network, serial or virtual channel in a matching view model
 * and view, keeping the pair in ChannelViewModelAndViews. SaveModel saves every channel view model
 * back into its channel, then rebuilds the device's channel list from the dictionary, so the
 * dictionary decides which channels remain. OtherError joins the children's own errors with a
 * check for repeated network endpoints or serial ports within the device. Channel view models call
 * CheckExistSameChannelName when they are renamed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOConfig.View;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public partial class ChannelListViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        #region 属性

        /// <summary>
        /// The device whose Channels collection is read on load and replaced on save.
        /// </summary>
        public BaseDevice Device { get; set; }

        /// <summary>
        /// Pairs each channel view model with the view that displays it. The keys are the set of
        /// channels written back by SaveModel, so removing a key drops that channel from the device
        /// on the next save.
        /// </summary>
        public Dictionary<ChannelViewModel, BaseView> ChannelViewModelAndViews { get; set; } =
            new Dictionary<ChannelViewModel, BaseView>();

        #endregion 属性

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="device"></param>
        public ChannelListViewModel (BaseDevice device)
        {
            // Device must be assigned before LoadModel runs, because LoadModel enumerates
            // Device.Channels.
            Device = device;
            LoadModel ();
        }

        #endregion 构造函数

        #region 公有方法

        /// <summary>
        /// 加载
        /// </summary>

        public override void LoadModel ()
        {
            try
            {
                if (Device == null)
                {
                    Logger.Info ("通道集合的ViewModel里面的设备为null");
                }
                foreach (var channel in Device.Channels)
                {
                    // AddChannel skips null entries and unrecognized channel types. Those channels
                    // never reach the dictionary, so they are left out of the device on the next
                    // save.
                    AddChannel (channel);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // The list starts unmodified once the existing channels are loaded.
            IsModify = false;
        }
        /// <summary>
        /// 保存
        /// </summary>
        public override void SaveModel ()
        {
            try
            {
                if (ChannelViewModelAndViews?.Count > 0)
                {
                    foreach (var item in ChannelViewModelAndViews)
                    {

                        // Each child first copies its edited values into its Channel, so the
                        // channels re-added below carry the current edits.
                        item.Key.SaveModel ();
                    }
                }
                // Clearing and re-adding makes the device's list match the dictionary exactly.
                // Channels removed through RemoveChannel disappear, and an empty dictionary leaves
                // the device with no channels.
                Device.Channels.Clear ();
                if (ChannelViewModelAndViews?.Count > 0)
                {
                    foreach (var item in ChannelViewModelAndViews)
                    {
                        Device.Channels.Add (item.Key.Channel);
                    }
                }
            }
            catch (Exception cEx)
            {
                // Failures are logged and passed on to the caller; a child that fails to save
                // leaves the device's channel list untouched.
                Logger.Exception (cEx);
                throw;
            }
        }

        /// <summary>
        /// 添加通道
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public KeyValuePair<ChannelViewModel, BaseView> AddChannel (Channel channel)
        {
            // A default pair with a null key and value is returned for a null channel or an
            // unsupported channel type, so callers must check Key before using it.
            var result = new KeyValuePair<ChannelViewModel, BaseView> ();
            ChannelViewModel channelViewModel = null;
            BaseView channelView = null;
            if (channel == null)
            {
                return result;
            }
            try
            {
                // The runtime type chooses the view model and the type-specific inner view. The
                // outer ChannelView is common to all types and receives both.
                if (channel is NetChannel)
                {
                    channelViewModel = new ChannelNetViewModel ((NetChannel)channel);
                    channelView = new ChannelView (channelViewModel, new ChannelNetView ((ChannelNetViewModel)channelViewModel));
                }
                else if (channel is SerialChannel)
                {
                    channelViewModel = new ChannelSerialViewModel ((SerialChannel)channel);
                    channelView = new ChannelView (channelViewModel, new ChannelSerialView ((ChannelSerialViewModel)channelViewModel));
                }
                else if (channel is IOCore.Channel.VirtualChannel)
                {
                    channelViewModel = new ChannelVirtualViewModel ((IOCore.Channel.VirtualChannel)channel);
                    channelView = new ChannelView (channelViewModel, new ChannelVirtualView ((ChannelVirtualViewModel)channelViewModel));
                }

                // Both objects are set only for a recognized type. Registering as a child and
                // adding to the dictionary happen together so the two stay in step. A view model
                // that is already a key makes Dictionary.Add throw.
                if (channelViewModel != null && channelView != null)
                {
                    AddChild (channelViewModel);
                    result = new KeyValuePair<ChannelViewModel, BaseView> (channelViewModel, channelView);
                    ChannelViewModelAndViews.Add (channelViewModel, channelView);
                }

            }
            catch (Exception)
            {

                throw;

            }
            return result;
        }

        /// <summary>
        /// 移除通道
        /// </summary>
        /// <param name="channelViewModel"></param>
        public void RemoveChannel (ChannelViewModel channelViewModel)
        {
            if (channelViewModel == null)
            {
                return;
            }
            // Only the dictionary entry is removed here; the channel leaves the device when
            // SaveModel rebuilds Device.Channels. A null argument is ignored.
            ChannelViewModelAndViews.Remove (channelViewModel);
        }

        /// <summary>
        /// 根据通道类型获取一个新的通道名称
        /// </summary>
        /// <param name="strChannelType"></param>
        /// <returns></returns>
        public string GetNewChannelName (string strChannelType, int channelNo)
        {
            string channelName = "";
            try
            {
                // The name is the type prefix followed by the number, for example prefix COM and
                // number 1 give COM1.
                channelName = strChannelType + channelNo.ToString ().Trim ();
                if (CheckExistSameChannelName (channelName))
                {
                    // On a clash the next number is tried recursively until a free name is found.
                    // If COM1 and COM2 are taken, a call with 1 returns COM3.
                    channelName = GetNewChannelName (strChannelType, channelNo + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return channelName;
        }

        /// <summary>
        /// 检查是否有相同名称的通道名称
        /// </summary>
        /// <param name="channelName"></param>
        /// <returns></returns>
        public bool CheckExistSameChannelName (string channelName)
        {
            bool isExistSameChannelName = false;
            try
            {
                if (ChannelViewModelAndViews != null && ChannelViewModelAndViews.Count > 0)
                {
                    foreach (var item in ChannelViewModelAndViews)
                    {
                        // The candidate is trimmed, but existing names are compared as stored,
                        // using exact case-sensitive equality. Entries with a null key never match
                        // because of the null-conditional.
                        if (item.Key?.Name == channelName.Trim ())
                        {
                            isExistSameChannelName = true;
                            break;
                        }
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }
            return isExistSameChannelName;
        }

        public override string OtherError ()
        {
            string strNetChannelErro = "";
            string strComChannelErro = "";
            StringBuilder SbErrormsg = new StringBuilder ();
            if (ChannelViewModelAndViews?.Count > 0)
            {
                foreach (var item in ChannelViewModelAndViews)
                {
                    // Each channel's own validation message is appended first, with no separator.
                    SbErrormsg.Append (item.Key.Error);
                }
            }

            //同一设备不能配置相同的 网口 ip地址 和端口

            if (ChannelViewModelAndViews?.Count > 1)
            {

                // Every ordered pair of distinct channels is compared, so each clash is seen
                // twice. The flags only record that some clash exists, not which channels are
                // involved.
                foreach (var item in ChannelViewModelAndViews)
                {
                    if (item.Key is ChannelNetViewModel)
                    {
                        foreach (var item2 in ChannelViewModelAndViews)
                        {
                            // Channels are told apart by Name, so two entries that share a name
                            // are never compared with each other.
                            if ((item.Key.Name != item2.Key.Name) && item2.Key is ChannelNetViewModel)
                            {
                                ChannelNetViewModel netViewModel1 = item.Key as ChannelNetViewModel;
                                ChannelNetViewModel netViewModel2 = item2.Key as ChannelNetViewModel;
                                // Network channels clash only when both RemoteIP and RemotePort
                                // match, for example two channels with the same remote IP and port
                                // 502. The same IP with different ports passes.
                                if (netViewModel1.RemoteIP == netViewModel2.RemoteIP && netViewModel1.RemotePort == netViewModel2.RemotePort)
                                {

                                    strNetChannelErro = "网络";
                                }
                            }
                        }

                    }
                    if (item.Key is ChannelSerialViewModel)
                    {
                        foreach (var item2 in ChannelViewModelAndViews)
                        {
                            if ((item.Key.Name != item2.Key.Name) && item2.Key is ChannelSerialViewModel)
                            {
                                ChannelSerialViewModel serialViewModel1 = item.Key as ChannelSerialViewModel;
                                ChannelSerialViewModel serialViewModel2 = item2.Key as ChannelSerialViewModel;
                                // Serial channels clash on ComPort alone.
                                if (serialViewModel1.ComPort == serialViewModel2.ComPort)
                                {

                                    strComChannelErro = "串口";
                                }
                            }
                        }
                    }

                }

                // With no clash only the children's errors are returned. Otherwise one message
                // naming the network part, the serial part or both is appended.
                if (String.IsNullOrEmpty (strNetChannelErro) && String.IsNullOrEmpty (strComChannelErro))
                {
                    return SbErrormsg.ToString ();
                }
                SbErrormsg.Append (string.Format ("同一设备不能配置相同的{0}{1}通道！", strNetChannelErro, strComChannelErro));
            }
            return SbErrormsg.ToString ();
        }
        #endregion 公有方法
    }
}
