/*
 * Lets the user pick and configure a value conversion for one IO tag. The constructor creates and
 * loads a ValuesChangeViewModel and collects the conversion editors by title, with a null entry
 * for no conversion. It then drops the editors that reject the tag's data type and fills two
 * AutoView combo boxes from the view model. Finally InitView preselects the entry that matches the
 * tag's current converter mode. Events from the view model swap the editor on show or rebuild a
 * combo box. Confirm hands saving to the chosen editor, and CreateWindowSetting wraps the control
 * in a fixed-size dialog.
 */
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOConfig.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.AutoUI;
namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// ValuesChange.xaml 的交互逻辑
    /// </summary>
    public partial class ValuesChange : UserControl
    {
        /// <summary>
        /// Public so code that opens this control can read the view model and the tag it edits.
        /// </summary>
        public ValuesChangeViewModel _valuesChangeViewModel;
        /// <summary>
        /// Maps each title shown in the combo box to its editor. The "no conversion" title maps to
        /// null.
        /// </summary>
        Dictionary<string, IValueChange> _viewsCollection;
        private Type _type;
        public ValuesChange(IOTagViewModel iOTagViewModel)
        {
            InitializeComponent();
            _valuesChangeViewModel = new ValuesChangeViewModel(iOTagViewModel);
            _valuesChangeViewModel.LoadModel();
            GetAllViews();
            _type = IOAddress.ConvertToType(iOTagViewModel.DataType);
            RegisterView(iOTagViewModel.DataType);
            _valuesChangeViewModel.ViewChangeEvent += _valuesChangeViewModel_ViewChangeEvent;
            // ViewsTitle is taken after RegisterView, so the combo box lists only the editors
            // allowed for this tag's data type. Each title is both key and value.
            _valuesChangeViewModel.ViewsTitle = _viewsCollection.ToDictionary(m => m.Key, m => m.Key); 
            _valuesChangeViewModel.ComboxChangeEvent += _valuesChangeViewModel_ComboxChangeEvent;
            _valuesChangeViewModel.ComboxConverType += _valuesChangeViewModel_ComboxConverType;
            var comboxTest1 = new AutoView( _valuesChangeViewModel, 1, Orientation.Vertical, "ComboxName");
            //设置itemsource的绑定值及text
            comboxTest1.SetDataContext("ComboxName", _valuesChangeViewModel.ViewsTitle.Select(t => new KeyValuePair<string, string>(t.Key, t.Key)).ToList(), "Value", "Value");

            var comboxTest2 = new AutoView(_valuesChangeViewModel, 1, Orientation.Vertical, "ConvertTypeStr");
            //设置itemsource的绑定值及text
            comboxTest2.SetDataContext("ConvertTypeStr", _valuesChangeViewModel.ConvertTypeStrs.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Value", "Value");
            // The combo boxes are built in code and hosted in panels from the XAML, which exist
            // only after InitializeComponent.
            ValueChangeCombox.Children.Add(comboxTest1);
            ConvertypeCombox.Children.Add(comboxTest2);
            DataContext = _valuesChangeViewModel;
            // Runs last, after every handler is attached and both combo boxes exist.
            InitView();
        }

        private void _valuesChangeViewModel_ComboxConverType(object sender, EventArgs e)
        {
            var comboxTest = new AutoView(_valuesChangeViewModel, 1, Orientation.Vertical, "ConvertTypeStr");
            //设置itemsource的绑定值及text
            comboxTest.SetDataContext("ConvertTypeStr", _valuesChangeViewModel.ConvertTypeStrs.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Value", "Value");
            // The panel is emptied before the new combo box is added, so it always holds one. The
            // list is rebuilt from the current ConvertTypeStrs.
            ConvertypeCombox.Children.Clear();
            ConvertypeCombox.Children.Add(comboxTest);
        }

        private void _valuesChangeViewModel_ComboxChangeEvent(object sender, EventArgs e)
        {
            var comboxTest = new AutoView(_valuesChangeViewModel, 1, Orientation.Vertical, "ComboxName");
            //设置itemsource的绑定值及text
            comboxTest.SetDataContext("ComboxName", _valuesChangeViewModel.ViewsTitle.Select(t=>new KeyValuePair<string,string>(t.Key,t.Key)).ToList(), "Value", "Value");
            // Same rebuild as for the convert-type box, here using the current ViewsTitle keys.
            ValueChangeCombox.Children.Clear();
            ValueChangeCombox.Children.Add(comboxTest);
        }

        private void InitView()
        {
            // The loop never stops early, so if several entries match, the last one in insertion
            // order sets ComboxName. The null entry comes first and can be overridden by a later
            // editor whose ConverterModel matches.
            foreach (var view in _viewsCollection)
            {
                if (view.Value != null)
                {
                    //对每个视图初始化
                    view.Value.Init();
                }
                //首先判断是否是空
                if (view.Value == null)
                {
                    // The null entry stands for no conversion, so it is chosen only when the tag's
                    // mode is None.
                    if (_valuesChangeViewModel.IOTagViewModel.ConverterMode == IoDataConverterMode.None)
                    {
                        _valuesChangeViewModel.ComboxName = view.Key;
                    }
                }
                else if (view.Value.ConverterModel == _valuesChangeViewModel.IOTagViewModel.ConverterMode
                    && _viewsCollection.ContainsKey(view.Key))
                {
                    _valuesChangeViewModel.ComboxName = view.Key;
                }
            }
            
        }
        /// <summary>
        /// 改ui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _valuesChangeViewModel_ViewChangeEvent(object sender, EventArgs e)
        {
            // The selected title is expected to arrive as the sender.
            string key = sender as string;
            if (_viewsCollection.ContainsKey(key))
            {
                UserControl userControl = _viewsCollection[key] as UserControl;
                // The editor area is cleared even for the null "no conversion" entry, which leaves
                // it empty.
                changeType.Children.Clear();
                if (userControl != null)
                {
                   changeType.Children.Add(userControl);
                }
            }
        }

        private void Button_Click_Comfirm(object sender, RoutedEventArgs e)
        {
            // The selected title must be a key of the collection, otherwise the indexer throws
            // KeyNotFoundException.
            IValueChange valueChange = _viewsCollection[_valuesChangeViewModel.ComboxName];
            if (valueChange == null)
            {
                // Choosing no conversion just resets the tag's mode. No editor is asked to save.
                _valuesChangeViewModel.IOTagViewModel.ConverterMode = IoDataConverterMode.None;
                return;
            }
            // When Save reports failure the routed Click is marked handled, so it goes no further
            // up the tree. On success it keeps routing.
            e.Handled = valueChange.Save() == false;
        }

        private void GetAllViews()
        {
            // The collection is built only once. Later calls keep the existing one.
            if (_viewsCollection == null)
            {
                _viewsCollection = new Dictionary<string, IValueChange>();

                // The no-conversion entry is added first and stored as null, which InitView, the
                // view switch and Confirm all check for.
                _viewsCollection.Add(TitleEnum.无转换.ToString(), null);

                List<IValueChange> valueChanges = new List<IValueChange>();
                valueChanges.Add(new RootingChange(_valuesChangeViewModel));
                valueChanges.Add(new Linear(_valuesChangeViewModel));
                valueChanges.Add(new ValueTable(_valuesChangeViewModel));
                valueChanges.Add(new DataConvertExpressionView(_valuesChangeViewModel));
                valueChanges.Add(new BCD8421Change(_valuesChangeViewModel));
                foreach (var v in valueChanges)
                {
                    // If two editors share a title, the first one added is kept.
                    if (!_viewsCollection.ContainsKey(v.Title.ToString()))
                    {
                        _viewsCollection.Add(v.Title.ToString(), v);
                    }
                }
            }
        }

        private void RegisterView(DataType t)
        {
            // With nothing collected there is nothing to filter.
            if(_viewsCollection == null || _viewsCollection.Count == 0)
            {
                return;
            }
            List<string> RemoveKey = new List<string>();
            // A Dictionary cannot be changed while it is being enumerated, so the loop walks a
            // copy and removes entries from the original.
            var dic = _viewsCollection.ToDictionary(m => m.Key, n => n.Value);
            foreach(var item in dic)
            {
                // The null entry and editors with no UnShowType list are never removed. For
                // example, if the tag's type is in an editor's UnShowType, that title disappears
                // from the combo box.
                if (item.Value != null && item.Value.UnShowType != null && item.Value.UnShowType.Contains(t))
                {
                    _viewsCollection.Remove(item.Key);
                    RemoveKey.Add(item.Key);
                }
            }
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            // A centred, non-resizable 600×450 window titled "数据转换" that hosts this control as its
            // content.
            return new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "数据转换",
                Height = 450,
                Width = 600,
                Content = this

            };
        }
    }
}
