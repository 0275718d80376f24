/*
 * Edits the name and description of one channel and copies them back into it on save. The
 * constructor keeps the channel as both Channel and Model and takes over its name. Later renames
 * consult the parent ChannelListViewModel, so a name already used by another channel of the same
 * device is refused. SaveModel writes both fields back and clears the modified flag.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public partial class ChannelViewModel : BaseViewModel
    {
        #region 字段

        private string _description;

        #endregion 字段

        #region 属性

        private string _name;

        /// <summary>
        /// Not initialized here, so it keeps the default false.
        /// </summary>
        protected override bool IsModelMap { get; set; }

        public Channel Channel { get; set; }

        #endregion 属性
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="channel"></param>
        public ChannelViewModel (Channel channel)
        {
            Channel = channel;
            Model = channel;
            // The channel must not be null, since its Name is read directly. At this point _name
            // is still empty, so the uniqueness check in the setter is skipped.
            Name = Channel.Name;
        }

        #endregion 构造函数
        #region 属性
        /// <summary>
        /// 通道名
        /// </summary>
        [DisplayName ("通道名")]
        [AutoViewProperty ("通道名", LanguageSourceKey = "ChannelName")]
        [Required ()]
        [IsChannelName ()]
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {

                    // Only a rename of an already named channel is checked; the first assignment
                    // always goes through.
                    if (!(String.IsNullOrEmpty (_name) || String.IsNullOrWhiteSpace (_name)))
                    {
                        var channelListViewModel = Parent as ChannelListViewModel;

                        if (channelListViewModel != null && channelListViewModel.CheckExistSameChannelName (value))
                        {
                            // A duplicate is dropped silently: the old name stays, no change
                            // notification is raised and the modified flag is untouched. For
                            // example, renaming COM2 to COM1 while another channel is named COM1
                            // leaves it as COM2.
                            return;
                        }
                    }


                    _name = value;
                    OnPropertyChanged ("Name");
                    IsModify = true;
                }
            }
        }


        /// <summary>
        /// 通道描述
        /// </summary>
        [DisplayName ("       描述")]
        [AutoViewProperty ("描述", LanguageSourceKey = "Description")]

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged ("Description");
                    IsModify = true;
                }
            }
        }
        #endregion 属性

        #region 方法

        /// <summary>
        /// 加载
        /// </summary>

        public override void LoadModel ()
        {
            // Because of the null-conditional access, a null Channel yields a null name and
            // description instead of an exception.
            Name = Channel?.Name;
            Description = Channel?.Description;
            IsModify = false;
        }
        /// <summary>
        /// 保存
        /// </summary>
        public override void SaveModel ()
        {
            // ChannelListViewModel.SaveModel calls this before re-adding the channel to the
            // device, so the device receives the edited values.
            Channel.Name = Name;
            Channel.Description = Description;
            IsModify = false;
        }

        #endregion 方法

    }
}
