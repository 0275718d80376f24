/*
 * A WPF control serving as a UI module: the TagServer constructor gives it an Id built from its
 * type name and a display name, then passes the server to Init, which keeps the server's root tag
 * group.
 */
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Tag;

namespace ZALVIRIO.SCADA.TagConfig.View
{
    /// <summary>
    /// DescriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class DescriptionView : UserControl,ZALVIRIO.SCADA.UICore.IUIModule, IDisposable
    {
        /// <summary>
        /// Set only by Init when the first argument is a TagServer; otherwise it keeps its previous
        /// value, null by default.
        /// </summary>
        private TagGroup _rootGroup;

        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string ProjectPath
        {
            get { return null; }
        }

        /// <summary>
        /// Leaves Id, DisplayName and _rootGroup unset until assigned or Init is called.
        /// </summary>
        public DescriptionView()
        {
            InitializeComponent();
        }

        public DescriptionView(TagServer tagServer)
        {
            Id = "SCADA_" + typeof (DescriptionView).FullName;
            DisplayName = "互联互通";
            InitializeComponent();
            Init(new object[] { tagServer });
        }

        public void Init(object[] paramers)
        {
            // A null or empty array, or a null first item, returns early and keeps any earlier
            // root group.
            if (paramers == null || paramers.Length == 0 || paramers[0] == null)
            {
                return;
            }
            var trv = paramers[0] as TagServer;
            if (trv != null)
            {
                _rootGroup = trv.RootTagGroup;
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Close has no body, so disposing changes no state.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
