/*
 * Builds a panel of module buttons for a project's plug-ins and reacts to clicks on them. The
 * constructor looks up each plug-in's module system info by name. It creates a button only for
 * modules that are configured and have a device type, and adds the buttons ordered by the module's
 * index. A single click shows the module's info element in grid column 1, closing whichever one
 * was there before. A double click either brings up an existing workbench view for the device type
 * or creates, initializes and opens a new one. Dispose detaches the button handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// ProjectView\View\ProjectView.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectView : IDisposable
    {
        #region fileds
        private readonly IProject _project;
        /// <summary>
        /// Module system info keyed by plug-in name; the click handlers search it by DisplayName
        /// instead.
        /// </summary>
        private readonly Dictionary<string, ModuleSysInfo> _moduleInfos;
        /// <summary>
        /// Info element currently shown in grid column 1, or null when the area is empty.
        /// </summary>
        private UIElement _infoElement;

        public event EventHandler<ButtonEventArgs> ButtonClick;
        public event EventHandler<ButtonEventArgs> ButtonDoubleClick;
        #endregion

        #region Property
        /// <summary>
        /// Creates the info element from the module's InfoType and initializes it with the server
        /// project's plug-in of the same name. If creation returns null, the previous info element
        /// stays. ButtonClick is raised in every case.
        /// </summary>
        public void OnButtonClick(ButtonEventArgs eventArgs)
        {
            #region 右侧信息区显示设备资讯
            IServer server = ServerHostManager.GetServerHost();
            if (eventArgs.ModuleSysInfo != null
                && !string.IsNullOrEmpty(eventArgs.ModuleSysInfo.DevType))
            {
                var element = ZALVIRIO.SCADA.Common.Helper.CreateInstanceHelper.CreateInstance<UIElement>(eventArgs.ModuleSysInfo.InfoType);
                if (element != null)
                {
                    var uiModule = element as IUIModule;
                    if (uiModule != null)
                    {
                        IPlugIn[] arguments = new IPlugIn[]{server.Project.PlugIns[eventArgs.ModuleSysInfo.Name] };
                        uiModule.Init(arguments);
                    }
                    this.DisplayInfoContent(element);
                }
            }
            #endregion

            if (ButtonClick != null) ButtonClick(this, eventArgs);
        }

        /// <summary>
        /// Opens the module's main view in the workbench, using DevType both as the view key and as
        /// the type to instantiate.
        /// </summary>
        public void OnButtonDoubleClick(ButtonEventArgs eventArgs)
        {
            #region 主工作区显示子系统
            IServer server = ServerHostManager.GetServerHost();
            if (eventArgs.ModuleSysInfo != null
                && !string.IsNullOrEmpty(eventArgs.ModuleSysInfo.DevType))
            {
                if (ScadaWorkbenchManager.HasView(eventArgs.ModuleSysInfo.DevType))
                {
                    ScadaWorkbenchManager.ShowView(eventArgs.ModuleSysInfo.DevType);
                    // Returning here means ButtonDoubleClick is not raised when an already open
                    // view is reused.
                    return;
                }
                else
                {
                    var element = ZALVIRIO.SCADA.Common.Helper.CreateInstanceHelper.CreateInstance<UIElement>(eventArgs.ModuleSysInfo.DevType);
                    if (element != null)
                    {
                        var header = string.Empty;
                        // A failing Init is shown and logged, but the finally block still opens
                        // the view.
                        try
                        {
                            var uiModule = element as IUIModule;
                            if (uiModule != null)
                            {
                                var arguments = new IPlugIn[] { server.Project.PlugIns[eventArgs.ModuleSysInfo.Name] };
                                uiModule.Init(arguments);
                            }
                        }
                        catch (Exception ex)
                        {
                            ScadaWorkbenchManager.ShowException(ex, null);
                            Logger.Error(ex.ToString());
                        }
                        finally
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // The module's own DisplayName wins; if it is null or empty, the
                                // configured DisplayName from the system info is used as the tab
                                // header.
                                header = string.IsNullOrEmpty((element as IUIModule)?.DisplayName) ? eventArgs.ModuleSysInfo.DisplayName : (element as IUIModule)?.DisplayName;
                                ScadaWorkbenchManager.ShowView(header, eventArgs.ModuleSysInfo.DevType, element as FrameworkElement, eventArgs.ModuleSysInfo.ImageFileName);
                            });
                        }
                    }
                }
            }
            #endregion

            if (ButtonDoubleClick != null) ButtonDoubleClick(this, eventArgs);
        }
        #endregion

        public object GetDisplayInfoContent()
        {
            return _infoElement;
        }

        /// <summary>
        /// Passing null just removes and closes the current info element, leaving the area empty.
        /// </summary>
        public void DisplayInfoContent(UIElement element)
        {
            // The old element is closed before its reference is dropped, so only one info element
            // is ever live.
            if (_infoElement != null)
            {
                this.Grid1.Children.Remove(_infoElement);
                (_infoElement as IUIModule)?.Close();
                _infoElement = null;
            }

            if (element == null)
                return;

            _infoElement = element;
            this.Grid1.Children.Add(_infoElement);
            // Column 1 is the info area; column 0 holds the splitter added in InitProjectNode.
            Grid.SetColumn(_infoElement, 1);
        }

        public ProjectView(IProject project)
        {
            // The module infos are read before InitProjectNode needs them for lookups.
            _moduleInfos = ServerHostManager.GetModuleSysInfos();
            _project = project;
            Name = _project.Name;
            InitializeComponent();
            // Must come after InitializeComponent, because StackPanel1 and Grid1 exist only once
            // the XAML is loaded.
            InitProjectNode();
        }

        private void InitProjectNode()
        {
            List<Tuple<int, ModuleButton>> modelButtons = new List<Tuple<int, ModuleButton>>();
            foreach (IPlugIn plugIn in _project.PlugIns.Values)
            {
                // A plug-in with no entry in the module configuration is logged and gets no
                // button.
                if (!_moduleInfos.ContainsKey(plugIn.Name))
                {
                    Logger.Error("Modules.syscfg不存在名称为 " + plugIn.Name + " 的模组");
                    continue;
                }

                ModuleSysInfo moduleSysInfo = _moduleInfos[plugIn.Name];
                // A configured module with a blank DevType is skipped without logging.
                if (string.IsNullOrWhiteSpace(moduleSysInfo.DevType))
                    continue;

                ModuleButton modelButton = new ModuleButton()
                {
                    Text = moduleSysInfo.DisplayName,
                    ImagePath = moduleSysInfo.ImageFileName,
                    BorderThickness = new Thickness(0, 0, 0, 2)
                };
                modelButton.MouseDoubleClick += ButtonOnMouseDoubleClick;
                modelButton.Click += ButtonOnClick;
                // Buttons are collected with their Index so they can be sorted before insertion.
                // Since OrderBy is stable, indexes 3, 1, 3 give the order 1, 3, 3, and the two 3s
                // keep the plug-in enumeration order.
                modelButtons.Add(new Tuple<int, ModuleButton>(moduleSysInfo.Index, modelButton));
            }

            foreach (var button in modelButtons.OrderBy(item => item.Item1))
            {
                this.StackPanel1.Children.Add(button.Item2);
            }

            var gridSplitter = new GridSplitter() { Width = 2 };
            gridSplitter.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888888"));
            this.Grid1.Children.Add(gridSplitter);
            Grid.SetColumn(gridSplitter, 0);
        }

        private void ButtonOnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var button = sender as ModuleButton;
            if (button != null)
            {
                // The module is found again through the button text. If two modules share a
                // display name, the first match is used.
                var moduleSysInfo = _moduleInfos.Values.FirstOrDefault(m => m.DisplayName == button.Text);
                if (moduleSysInfo == null)
                    return;

                OnButtonDoubleClick(new ButtonEventArgs(button, moduleSysInfo));
            }
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as ModuleButton;
            if (button != null)
            {
                var moduleSysInfo = _moduleInfos.Values.FirstOrDefault(m => m.DisplayName == button.Text);
                if (moduleSysInfo == null)
                    return;

                OnButtonClick(new ButtonEventArgs(button, moduleSysInfo));
            }
        }

        /// <summary>
        /// Only unsubscribes the handlers on StackPanel1 children that are Buttons; the info
        /// element and the views are left as they are.
        /// </summary>
        public void Dispose()
        {
            foreach (var button in this.StackPanel1.Children.OfType<Button>())
            {
                button.Click -= ButtonOnClick;
                button.MouseDoubleClick -= ButtonOnMouseDoubleClick;
            }
        }
    }
}
