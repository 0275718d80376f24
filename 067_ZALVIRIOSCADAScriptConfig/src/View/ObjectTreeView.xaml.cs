/*
 * Loads the script object tree without blocking the UI thread. Init shows a loading animation and
 * gets the tree model from ScriptObjectManager on a worker thread. It then builds the tree control
 * on the UI thread, adds it to MainGrid, and hides the animation.
 */
using System.Threading;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;
using ZALVIRIO.SCADA.UICommon.Controls;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.ScriptConfig.View
{
    /// <summary>
    /// ObjectTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class ObjectTreeView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// Stays null until the background load in Init has finished.
        /// </summary>
        public CustomTreeView TreeView { get; set; }

        public ObjectTreeView()
        {
            InitializeComponent();
        }

        public void Init()
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "加载......";
            CustomTreeView objectTreeView = null;
            var thread = new Thread(() =>
            {
                try
                {
                    var treeViewModel = ScriptObjectManager.GetInstance().GetScriptTree();
                    // The control must be created and added to the grid on the UI thread.
                    // Dispatcher.Invoke runs this there and waits for it to finish.
                    Dispatcher.Invoke(
                        () =>
                        {
                            objectTreeView = new CustomTreeView(null,false,false){Name = "对象树"};
                            if (objectTreeView != null) objectTreeView.SetDataContext(treeViewModel);
                            TreeView = objectTreeView;
                            MainGrid.Children.Add(objectTreeView);
                        }); 
                }
                catch
                {
                    AnimationConfig.Hide();
                }
                // This also runs after a caught exception, so the animation is hidden in every
                // case.
                AnimationConfig.Hide();
            });
            thread.Start();
        }
    }
}
