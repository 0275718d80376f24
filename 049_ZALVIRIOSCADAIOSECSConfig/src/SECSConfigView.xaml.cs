/*
 * Edits the configuration of a SECS device and the list of start-up commands it runs. The device
 * constructor builds a SECSConfigViewModel and generates two editor panels from its properties:
 * DeviceNo in the main grid, and the T1 to T8 and LinkTest timeouts in the timeout group. The
 * start-up grid is bound directly to the view model's StartSetup collection, so the add and delete
 * buttons change that collection in place. SaveModel hands saving to the view model and turns any
 * exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System.ComponentModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IO.SECSConfig
{
    /// <summary>
    /// SECSConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SECSConfigView : BaseView
    {
        #region 变量
        /// <summary>
        /// This field is set only by the device constructor. Instances built with the parameterless
        /// constructor leave it null.
        /// </summary>
        private SECSConfigViewModel _viewModel;
        #endregion 变量
        #region 构造函数

        /// <summary>
        /// 先设定this.DataContext
        /// </summary>
        public SECSConfigView()
        {
            // This constructor only loads the XAML. It creates no view model and fills no panels.
            InitializeComponent();
        }

        /// <param name="device"></param>
        public SECSConfigView( BaseDevice device )
        {
            InitializeComponent();
            // Every panel below reads from this one view model, so it must be created before any
            // AutoView is built.
            _viewModel = new SECSConfigViewModel( device );
            grid_main.Children.Add( new AutoView( (UIModel)_viewModel , 2 , System.Windows.Controls.Orientation.Horizontal , new[] { "DeviceNo" } ) );
            this.ViewModel = _viewModel;
            // This panel shows only the properties named in the array. Adding a timeout to the
            // editor means adding its property name here.
            gb_TimeOut.Content = new AutoView( _viewModel , 3 , Orientation.Horizontal , new string[]
                                                                                             {
                                                                                             "T1",
                                                                                             "T2",
                                                                                             "T3",
                                                                                             "T4",
                                                                                             "T5",
                                                                                             "T6",
                                                                                             "T7",
                                                                                             "T8",
                                                                                             "LinkTest"
                                                                                             } );
            // The grid shares the StartSetup collection itself, so rows added or removed through
            // the buttons are what the view model later saves.
            this.DG_StartUp.ItemsSource = _viewModel.StartSetup;
        }
        #endregion 构造函数
        #region 成员函数
        #region 公开函数
        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <returns></returns>
        public override bool SaveModel()
        {
            // Any failure in the view model's save, of any exception type, is reported only as
            // false. The exception itself is discarded.
            bool result = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch ( Exception )
            {
                result = false;
            }
            return result;
        }
        #endregion 公开函数


        #endregion 成员函数

        /// <summary>
        /// Appends a blank command with empty text fields and a zero delay for the user to fill in
        /// the grid.
        /// </summary>
        private void btn_Add_Click( object sender , RoutedEventArgs e )
        {
            _viewModel.StartSetup.Add(new SecsStartSetupItemViewModel());
        }

        private void btn_del_Click( object sender , RoutedEventArgs e )
        {
            // CurrentItem is the grid's focused row. When nothing is focused, or the row is not a
            // command item, the cast yields null and nothing is removed.
            var item = DG_StartUp.CurrentItem as SecsStartSetupItemViewModel;
            if ( item != null )
            {
                _viewModel.StartSetup.Remove( item );
            }
        }
    }

    /// <summary>
    /// One start-up command row: a command name, its parameter, a remark and a delay. Each setter
    /// raises PropertyChanged only when the value actually changes, so rewriting the same value
    /// causes no grid refresh.
    /// </summary>
    public class SecsStartSetupItemViewModel : INotifyPropertyChanged
    {
        private string _CommandName;
        public string CommandName
        {
            get { return _CommandName; }
            set
            {
                // String comparison here is by value, so assigning equal text again raises no
                // notification.
                if ( value != _CommandName )
                {
                    _CommandName = value;
                    this.OnPropertyChanged( "CommandName" );
                }
            }
        }

        private string _Parameter;

        public string Parameter
        {
            get { return _Parameter; }
            set
            {
                if ( value != _Parameter )
                {
                    _Parameter = value;
                    this.OnPropertyChanged( "Parameter" );
                }
            }
        }

        private string _Remark;

        public string Remark
        {
            get { return _Remark; }
            set
            {
                if ( value != _Remark )
                {
                    _Remark = value;
                    this.OnPropertyChanged( "Remark" );
                }
            }
        }



        /// <summary>
        /// This is an int, so a new row starts with a delay of 0.
        /// </summary>
        private int _ExcuteDelay;

        public int ExcuteDelay
        {
            get { return _ExcuteDelay; }
            set
            {
                if ( value != _ExcuteDelay )
                {
                    _ExcuteDelay = value;
                    this.OnPropertyChanged( "ExcuteDelay" );
                }
            }
        }
        public void OnPropertyChanged( string propertyname )
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler temp = PropertyChanged;
            if ( temp != null )
            {
                temp( this , new PropertyChangedEventArgs( propertyname ) );
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
