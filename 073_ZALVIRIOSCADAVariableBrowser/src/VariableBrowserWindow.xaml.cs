/*
 * Hosts a variable picker. Init splits a dictionary keyed by dotted paths into one group per first
 * path segment. It builds one TreeView per group, as a bare tree for a single group or a tab per
 * group otherwise, and binds a TreeViewModel for the active group. Selecting a node resolves its
 * full path, looks that path up in the source to fill a VariableGrid, and applies value-type
 * filters taken from the toggle buttons. Confirm, Cancel or a node double-click leave the chosen
 * path in Path for the caller, and the edit buttons hand the current path to an
 * IVariableEditController and rebuild that group's tree when it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZALVIRIO.SCADA.VariableBrowser.View;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.VariableBrowser
{
    /// <summary>
    /// VariableBrowserWindow.xaml 的交互逻辑
    /// 无特殊说明，暂时选中>0
    /// </summary>
    public partial class VariableBrowserWindow : UserControl
    {
        /// <summary>
        /// 是否点了确认，是=true，不是=false
        /// </summary>
        public bool ConfirmClicked { get; set; }

        /// <summary>
        /// 初始化时路径
        /// </summary>
        private string _originalPath;

        /// <summary>
        /// 是否允许treeNode双击
        /// </summary>
        private bool _treeNodeDoubleClick;

        /// <summary>
        /// 表示treeNode是否双击
        /// </summary>
        private bool _confirmDoubleClick { get; set; }

        /// <summary>
        /// 保存当前datagird的ViewModel
        /// </summary>
        private VariableGridViewModel _gridViewModel;

        /// <summary>
        ///保存当前treeview的ViewModel 
        /// </summary>
        private TreeViewModel _treeViewModel;

        /// <summary>
        /// 弹出窗口时的全路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 当前treeview节点的全路径
        /// </summary>
        private string _currentFullPath;

        /// <summary>
        /// 定义tab命名
        /// </summary>
        private enum TabItemName
        {
            /// <summary>
            /// Member names are compared through ToString with tab names, tree names and editor
            /// headers, so they only take effect when the source's root segments are spelled the
            /// same way.
            /// </summary>
            Tag,   //为了tab页的命名管理
            IO,
            Net
        }


        #region 绑定弹窗控制器(编辑器)
        /// <summary>
        /// 某一类控制器
        /// </summary>
        public IEnumerable<IVariableEditController> VariableEditControllers { get; set; }
        #endregion

        public VariableBrowserWindow()
        {
            InitializeComponent();
            // Each line merges one shared style dictionary into this control's own Resources,
            // after InitializeComponent has loaded the XAML, so lookups from this control and its
            // children can find the tree, grid and button styles.
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Style/TreeViewStyle.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Style/DataGridCustomStyles.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Style/ButtonStyle.xaml") });
        }

        #region 各源类型及其感官属性数据管理
        /// <summary>
        /// 获取所有根节点的名称集合
        /// </summary>
        /// <param name="source">源类型及其属性(限定于根节点为int的情况)Controller（filter）之后的结果</param>
        /// <returns>源类型的父类及其要展示的感官属性集合</returns>
        private string[] GetAllRootName(Dictionary<string, object> source)
        {
            // Null or empty input yields null rather than an empty array; Init checks for an empty
            // source before calling this, because it calls ToList on the result.
            if (source == null || source.Count == 0) return null;
            var tempKeyList = source.Keys.ToList();
            var rootNameList = new List<string>();
            // Collects first segments: keys "Tag", "Tag.A" and "IO.B" give Tag and IO, with a
            // dotted key's root added only if not already present.
            foreach (var item in tempKeyList)
            {
                if (!item.Contains("."))
                {
                    rootNameList.Add(item);
                }
                else
                {
                    var name = item.Split('.');
                    if (!rootNameList.Contains(name[0]))
                    {
                        rootNameList.Add(name[0]);
                    }
                }
            }
            var tempArray = rootNameList.ToArray();
            // Sorting with the default string comparer fixes the group order, for example IO, Net,
            // Tag, which becomes the order of the tabs.
            Array.Sort(tempArray);
            return tempArray;
        }

        /// <summary>
        /// 对原数据进行加工，根据treeView控件的要求对数据进行处理
        /// 将根节点放到List的最上面
        /// </summary>
        /// <param name="source">Controller（filter）之后的结果(已分类)</param>
        /// <returns>树加载所需要的数据</returns>
        private List<string> GetTreeSource(Dictionary<string, object> source)
        {
            // Keys with exactly two segments are held back and appended after all others, while
            // the rest keep dictionary order: keys Tag, Tag.A, Tag.A.x give Tag, Tag.A.x, Tag.A. A
            // null source gives an empty list.
            var tempList = new List<string>();
            var rootNameList = new List<string>();
            if (source != null)
            {
                var keyList = source.Keys.ToList();
                foreach (var item in keyList)
                {
                    if (item.Split('.').Length == 2)
                        rootNameList.Add(item);
                    else
                        tempList.Add(item);
                }

                if (rootNameList.Count != 0)
                    foreach (var item in rootNameList)
                        tempList.Add(item);
            }
            return tempList;
        }

        /// <summary>
        /// 记录经过分类后的原始数据源
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _classifiedSource = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// 记录经过分类后的树用数据源，为名字的集合
        /// </summary>
        private readonly Dictionary<string, List<string>> _classifiedTreeSource = new Dictionary<string, List<string>>();

        /// <summary>
        /// 分类源
        /// </summary>
        /// <param name="rootNameList">源类型及其属性(限定于根节点为int的情况)Controller（filter）之后的结果</param>
        private void ClassifySource(List<string> rootNameList)
        {
            if (rootNameList == null || rootNameList.Count == 0) return;

            foreach (var item in rootNameList)
            {
                // GroupBy splits the whole source into keys whose first segment equals this root
                // and all others, and the true group is taken by index, so each root needs at
                // least one matching key, as roots from GetAllRootName have.
                var subSource = _source
                                .GroupBy(a => a.Key.Split('.')[0] == item)
                                .Where(m => m.Key == true)
                                .ToList()[0]
                                .ToDictionary(n => n.Key, n => n.Value);
                var subTreeSource = GetTreeSource(subSource);
                // Dictionary.Add throws if a root is already present, for example when
                // classification runs a second time on the same instance.
                _classifiedSource.Add(item, subSource);
                _classifiedTreeSource.Add(item, subTreeSource);
            }
        }

        /// <summary>
        /// 源类型 
        /// </summary>
        private Dictionary<Type, SourceTypeModel> _sourceType;

        /// <summary>
        /// 原数据源
        /// </summary>
        private Dictionary<string, object> _source;
        #endregion

        #region 初始化树结构控件以及赋值
        /// <summary>
        /// 创建树结构图
        /// </summary>
        private void CreateTreeView()
        {
            // Nothing is built when classification produced no groups.
            if (_classifiedSource.Count == 0)
                return;
            //单树根
            if (_classifiedTreeSource.Count == 1)
            {
                //关键
                TabControl.Visibility = Visibility.Collapsed;
                // With a single group the tab strip is hidden and one tree goes into SingleTree;
                // Init later reads SingleTree.Children.Count to choose the single-root branch.
                var tabTree = new TreeView();
                tabTree.BorderThickness = new Thickness(1);
                // The tree is named after the root, and TreeView_SelectedItemChanged uses that
                // name to find the group when no node is selected.
                tabTree.Name = _classifiedTreeSource.FirstOrDefault().Key;
                tabTree.SelectedItemChanged += TreeView_SelectedItemChanged;
                // Double-click is wired only when Init was told to allow it.
                if (_treeNodeDoubleClick)
                    tabTree.MouseDoubleClick += TreeView_MouseDoubleClick;
                SingleTree.Children.Clear();
                SingleTree.Children.Add(tabTree);
                return;
            }

            foreach (var item in _classifiedTreeSource)
            {
                // Several groups: one TabItem per group, with Name and Header both set to the
                // root, which SetTreeViewModel, EditButtonStatus and Init's path matching rely on.
                var tabItem = new TabItem();
                var tabTree = new TreeView();
                tabItem.Name = item.Key;
                tabItem.Header = item.Key;
                tabTree.Name = item.Key;
                tabTree.SelectedItemChanged += TreeView_SelectedItemChanged;
                if (_treeNodeDoubleClick)
                    tabTree.MouseDoubleClick += TreeView_MouseDoubleClick;
                tabItem.Content = tabTree;
                TabControl.Items.Add(tabItem);
            }
        }

        /// <summary>
        /// 双击树结构节点
        /// </summary>
        /// <param name="sender">事件指针</param>
        /// <param name="e">事件btn</param>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The node comes from the tree that raised the event; with no selected node the
            // double-click is ignored.
            TreeNodeBaseViewModel selectNode = (sender as TreeView).SelectedItem as TreeNodeBaseViewModel;
            if (selectNode == null)
                return;
            // Path and the flag are set before CloseWindow, because Confirm returns early on the
            // flag and so leaves this node's path in Path rather than overwriting it.
            Path = selectNode.GetFullPathNameToRoot();
            _confirmDoubleClick = true;
            CloseWindow();
        }

        /// <summary>
        /// 设置树视图的ViewModel
        /// </summary>
        private void SetTreeViewModel()
        {
            // Cleared first, so with several tabs and none selected the model stays null.
            _treeViewModel = null;
            if (_classifiedTreeSource.Count == 1)
            {
                // Single group: the model is built from its only name list; the edit buttons for
                // this case are set by Init.
                _treeViewModel
                       = new TreeViewModel(_classifiedTreeSource.FirstOrDefault().Value);
                return;
            }

            // Several groups: the model is built from the name list of the selected tab, found by
            // tab Name, and the edit buttons follow that tab.
            foreach (TabItem tab in TabControl.Items)
            {
                if (tab.IsSelected)
                {
                    _treeViewModel = new TreeViewModel(_classifiedTreeSource[tab.Name]);
                    EditButtonStatus(tab.Name);
                    return;
                }
            }
        }

        /// <summary>
        /// 编辑器编辑按钮根据情况控制状态
        /// </summary>
        /// <param name="str">当前tab页标签</param>
        private void EditButtonStatus(string str)
        {
            // Only the IO tab enables the IO editor and only the Tag tab the tag editor; any other
            // name, such as Net, disables both.
            if (str == TabItemName.IO.ToString())
            {
                EditTag.IsEnabled = false;
                EditIoTag.IsEnabled = true;
                return;
            }
            if (str == TabItemName.Tag.ToString())
            {
                EditTag.IsEnabled = true;
                EditIoTag.IsEnabled = false;
                return;
            }
            EditTag.IsEnabled = false;
            EditIoTag.IsEnabled = false;
        }

        private void ChangTabItem(object sender, SelectionChangedEventArgs e)
        {
            // Every tab selection change rebuilds the tree model for the tab now selected.
            SetTreeSource();
        }

        /// <summary>
        /// 按分类后的数据绑定树 
        /// </summary>  
        private void SetTreeSource()
        {
            // With no groups both edit buttons are disabled and nothing is bound.
            if (_classifiedTreeSource == null || _classifiedTreeSource.Count == 0)
            {
                EditTag.IsEnabled = false;
                EditIoTag.IsEnabled = false;
                return;
            }

            SetTreeViewModel();
            // Each call makes a fresh TreeViewModel, so its handlers are attached here once:
            // closeMainWindow goes to CloseWindow and sendVariableName to the grid's search.
            this.DataContext = _treeViewModel;
            _treeViewModel.closeMainWindow += CloseWindow;
            _treeViewModel.sendVariableName += SearchVariableName;
            if (_classifiedTreeSource.Count == 0)
                EmptyWindow();
            else
                ShowWindow();
        }

        /// <summary>
        /// 弹窗treeview显示&&datagrid显示
        /// </summary>
        private void ShowWindow()
        {
            if (_classifiedTreeSource.Count != 0)
            {
                // The opening path ends with a variable name shown in the grid, so that segment is
                // dropped before searching the tree: "Tag.Group1.Var" searches for node path Tag,
                // Group1.
                string inputPath = InitPath(_originalPath);
                TreeNodeBaseViewModel result = _treeViewModel.GetTreeNodeWithFullPathNameToRoot(_treeViewModel.TreeViewNodes, inputPath.Split('.'), 0);
                // When no node matches, the first top-level node is selected instead, if the tree
                // has any.
                if (result == null)
                {
                    if (_treeViewModel.TreeViewNodes.Count != 0)
                        _treeViewModel.TreeViewNodes[0].IsSelected = true;
                    return;
                }
                // A matching node is made the tree's selected item through the model.
                _treeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(result, true);
            }
            else
                EmptyWindow();

        }

        /// <summary>
        /// 根据path路径截取树视图要展示的path路径，将带变量的去掉
        /// </summary>
        /// <param name="originalPath">晚会path路径字符串</param>
        /// <returns>带变量的去掉，可选择到treeviewmodel的填充数据</returns>
        private string InitPath(string originalPath)
        {
            // Null or empty gives empty; a single segment such as "Tag" also gives empty, since it
            // is only the variable part; "A.B.C" gives "A.B".
            if (string.IsNullOrEmpty(originalPath))
                return string.Empty;
            var strList = originalPath.Split('.').ToList();
            if (strList.Count < 2)
                return string.Empty;
            strList.RemoveAt(strList.Count - 1);
            var result = string.Join(".", strList);
            return result;
        }
        #endregion

        #region 连接控件初始化以及赋值

        /// <summary>
        /// 属性名和显示名Dictionary<Property, ColName>
        /// </summary>
        private Dictionary<string, string> _colAndProperty;

        /// <summary>
        /// 连接控件
        /// </summary>
        public VariableGrid ConnectGrid { get; set; }

        /// <summary>
        /// 当选中的树节点不包含任何东西时调用
        /// </summary>
        private void EmptyWindow()
        {
            // The grid model gets no paths and no rows.
            VariableGridViewModel gridViewModel = new VariableGridViewModel(null, null)
            {
                Source = null,
            };
            // The column mapping left by the last populated grid is reused, so an empty node keeps
            // the same columns.
            if (_colAndProperty != null && _colAndProperty.Count != 0)
                gridViewModel.ColAndProperty = _colAndProperty;
            // A new grid is built on each call rather than the old one being emptied.
            ConnectGrid = new VariableGrid(gridViewModel, _treeViewModel);
            // A new grid is added on each call, replacing the previous children of conncteGrid.
            conncteGrid.Children.Clear();
            conncteGrid.Children.Add(ConnectGrid);
            _gridViewModel = gridViewModel;
            if (_treeViewModel != null)
                _treeViewModel.ConnectPath = string.Empty;
        }

        /// <summary> 
        /// 初始化方法重载                  
        /// </summary>
        /// <param name="source">源</param>
        /// <param name="sourceType">源类型</param> 
        /// <param name="path">Path</param>
        /// <param name="typeEnum">需要展示的类型枚举，默认为全部类型</param>
        ///  <param name="hideToolBar">是否隐藏ToolBar</param>
        ///<param name="treeNodeDouble">是否允许树节点双击(默认不允许)</param>
        public void Init(Dictionary<string, object> source,
                     Dictionary<Type, SourceTypeModel> sourceType,
                     string path = null,
                     ValueEnum typeEnum = ValueEnum.AllType,
                     bool hideToolBar = false,
                     bool treeNodeDouble = false)
        {
            // Flags are stored before the empty-source check so they hold even when Init returns
            // early.
            _treeNodeDoubleClick = treeNodeDouble;
            // The requested value-type filter is not applied here but once, by ValueType_FirstTime
            // on the first node selection.
            _valueTypeEnum = typeEnum;
            //当点击一级节点时，用户没有填入PATH,由于传入的数据为树结构的，需要考虑到点击一级节点后的逻辑
            //原数据源为空
            if (source.Count == 0)
            {
                // An empty source shows an empty grid with no tree; _source and _treeViewModel
                // stay unset.
                EmptyWindow();
                return;
            }
            _source = source;
            _sourceType = sourceType;
            // Classification must come before CreateTreeView, which builds one tree per classified
            // group.
            ClassifySource(GetAllRootName(_source).ToList());
            textBox.GotFocus += TextBoxGetFocus;
            Path = path;
            // A null path is stored as empty, so Cancel returns empty and InitPath sees empty.
            _originalPath = string.IsNullOrEmpty(path) ? string.Empty : path;
            CreateTreeView();

            //单树根&&多树根 树Path设定
            if (SingleTree.Children.Count == 0)
            {
                // No trees at all means nothing to select, so the rest of setup, including hiding
                // the toolbar, is skipped.
                if (TabControl?.Items == null || TabControl.Items.Count == 0)
                    return;
            }

            //单树根树和属性名(用于编辑)
            if (SingleTree.Children.Count == 1)
            {
                // Single root: the tree is bound at once and the edit buttons follow the root
                // name, since no tab change will occur.
                SetTreeSource();
                EditButtonStatus(_classifiedTreeSource.FirstOrDefault().Key);
            }
            else if (TabControl.Items.Count >= 2)
            {
                // Several roots: with no opening path the first tab is selected; otherwise the tab
                // whose header equals the path's first segment, so "IO.Dev1.Var" selects IO and an
                // unmatched segment selects none. This branch does not call SetTreeSource itself.
                if (string.IsNullOrEmpty(_originalPath))
                {
                    (TabControl.Items[0] as TabItem).IsSelected = true;
                }
                else
                {
                    var firstPath = _originalPath.Split('.')[0];
                    foreach (TabItem tabItem in TabControl.Items)
                    {
                        if (firstPath == tabItem.Header.ToString())
                            tabItem.IsSelected = true;
                    }
                }
            }


            // hideToolBar collapses the filter button panel.
            if (hideToolBar)
            {
                FilterButtons.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 初始化，方法重载
        /// </summary>
        /// <param name="source">全部源数据</param>
        /// <param name="sourceType">源类型:(所有需要感官的属性集合)</param>
        /// <param name="itemName">显示的path名字</param>
        /// <param name="hideToolBar">是否隐藏工具栏</param>
        /// <param name="treeNodeDouble">是否允许树节点双击</param>
        public void Init(Dictionary<string, object> source,
                 Dictionary<Type, SourceTypeModel> sourceType,
                 string itemName, bool hideToolBar,
                 bool treeNodeDouble = false)
        {
            // Same as the main Init with every value type allowed.
            Init(source, sourceType, itemName, ValueEnum.AllType, hideToolBar, treeNodeDouble);
        }

        /// <summary>
        /// 为DataGrid为初始化为包含数据
        /// 1.  包含数据& _colAndProperty = null: 默认选中全部一级节点的id
        /// 2.包含数据 & _colAndProperty != null: 默认选中第一个
        /// </summary>
        /// <param name="currentPath">当前点击的树节点路径</param>
        private void SetDataGrid(string currentPath)
        {
            //source确定树节点
            if (_source.ContainsKey(currentPath))
            {
                // The grid is built only for a path that is a key of the whole source, and the
                // value under that key must be an IEnumerable of row objects.
                VariableGridViewModel gridViewModel = new VariableGridViewModel(_originalPath, currentPath)
                {
                    Source = (IEnumerable)_source[currentPath],
                };

                //单树根下数据全是Device类型
                foreach (var item in (IEnumerable)_source[currentPath])
                {
                    // Row types decide the columns: the loop stops at the first row that is either
                    // Device-derived two levels up or has an entry in _sourceType, and rows
                    // matching neither are skipped.
                    Type type = item.GetType();
                    // A row whose base type's base type has "Device" in its name takes columns,
                    // filter property and converters from the first _sourceType entry, not from
                    // its own type.
                    if (type.BaseType != null && type.BaseType.BaseType != null && type.BaseType.BaseType.Name.Contains("Device"))
                    {
                        _colAndProperty = _sourceType.FirstOrDefault().Value.ColAndProperty;
                        gridViewModel.ColAndProperty = _colAndProperty;
                        var filterName = _sourceType.FirstOrDefault().Value.FilterName;
                        //为颗粒度的过滤做准备
                        if (!string.IsNullOrEmpty(filterName))
                            gridViewModel.FilterProper = filterName;
                        gridViewModel.TextConverters = _sourceType.FirstOrDefault().Value?.NewColAndProperty;
                        break;
                    }

                    //不是Device类型
                    if (_sourceType.ContainsKey(type))
                    {
                        // Otherwise the row's exact runtime type must be a key of _sourceType;
                        // derived types are not looked up.
                        _colAndProperty = _sourceType[type].ColAndProperty;
                        gridViewModel.ColAndProperty = _colAndProperty;
                        var filterName = _sourceType[type].FilterName;
                        //为颗粒度的过滤做准备
                        if (!string.IsNullOrEmpty(filterName))
                            gridViewModel.FilterProper = filterName;
                        gridViewModel.TextConverters = _sourceType[type]?.NewColAndProperty;
                        break;
                    }
                }
                // The last captured button filter carries over to the new grid, so switching nodes
                // keeps the chosen value types.
                gridViewModel.ButtonFilterProperValues = ButtonFilterValue;
                // The previous grid is replaced rather than updated.
                ConnectGrid = new VariableGrid(gridViewModel, _treeViewModel);
                conncteGrid.Children.Clear();
                conncteGrid.Children.Add(ConnectGrid);
                _gridViewModel = gridViewModel;
            }
            else
                EmptyWindow(); 
        }

        /// <summary>
        /// 树节点改变方法
        /// </summary>
        /// <param name="sender">近距离指针</param>
        /// <param name="e">事件类型</param>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // With tabs, the node is read from the selected tab's tree, not necessarily from the
            // sender.
            TreeNodeBaseViewModel item = null;
            foreach (TabItem tabItem in TabControl.Items)
            {
                if (tabItem.IsSelected)
                {
                    var tab = tabItem.Content as TreeView;
                    if (tab == null)
                        break;

                    item = tab.SelectedItem as TreeNodeBaseViewModel;
                    if (tab.Name == TabItemName.IO.ToString())
                    {
                        // On the IO tab the IO editor is enabled only for a leaf node; with no
                        // node selected it is disabled, because the null count does not equal 0.
                        EditIoTag.IsEnabled = item?.ChildViewModels.Count == 0;
                    }
                    break;
                }
            }
            TreeView tree = sender as TreeView;
            if (_classifiedTreeSource.Count == 1)
            {
                // With a single root TabControl has no items, so the node comes from the sending
                // tree.
                item = tree.SelectedItem as TreeNodeBaseViewModel;
            }
            //选中了节点
            if (item != null)
            {
                _currentFullPath = item.GetFullPathNameToRoot();
            }
            else
            {
                // With no selected node, the first entry of the group's list from GetTreeSource is
                // used; if the tree name is not a group, _currentFullPath keeps its earlier value.
                if (tree != null && _classifiedTreeSource.Count != 0 && _classifiedTreeSource.ContainsKey(tree.Name))
                {
                    //存选中的名称
                    _currentFullPath = _classifiedTreeSource[tree.Name][0];
                }
            }
            // The grid is rebuilt on every selection change, then the one-time type filter is
            // applied to it.
            SetDataGrid(_currentFullPath);
            //对已选中的类名，再次进行类名过滤
            ValueType_FirstTime();
        }

        #region ---------------- 按钮过滤状态 ------------------
        //因为可能树结构之间切换，会再次对值类型进行过滤
        //例如从Device-Tag来回切换，会丢失之前的过滤状态
        private ValueEnum _valueTypeEnum;

        /// <summary>
        /// 初次进入界面，对过滤器展示类型进行处理
        /// </summary>
        private void ValueType_FirstTime()
        {
            // AllType means no preset filter; because the field is reset to AllType at the end,
            // the preset is applied only on the first selection after Init.
            if (_valueTypeEnum == ValueEnum.AllType)
                return;
            TypeEnum type = new TypeEnum();
            // GetTypeText yields type names together with a marker, Filter or Show, that tells how
            // the other names are read.
            var typeTextList = type.GetTypeText(_valueTypeEnum).ToList(); ;
            //过滤
            if (typeTextList.Contains(ValueEnum.Filter.ToString()))
            {
                // Filter mode: the listed names are excluded, so the buttons checked cover
                // type.ValueType minus those names. With ValueType Int32, String, Double and list
                // Filter, String, Int32 and Double remain, checking the integer and floating-point
                // buttons.
                var valueTypeList = type.ValueType;
                //过滤掉Filter类型，其余为需要过滤掉的类型
                typeTextList.Remove(ValueEnum.Filter.ToString());
                foreach (var item in typeTextList)
                {
                    if (valueTypeList.Contains(item))
                        valueTypeList.Remove(item);
                }
                SetButton(valueTypeList);
                // The grid gets the value names of all checked buttons and starts filtering.
                _gridViewModel.ButtonFilterProperValues = GetButtonFilterValue();
                _gridViewModel.IsFilter = true;
            }
            else if (typeTextList.Contains(ValueEnum.Show.ToString()))
            {
                // Show mode: the listed names themselves are checked.
                typeTextList.Remove(ValueEnum.Show.ToString());
                SetButton(typeTextList);
                _gridViewModel.ButtonFilterProperValues = GetButtonFilterValue();
                _gridViewModel.IsFilter = true;
            }
            // Reset even when neither marker is present.
            _valueTypeEnum = ValueEnum.AllType;
        }
        #endregion

        private void TextBoxGetFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder text on focus; text the user typed is left as is.
            if (textBox.Text == "搜索...")
                textBox.Text = "";
        }

        /// <summary>
        /// 去掉datagrid的路径，包含路径再带一级
        /// </summary>
        /// <param name="path">为选中项目传入路径</param>
        /// <returns>path去除最右端的变量名</returns>
        private static string WipeDeviceName(string path)
        {
            var result = "";
            if (!string.IsNullOrEmpty(path))
            {
                var tempNameList = path.Split('.');
                for (int i = 0; i < tempNameList.Length - 1; i++)
                {
                    result += tempNameList[i] + ".";
                }
            }
            else
                return null;
            if (!string.IsNullOrEmpty(result))
                return result.Substring(0, result.Length - 1);
            return result;
        }

        /// <summary>
        /// 根据按钮事件对Datagrid的源进行过滤
        /// </summary>
        private void Btn_click(object sender, RoutedEventArgs e)
        {
            // Recomputed from all checked toggles on each click, which also updates
            // ButtonFilterValue for the next grid.
            _gridViewModel.ButtonFilterProperValues = GetButtonFilterValue();
            _gridViewModel.IsFilter = true;
        }

        /// <summary>
        /// 控制按钮是否高亮
        /// </summary>
        /// <param name="textList">高亮的集合</param>
        private void SetButton(List<string> textList)
        {
            var btnList = new List<string>();
            var children = FilterButtons.Children;
            // Maps value type names to button captions, each caption once; names without a case,
            // such as UInt32Tag, check nothing.
            if (textList.Count != 0)
            
            {
                foreach (var item in textList)
                {
                    switch (item)
                    {
                        case "Long":
                        case "Int32":
                        case "Int16":
                        case "SByte":
                        case "LongTag":
                        case "Int32Tag":
                        case "Int16Tag":
                        case "SByteTag":
                            if (!btnList.Contains("整型"))
                                btnList.Add("整型");
                            break;
                        case "String":
                        case "StringTag":
                            if (!btnList.Contains("字符串"))
                                btnList.Add("字符串");
                            break;
                        case "ULong":
                        case "UInt32":
                        case "UInt16":
                        case "Byte":
                        case "ULongTag":
                            if (!btnList.Contains("无符号整型"))
                                btnList.Add("无符号整型");
                            break;
                        case "Datetime":
                            if (!btnList.Contains("日期"))
                                btnList.Add("日期");
                            break;
                        case "Double":
                        case "Float":
                            if (!btnList.Contains("浮点数"))
                                btnList.Add("浮点数");
                            break;
                        case "Boolean":
                        case "Bool":
                            if (!btnList.Contains("布尔值"))
                                btnList.Add("布尔值");
                            break;
                        case "Dynamic":
                            if (!btnList.Contains("Dynamic"))
                                btnList.Add("Dynamic");
                            break;
                    }
                }
            }
            foreach (var child in children)
            {
                var togBtn = child as ToggleButton;
                // A toggle is matched by the TextBlock at index 1 of its StackPanel content;
                // matching buttons are checked and none is unchecked, so earlier checks remain.
                var text = (togBtn?.Content as StackPanel)?.Children[1] as TextBlock;
                if (text != null && btnList.Contains(text.Text))
                {
                    togBtn.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 获取按钮高亮的类型名称 
        /// </summary>
        /// <returns>高亮按钮集合</returns>
        private List<string> GetButtonFilterValue()
        {
            // Inverse of SetButton: each checked caption expands to the value type names the grid
            // filters on. Checking the integer and string buttons gives ten names.
            List<string> strList = new List<string>();
            foreach (var item in FilterButtons.Children)
            {
                var btn = item as ToggleButton;
                if (btn != null && btn.IsChecked == true)
                {
                    var panel = btn.Content as StackPanel;
                    if (panel != null)
                    {
                        // The caption TextBlock must sit at index 1 of the button's StackPanel.
                        var textBlock = panel.Children[1] as TextBlock;
                        if (textBlock != null)
                        {
                            switch (textBlock.Text)
                            {
                                case "整型":
                                    strList.Add("Long");
                                    strList.Add("Int32");
                                    strList.Add("Int16");
                                    strList.Add("SByte");
                                    strList.Add("LongTag");
                                    strList.Add("Int32Tag");
                                    strList.Add("Int16Tag");
                                    strList.Add("SByteTag");
                                    break;
                                case "无符号整型":
                                    strList.Add("ULong");
                                    strList.Add("Uint32");
                                    strList.Add("Uint16");
                                    strList.Add("Byte");
                                    strList.Add("ULongTag");
                                    strList.Add("UInt32Tag");
                                    strList.Add("UInt16Tag");
                                    strList.Add("ByteTag");
                                    break;
                                case "字符串":
                                    strList.Add("String");
                                    strList.Add("StringTag");
                                    break;
                                case "日期":
                                    strList.Add("Datetime");
                                    strList.Add("DatetimeTag");
                                    break;
                                case "浮点数":
                                    strList.Add("Double");
                                    strList.Add("Float");
                                    strList.Add("DoubleTag");
                                    strList.Add("FloatTag");
                                    break;
                                case "Dynamic":
                                    strList.Add("Dynamic");
                                    strList.Add("DynamicTag");
                                    break;
                                // A checked caption outside the listed cases falls here and adds
                                // the boolean names.
                                default:
                                    strList.Add("Boolean");
                                    strList.Add("BoolTag");
                                    break;
                            }
                        }
                    }
                }
            }
            // Stored so SetDataGrid can hand the same filter to later grids.
            ButtonFilterValue = strList;
            return strList;
        }

        /// <summary>
        /// 由上一级窗口传入的搜素需要传入的参数
        /// </summary>
        public List<string> ButtonFilterValue { get; set; } = new List<string>();
        /// <summary>
        /// 局部搜索模式过滤
        ///传过来的Nmae和已经选中的PATH的NAME比较，若相同，则赋值
        /// </summary>
        /// <param name="Name">搜索传过来的JUST名字</param>
        private void SearchVariableName(string Name)
        {
            // Ignored until a grid model exists.
            if (_gridViewModel != null)
                _gridViewModel.SearchName = Name;
        }

        #endregion
        /// <summary>
        /// 确认按钮
        /// </summary>
        private void Confirm(object sender, RoutedEventArgs e)
        {
            // Set before the double-click check, so a double-click also reports as confirmed.
            ConfirmClicked = true;
            //树节点双击事件默认执行ConfirmClick事件
            if (_confirmDoubleClick)
                return;
            var returnPath = string.Empty;
            // Several selected rows: each becomes ItemTreePath plus the row's Name and a
            // semicolon, so rows A and B under Tag.G give "Tag.G.A;Tag.G.B;". Name is read through
            // dynamic and bound at run time.
            if (ConnectGrid.variableGrid.SelectedItems.Count > 1)
            {
                foreach (dynamic selectedItem in ConnectGrid.variableGrid.SelectedItems)
                {
                    returnPath += _gridViewModel.ItemTreePath + "." + selectedItem.Name + ";";
                }
                Path = returnPath;
                return;
            }
            // One or no selected row: the tree model's ConnectPath, or null when there is no
            // model.
            Path = _treeViewModel?.ConnectPath;
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Restores the opening path, empty when none was given; ConfirmClicked is left as it
            // was.
            Path = _originalPath;
        }

        #region 编辑器触发
        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void CloseWindow()
        {
            // Raising Click on the confirm button routes closing through that button's Click
            // handling, the same as pressing it.
            confirm.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void ShowTagWindow(object sender, RoutedEventArgs e)
        {

            // The editor is picked by a Header equal to the Tag tab name, and
            // Controllers_FinishEdit is subscribed again on every click.
            IVariableEditController controller = VariableEditControllers.FirstOrDefault(m => m.Header == TabItemName.Tag.ToString());

            if (controller != null)
                //订阅编辑器的完成事件
                controller.FinishEdit += Controllers_FinishEdit; ;

            // With a connected path the last segment is passed as the variable to edit, so
            // "Tag.G.Var" gives Var; a one-segment path stops without opening the editor.
            if (!string.IsNullOrEmpty(_treeViewModel.ConnectPath))
            {
                var splitString = _treeViewModel.ConnectPath.Split('.');
                if (splitString.Length == 1) return;

                controller?.Edit(_currentFullPath, splitString[splitString.Length - 1]);
                return;
            }
            // No connected path: the editor opens for the current node with no variable.
            controller?.Edit(_currentFullPath, null);
        }
        /// <summary>
        /// 编辑器侦听
        /// </summary>
        /// <param name="sender">发送处</param>
        /// <param name="e">传参</param>
        private void Controllers_FinishEdit(object sender, EventArgs e)
        {
            // An editor that reports no Source changes nothing.
            var controller = sender as IVariableEditController;

            //当前编辑完后添加节点
            if (controller?.Source == null) return;
            //修改数据源
            _classifiedSource[controller.Header] = controller.Source;
            // The group's data and tree names are replaced under the editor's Header, which must
            // equal a group name for the rebuild below to find it.
            _classifiedTreeSource[controller.Header] = GetTreeSource(controller.Source);

            // With no current node, only the stored groups are updated and the tree is not
            // rebuilt.
            if (string.IsNullOrEmpty(_currentFullPath)) return;
            // Only a path already in the whole source is refreshed, and the editor's Source must
            // hold that path.
            if (_source.ContainsKey(_currentFullPath))
            {
                //更新datagrid数据源
                _source[_currentFullPath] = controller.Source[_currentFullPath];
            }
            //更新数界面的集合
            _treeViewModel = new TreeViewModel(_classifiedTreeSource[controller.Header]);
            //重新构建视图
            this.DataContext = _treeViewModel;
            // The rebuild mirrors SetTreeSource but uses the edited group; ShowWindow then
            // reselects the node named by the opening path.
            _treeViewModel.closeMainWindow += CloseWindow;
            _treeViewModel.sendVariableName += SearchVariableName;
            ShowWindow();
        }

        private void ShowIoTagWindow(object sender, RoutedEventArgs e)
        {

            // Same flow as ShowTagWindow, for the editor whose Header is the IO tab name.
            IVariableEditController controller = VariableEditControllers.FirstOrDefault(m => m.Header == TabItemName.IO.ToString());

            if (controller != null)
                //订阅编辑器的完成事件
                controller.FinishEdit += Controllers_FinishEdit; ;

            if (!string.IsNullOrEmpty(_treeViewModel.ConnectPath))
            {
                var splitString = _treeViewModel.ConnectPath.Split('.');
                if (splitString.Length == 1) return;

                controller?.Edit(_currentFullPath, splitString[splitString.Length - 1]);
                return;
            }
            controller?.Edit(_currentFullPath, null);

        }
        #endregion
    }
}
