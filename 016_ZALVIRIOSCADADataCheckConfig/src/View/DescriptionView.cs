/*
 * A WPF user control that serves as a UI module for data checking. Its server-taking constructor
 * sets the module identity, builds the XAML content, then passes the server through Init, which
 * keeps the root group of that server's check manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.UICore;

namespace ZALVIRIO.SCADA.DataCheckConfig.View
{
    /// <summary>
    /// DescriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class DescriptionView : UserControl, IUIModule
    {
        /// <summary>
        /// Set only by Init; stays null when the parameterless constructor is used or Init gets no
        /// usable server.
        /// </summary>
        private DataCheckGroup _alarmGroup;

        #region IUIModule 成员
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string ProjectPath { get { throw new NotImplementedException(); } }

        #endregion

        public DescriptionView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The Id is derived from the type's full name, so every instance built this way gets the
        /// same Id, e.g. "SCADA_ZALVIRIO.SCADA.DataCheckConfig.View.DescriptionView".
        /// </summary>
        public DescriptionView(DataCheckServer alarmServer)
        {
            Id = "SCADA_"+typeof(DescriptionView).FullName;
            DisplayName = "数据校验";
            InitializeComponent();
            Init(new object[] { alarmServer });
        }

        public void Init(object[] paramers)
        {
            // A null array, an empty array or a null first element returns early and leaves
            // _alarmGroup unchanged.
            if (paramers == null || paramers.Length == 0 || paramers[0] == null)
                return;

            // With `as`, an argument of any other type yields null and is ignored without an
            // error.
            DataCheckServer alarmServer = paramers[0] as DataCheckServer;
            if (alarmServer != null)
                _alarmGroup = alarmServer.DataCheckManager.RootGroup;
            
           
        }

     
        public void Close()
        {
            
        }

        public void Dispose()
        {
            Close();
        }
    }
}
