/*
 * Hosts an editable grid of row view models and hands data changes to a CustomDataGridViewModel.
 * The control also provides a configurable toolbar, a context menu, a fading search bar, and
 * xls/xlsx import and export. A view model passed to the constructor or to SetDataContext becomes
 * both ViewModel and DataContext. That data context change reaches the grid, which installs a
 * filter on the default collection view of ChildViewModels, and the grid's columns feed the search
 * box's column dictionary. Toolbar and command handlers call the view model's Add, Insert, Remove,
 * Clear, BatchAdd, Import and Export, then commit the pending edit, refresh the items and restore
 * selection and scroll position. Cell edit state is tracked across the mouse down, enter and leave
 * handlers through CurrentEditingDataGridCell and LastEditDataGridCell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.ProgressBars;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// CustomDataGridView.xaml 的交互逻辑
    /// </summary>
    public partial class CustomDataGridView : BaseMELLARIAUserControl, IDisposable
    {
        /// <summary>
        /// All seven routed commands are static, so every instance of this control shares the same
        /// command objects. Which instance handles a command depends on the command bindings met
        /// along the routed path from the command's target.
        /// </summary>
        public static RoutedUICommand InsertVariableCommand = new RoutedUICommand();               //插入命令

        public static RoutedUICommand DeleteCommand = new RoutedUICommand();                       //删除命令

        public static RoutedUICommand SelectAllCommand = new RoutedUICommand();                    //全选命令

        public static RoutedUICommand ExportToExcelCommand = new RoutedUICommand();                //导出命令

        public static RoutedUICommand TemplateCommand = new RoutedUICommand();                     //模板命令

        public static RoutedUICommand ClearCommand = new RoutedUICommand();                        //清除命令

        public static RoutedUICommand DatabaseCommand = new RoutedUICommand();                     //数据库配置命令

        /// <summary>
        /// One save command is shared by the toolbar button and the save menu item, so both are
        /// enabled through CanExcuteSave and run ExcuteSave together.
        /// </summary>
        private UICommand _saveUICommand; 

        /// <summary>
        /// Hides the base ViewModel with a typed view. The getter uses an as-cast, so it returns
        /// null when the base holds a view model of any other type, and the handlers below assume
        /// it is a CustomDataGridViewModel.
        /// </summary>
        public new CustomDataGridViewModel ViewModel
        {
            get { return base.ViewModel as CustomDataGridViewModel; }
            set => base.ViewModel = value;
        }

        /// <summary>
        /// Public handle on the inner IOTagsDataGrid. The constructors and SetDataContext reassign
        /// it to that same grid, and OnRender, GetDataGridShowItem and LostModifyClicked work
        /// through this property rather than the field.
        /// </summary>
        public DataGrid DataGrid { get; set; }
        /// <summary>
        /// Raised from CellMouseEnter only when something subscribes. With no subscriber, hovering
        /// a cell puts that cell into edit mode instead.
        /// </summary>
        public event System.EventHandler CellMouseHoverEvent;
        /// <summary>
        /// Forwarded unchanged by IOTagsDataGrid_MouseDoubleClick, passing on the grid's own sender
        /// and arguments.
        /// </summary>
        public event System.Windows.Input.MouseButtonEventHandler DatagridMouseDoubleClick;

        public delegate void ButtonClick(object sender, RoutedEventArgs e);

        /// <summary>
        /// Invoked by ExcuteSave after the pending cell edit is committed. The control itself saves
        /// nothing, so without a handler the save command only commits edits.
        /// </summary>
        public ButtonClick SaveButtonClick { get; set; }

        /// <summary>
        /// Counter reset to 1 before batch adds, imports and exports. BatchAdd takes it by
        /// reference on a worker thread, so that thread writes this field directly.
        /// </summary>
        private int _count;

        /// <summary>
        /// Current search text from the search box. OnFilterRow lets every row through while it is
        /// null or empty.
        /// </summary>
        private string _filterStr;

        /// <summary>
        /// Re-raised from the grid's inner ScrollViewer with this control as sender. The
        /// subscription to that ScrollViewer is made in OnRender.
        /// </summary>
        public event EventHandler<ScrollChangedEventArgs> ScrollChanged;

        /// <summary>
        /// Builds the control without a view model. It wires the shared save command, the data
        /// context and column change hooks that drive searching, and the fade-out and fade-in of
        /// the search bar.
        /// </summary>
        public CustomDataGridView()
        {
            InitializeComponent();
            DataGrid = IOTagsDataGrid;
            _saveUICommand = new UICommand(new DelegateCommand(ExcuteSave), CanExcuteSave, null, "保存")
            {
                IconType = IconType.Save
            };
            Btn_Save.UICommand = _saveUICommand;
            Menu_SaveBtn.UICommand = _saveUICommand;
            // The grid inherits this control's DataContext, so every later assignment of
            // DataContext reaches this handler. The handler then reinstalls the row filter on the
            // current ChildViewModels.
            this.IOTagsDataGrid.DataContextChanged += IOTagsDataGrid_DataContextChanged;
            // Each column added or removed rebuilds the search box's column dictionary, including
            // each column that CreateCol adds.
            this.IOTagsDataGrid.Columns.CollectionChanged += Columns_CollectionChanged;
            // Closing the search bar only fades its opacity to 0 over 200 ms, so the bar keeps its
            // layout space. Because the animation holds the property at its final value, later
            // direct sets of Opacity have no effect until another animation replaces it.
            Btn_CloseSearchBar.Click += (s, e) =>
            {
                //隐藏
                var animation = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = 0
                };
                animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                PART_SearchBar.BeginAnimation(UIElement.OpacityProperty, animation);
                //设置焦点
                this.Focus();
            };

            // ApplicationCommands.Find, Ctrl+F by default, fades the search bar back in over 200
            // ms and replaces the fade-out animation.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, (s, e) =>
            {
                var animation = new System.Windows.Media.Animation.DoubleAnimation
                {
                    To = 1
                };
                animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                PART_SearchBar.BeginAnimation(UIElement.OpacityProperty, animation);
            }));
        }

        /// <summary>
        /// Each render finds the first ScrollViewer below the grid, which must exist, and
        /// subscribes to its scroll changes. Removing the handler before adding it keeps repeated
        /// renders from stacking duplicate subscriptions.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var scrollViewer = FindChildren<ScrollViewer>(this.DataGrid).ToList()[0] as ScrollViewer;
            scrollViewer.ScrollChanged -= CustomDataGridView_ScrollChanged;
            scrollViewer.ScrollChanged += CustomDataGridView_ScrollChanged;

        }

        private void CustomDataGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Appends a new IconButton bound to the given command at the end of the toolbar.
        /// </summary>
        public void AddToolbarButton(UICommand uICommand)
        {
            IconButton btn = new IconButton();
            btn.UICommand = uICommand;
            ToolPanel.Items.Add(btn);
        }

        /// <summary>
        /// 添加工具栏控件
        /// </summary>
        /// <param name="control"></param>
        public void AddToolbarControl(Object control)
        {
            ToolPanel.Items.Add(control);
        }

        /// <summary>
        /// 移除工具栏按钮
        /// </summary>
        /// <param name="btnName"></param>
        public void RemoveToolbarButton(string btnName)
        {
            if (string.IsNullOrEmpty(btnName))
            {
                return;
            }

            // Removes only the first IconButton whose Text equals the name exactly. The break is
            // required because removing from Items while the foreach is still enumerating them
            // would make the next step throw.
            foreach (var item in ToolPanel.Items)
            {
                if (item is IconButton && (item as IconButton).Text == btnName)
                {
                    ToolPanel.Items.Remove(item as IconButton);
                    break;
                }
            }
        }

        /// <summary>
        /// 添加工具栏按钮
        /// </summary>
        /// <param name="button"></param>
        /// <param name="index"></param>
        public void AddToolbarButton(Button button, int index = -1)
        {
            if (button is null)
            {
                return;
            }

            // Any negative index, or one beyond the item count, appends; 0 up to Count inserts,
            // and Count itself lands at the end. For example, with 3 items, index 3 is inserted
            // last and index 4 is appended.
            if (index < 0 || index > this.ToolPanel.Items.Count)
            {
                this.ToolPanel.Items.Add(button);
            }
            else
            {
                this.ToolPanel.Items.Insert(index, button);
            }
        }

        /// <summary>
        /// 添加工具栏分隔符
        /// </summary>
        public void AddToolSeparator()
        {
            ToolPanel.Items.Add(new Separator());
        }

        /// <summary>
        /// Runs the parameterless constructor first, then applies the view model. This covers
        /// toolbar visibility flags, selection mode, extra toolbar commands, wheel forwarding, edit
        /// commit on clicks and the guard on starting an edit.
        /// </summary>
        public CustomDataGridView(CustomDataGridViewModel viewModel) : this()
        {
            // ViewModel is assigned before DataContext because setting DataContext fires the
            // grid's data context handler. That handler reads ViewModel.ChildViewModels to build
            // the row filter.
            this.ViewModel = viewModel;
            InitializeComponent();
            // The view model's delete event mirrors its IsDeleteEnabled flag onto the delete
            // button.
            viewModel.DeleteEvent += ViewModel_DeleteEvent;
            DataGrid = IOTagsDataGrid;
            //绑定数据源
            this.DataContext = viewModel;

            //工具栏
            if (viewModel.HiddenToolPanel)
            {
                // A hidden tool panel also removes the grid's context menu. AddContextMenu can
                // still create a new one later.
                this.ToolPanel.Visibility = Visibility.Collapsed;
                this.IOTagsDataGrid.ContextMenu = null;
            }
            // Each Hidden flag collapses its toolbar button and, where one exists, the matching
            // context menu item. Only the template and clear buttons are also set Visible
            // explicitly when their flag is off.
            if (!(viewModel.HiddenToolPanel))
            {
                //添加按钮
                if (viewModel.HiddenToolAddButton)
                {
                    this.Btn_Add.Visibility = this.Menu_AddBtn.Visibility = Visibility.Collapsed;
                }

                //插入按钮
                if (viewModel.HiddenToolInsetButton)
                {
                    this.Btn_Inset.Visibility = this.Menu_InsertBtn.Visibility = Visibility.Collapsed;
                }

                //导入按钮
                if (viewModel.HiddenToolInputButton)
                {
                    this.Btn_InPut.Visibility = Visibility.Collapsed;
                }

                //批量添加按钮
                if (viewModel.HiddenToolBatchAddButton)
                {
                    this.Btn_BacthAdd.Visibility = this.Menu_BatchAddBtn.Visibility = Visibility.Collapsed;
                }

                //导出按钮
                if (viewModel.HiddenToolOutPutButton)
                {
                    this.Btn_Output.Visibility = Visibility.Collapsed;
                }

                //保存按钮
                if (viewModel.HiddenToolSaveButton)
                {
                    this.Btn_Save.Visibility = this.Menu_SaveBtn.Visibility = Visibility.Collapsed;
                }

                //删除按钮
                if (viewModel.HiddenToolDeleteButton)
                {
                    this.Menu_DeleteBtn.Visibility = Visibility.Collapsed;
                    this.Button_DeleteIOTag.Visibility = Visibility.Collapsed;
                }

                //模板按钮  
                 if (viewModel.HiddenToolTemplateButton)
                {
                    this.Btn_Template.Visibility = Visibility.Collapsed;
                 }
                 else
                 {
                       this.Btn_Template.Visibility = Visibility.Visible;
                 }

                 //清除按钮  
                 if (viewModel.HiddenToolClearButton)
                {
                    this.Btn_Clear.Visibility = Visibility.Collapsed;
                 }
                 else
                 {
                       this.Btn_Clear.Visibility = Visibility.Visible;
                 }

                //设置位单选
                if (viewModel.IsSelectMulti == false)
                {
                    // With IsSelectMulti false the grid allows only one selected row at a time.
                    // This setting is applied only when the tool panel is visible.
                    IOTagsDataGrid.SelectionMode = DataGridSelectionMode.Single;
                }
            }

            if (!(viewModel.HiddenToolPanel))
            {
                //向工具栏添加用户自定义命令
                if (viewModel.UICommands?.Count > 0)
                {
                    // Extra commands from the view model become IconButtons placed after the
                    // built-in ones, each with a 5 px left margin.
                    foreach (var uICommand in viewModel.UICommands)
                    {
                        var btn = new IconButton() { UICommand = uICommand };
                        btn.Margin = new Thickness(5, 0, 0, 0);
                        ToolPanel.Items.Add(btn);
                    }
                }
            }

            //传递鼠标滚轮事件至父事件
            this.IOTagsDataGrid.PreviewMouseWheel += (sender, e) =>
            {
                // Re-raises each wheel movement as a MouseWheel event on the grid. MouseWheel
                // bubbles, so ancestors of the grid receive it as well. The preview event itself
                // is not marked handled.
                var args = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                args.RoutedEvent = Mouse.MouseWheelEvent;
                args.Source = sender;
                this.IOTagsDataGrid.RaiseEvent(args);
            };
            DataGrid = this.IOTagsDataGrid;

            // Any mouse down inside the control commits the current edit, so clicking outside an
            // edited cell ends that edit.
            AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(LostModifyClicked));
            // The setter is added to the grid's existing CellStyle, which must already be set.
            // HandledEventsToo lets CellMouseDown see clicks that cells or their editors have
            // already handled, which keeps edit-cell tracking current.
            this.IOTagsDataGrid.CellStyle.Setters.Add(
                new EventSetter(MouseDownEvent, new MouseButtonEventHandler(CellMouseDown))
                {
                    HandledEventsToo = true
                });

            // Blocks the grid's own begin-edit command for rows whose RowIsHitTestVisible is
            // false.
            SetDataGridCellReadOnly(this.IOTagsDataGrid);
        }

        /// <summary>
        /// Copies IsDeleteEnabled onto the delete toolbar button each time the view model raises
        /// its delete event.
        /// </summary>
        private void ViewModel_DeleteEvent()
        {
            if (this.ViewModel.IsDeleteEnabled)
            {
                this.Button_DeleteIOTag.IsEnabled = true;
            }
            else
            {
                this.Button_DeleteIOTag.IsEnabled = false;
            }
        }

        /// <summary>
        /// 添加DataGrid的右键菜单
        /// </summary>
        /// <param name="uICommands"></param>
        public void AddContextMenu(List<UICommand> uICommands)
        {
            // Null or empty lists change nothing. A new ContextMenu is created only when the grid
            // has none, for example after a hidden tool panel removed it; otherwise items are
            // appended after the existing ones.
            if (uICommands is null || uICommands.Count <= 0)
            {
                return;
            }

            if (this.IOTagsDataGrid.ContextMenu is null)
            {
                this.IOTagsDataGrid.ContextMenu = new ContextMenu();
            }
            foreach (var uICommand in uICommands)
            {
                var menuItem = new CustomMenuItem() { UICommand = uICommand };
                this.IOTagsDataGrid.ContextMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// 鼠标左键单击其他区域取消修改状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LostModifyClicked(object sender, RoutedEventArgs e)
        {
            // Commits the current cell and row edit of the grid behind the DataGrid property.
            DataGrid?.CommitEdit();
        }

        /// <summary>
        /// 根据模型生成DataGrid的列
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void CreateCol<T>()
        {
            // Builds columns from the public properties of T that carry
            // CustomDatagridColAttribute, in the order GetSelfAttribute produces. A property named
            // after a column's DataSource plus "Converter" supplies that column's value converter
            // type.
            var dic = GetPropertiesDic<T>();
            var tempColAttrs = GetSelfAttribute(dic);
            if (tempColAttrs.Count <= 0)
            {
                return;
            }

            foreach (var item in tempColAttrs)
            {
                IDataGridCustomColumn tempDataGridColumn = null;

                #region 初始化DataGrid列

                // The header is the attribute's ColHeader, unless a LanguageSourceKey is given;
                // then the localized text for that key replaces it.
                string title = item.ColHeader;
                if (!String.IsNullOrEmpty(item.LanguageSourceKey))
                {
                    title = LanguageKeys.GetContent(item.LanguageSourceKey);
                }
                switch (item.ColumnType)
                {
                    case ColumnType.DataGridColTextBlock:
                        tempDataGridColumn = new DataGridColTextBlock(title, item.DataSource);
                        break;
                    case ColumnType.DataGridColTextBox:
                        tempDataGridColumn = new DataGridColTextBox(title, item.DataSource);
                        break;
                    // Number up-down columns are not supported and stop column creation with
                    // NotSupportedException. Any columns already added stay in place.
                    case ColumnType.DataGridColNumberUpDown:
                        throw new NotSupportedException();
                    case ColumnType.DataGridColComboBox:
                        tempDataGridColumn = new DataGridColComboBox(title, item.DataSource, item.ComboBoxItemSource, item.ComboBoxTxtDataSource);//UsingXaml
                        break;
                    case ColumnType.DataGridColComboBoxEditable:
                        tempDataGridColumn = new DataGridColComboBoxEditable(title, item.DataSource, item.ComboBoxItemSource);//UsingXaml
                        break;
                    case ColumnType.DataGridColTextDialog:
                        tempDataGridColumn = new DataGridColTextDialog(title, item.DataSource, item.ChooseButtonCommand, item.DeleteButtonCommand, item.DataGridColTextDialogEditable, item.HideDeleteButton);//UsingXaml
                        break;
                    case ColumnType.DataGridColCheckBox:
                        tempDataGridColumn = new DataGridColCheckBox(title, item.DataSource);
                        break;
                    case ColumnType.DataGridColButton:
                        tempDataGridColumn = new DataGridColButton(title, item.DataSource, item.ButtonCommandSource);
                        break;
                    case ColumnType.DataGridColPasswordBox:
                        tempDataGridColumn = new DataGridColPasswordBox(title, item.DataSource);
                        break;
                    case ColumnType.DataGridColDateTime:
                        tempDataGridColumn = new DataGridColDateTime(title, item.DataSource, item.DataTimeFormate);//UsingXaml
                        break;
                }

                // Width, width limits, tooltip, number flag and the enable and read-only bindings
                // are copied from the attribute before the converter is attached and the column is
                // built.
                SetComonParameters((DataGridCustomColumn)tempDataGridColumn, item);
                #endregion
                #region 初始化转换器
                // The converter comes from the property's declared type, not its value. For
                // DataSource "Address", a property "AddressConverter" of type X makes this create
                // a new X through its public parameterless constructor. X must implement
                // IValueConverter, or the cast throws.
                if (dic.ContainsKey(item.DataSource + "Converter"))
                {
                    PropertyInfo property = dic[item.DataSource + "Converter"];
                    var valueConverterType = property.PropertyType;
                    IValueConverter converter = (IValueConverter)Activator.CreateInstance(property.PropertyType);
                    ((DataGridCustomColumn)tempDataGridColumn).ValueConverter = converter;
                }
                #endregion

                // CreateColumn turns the description into the WPF column. Adding it also triggers
                // Columns_CollectionChanged, so the search column list is rebuilt once per column.
                this.IOTagsDataGrid.Columns.Add(tempDataGridColumn.CreateColumn());
            }
        }

        /// <summary>
        /// 添加DataGridColumn
        /// </summary>
        /// <param name="column"></param>
        /// <param name="colNumber"></param>
        public void AddCol(DataGridTemplateColumn column, int colNumber = -1)
        {
            // Only -1 appends; any other number goes straight to Insert. That number must lie
            // between 0 and the current column count, or the insert throws.
            if (column is null)
            {
                return;
            }

            if (colNumber == -1)
            {
                this.IOTagsDataGrid.Columns.Add(column);
            }
            else
            {
                this.IOTagsDataGrid.Columns.Insert(colNumber, column);
            }

        }

        /// <summary>
        /// 插入列
        /// </summary>
        /// <param name="index"></param>
        /// <param name="column"></param>
        public void InsetCol(int index, DataGridTemplateColumn column)
        {
            if (column is null)
            {
                return;
            }
            // The index goes straight to Insert, so it must lie between 0 and the current column
            // count.
            this.IOTagsDataGrid.Columns.Insert(index, column);
        }

        /// <summary>
        /// 设置共同属性
        /// </summary>
        /// <param name="column"></param>
        /// <param name="colAttr"></param>
        private void SetComonParameters(DataGridCustomColumn column, CustomDatagridColAttribute colAttr)
        {
            // Pixel width uses Width in pixels when positive and falls back to one star share
            // otherwise. SizeToCells, SizeToHeader and Star use a factor of 1, and any other unit
            // type, Auto included, becomes Auto. MinWidth and MaxWidth are copied as given.
            column.Visibility = colAttr.Visibility;
            if (colAttr.WithType == DataGridLengthUnitType.Pixel)
            {
                if (colAttr.Width > 0)
                {
                    column.Width = colAttr.Width;
                }
                else
                {
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
            else if (colAttr.WithType == DataGridLengthUnitType.SizeToCells)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);

            }
            else if (colAttr.WithType == DataGridLengthUnitType.SizeToHeader)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);
            }
            else if (colAttr.WithType == DataGridLengthUnitType.Star)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            else
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

            }
            column.MinWidth = colAttr.MinWidth;
            column.MaxWidth = colAttr.MaxWidth;
            column.ToolTipSource = colAttr.ToolTipSource;
            column.isNumberCol = colAttr.isNumberCol;
            column.IsEnableSource = colAttr.IsEnableSource;
            column.IsReadOnlySource = colAttr.IsReadOnlySource;
        }
        /// <summary>
        /// 获取属性的字典
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private Dictionary<string, System.Reflection.PropertyInfo> GetPropertiesDic<T>()
        {
            // GetProperties returns the public instance and static properties, inherited ones
            // included. When a name appears twice, as with a property redeclared with new, only
            // the first one returned is kept.
            var modelProperties = typeof(T).GetProperties();
            Dictionary<string, System.Reflection.PropertyInfo> dic = new Dictionary<string, PropertyInfo>();
            foreach (var item in modelProperties)
            {
                if (!dic.ContainsKey(item.Name))
                {
                    dic.Add(item.Name, item);
                }
            }
            return dic;
        }

        private List<CustomDatagridColAttribute> GetSelfAttribute(Dictionary<string, PropertyInfo> dic)
        {
            // An empty property dictionary returns null rather than an empty list.
            if (dic.Count == 0)
            {
                return null;
            }

            List<CustomDatagridColAttribute> colAttrs = new List<CustomDatagridColAttribute>();
            foreach (var item in dic)
            {
                // Inherited attributes count too, and only the first CustomDatagridColAttribute
                // found on a property is used.
                var attrs = item.Value.GetCustomAttributes(typeof(CustomDatagridColAttribute), true);
                if (attrs.Length <= 0)
                {
                    continue;
                }

                // Order is an insert position into the list built so far, not a sort key. An
                // attribute goes to index Order when that index exists or equals the current
                // count, otherwise to the end, and a negative Order always appends. Attributes met
                // in the order 2, 0, 1 give [2], then [0, 2], then [0, 1, 2]; met as 1, 0 they
                // give [1], then [0, 1]. The result therefore depends on the order reflection
                // returns the properties.
                CustomDatagridColAttribute attr = attrs[0] as CustomDatagridColAttribute;
                if (attr is null)
                {
                    continue;
                }

                //升序排序   
                if (attr.Order >= 0 && attr.Order <= colAttrs.Count)
                {
                    colAttrs.Insert(attr.Order, attr);
                }
                else
                {
                    colAttrs.Add(attr);
                }
            }

            return colAttrs;
        }

        /// <summary>
        /// 获取一页显示的数据项
        /// </summary>
        /// <returns></returns>
        public List<object> GetDataGridShowItem()
        {
            // Collects the DataContext of every DataGridRow now in the grid's visual tree. With
            // row virtualization this is the realized rows around the viewport, not the whole
            // collection.
            return this.FindChildren<DataGridRow>(this.DataGrid).Select(t => t.DataContext).ToList();
        }

        /// <summary>
        /// 改变行首
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {

            // Row headers show 1-based positions in the current view, so the row at index 0 shows
            // 1. The header width is recomputed from that number, so it follows the last row
            // loaded. The delete button is enabled whenever the grid has items.
            int tempIndex = e.Row.GetIndex() + 1;
            this.IOTagsDataGrid.RowHeaderWidth = SetHeaderWidth(tempIndex);
            e.Row.Header = tempIndex;
            JudgeIfButtonDeleteIsEnable();

        }

        /// <summary>
        /// 随着行数增加行头的宽度增加
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int SetHeaderWidth(int index)
        {
            // Width grows 5 px per digit from a base of 30, plus 5 px more from seven digits on.
            // Index 9 gives 35, 999999 gives 60 and 1000000 gives 70.
            int digit = index.ToString().Length;
            if (digit < 7)
            {
                return 30 + digit * 5;
            }
            else
            {
                return 35 + digit * 5;
            }
        }

        public virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // When rows exist, the first one is selected and reported to the view model.
            // SetDataContext also calls this, with null arguments, after swapping view models.
            if (this.ViewModel?.ChildViewModels?.Count > 0)
            {
                this.IOTagsDataGrid.SelectedIndex = 0;
                this.ViewModel.SelectRowChanged(this.ViewModel.ChildViewModels[0]);
            }
        }

        private void IOTagsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DatagridMouseDoubleClick?.Invoke(sender, e);
        }

        #region 逻辑处理

        /// <summary>   
        /// 添加变量 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void Button_AddIOTag_OnClick(object sender, RoutedEventArgs e)
        {

            try
            {
                // The view model adds the row, then the last row of the view is selected, which is
                // the new item when Add appends it. Committing, refreshing and scrolling then make
                // that row current and visible.
                this.ViewModel.Add();
                SelectLastRow();
                IOTagsDataGrid.CommitEdit();
                // Items.Refresh re-runs the view. This reapplies the search filter and regenerates
                // rows, so their number headers are reassigned.
                IOTagsDataGrid.Items.Refresh();
                ScrollIntoView();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "添加变量出现错误！");
            }
            finally
            {
            }
        }

        /// <summary>
        /// 插入变量判断是否可以可执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteInsertVariable(object sender, CanExecuteRoutedEventArgs e)
        {
            // Insertion is disabled only when a view model exists and has no rows; with no view
            // model the command stays enabled.
            if (this.ViewModel != null && this.ViewModel.ChildViewModels.Count <= 0)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;   //本条命令默认是可执行的
            }
        }

        /// <summary>   
        /// 插入变量
        /// </summary>
        /// <param name="sender"></param>   
        /// <param name="e"></param>
        private void ExcuteInsertVariable(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // With a selected row, the new item is inserted at that row's index in
                // ChildViewModels and the grid selects the same index. Without one, the command
                // behaves like Add and selects the last row.
                if (this.ViewModel.SelectedRow != null)
                {
                    int index = this.ViewModel.ChildViewModels.IndexOf(this.ViewModel.SelectedRow);
                    this.ViewModel.Insert(index);
                    IOTagsDataGrid.SelectedIndex = index;
                    IOTagsDataGrid.Focus();
                }
                else
                {
                    this.ViewModel.Add();
                    SelectLastRow();
                }
                IOTagsDataGrid.CommitEdit();
                IOTagsDataGrid.Items.Refresh();

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "插入变量出现错误！");
            }
            finally
            {
            }
        }

        /// <summary>   
        /// 批量添加变量  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void Button_BatchAddIOTag_OnClick(object sender, RoutedEventArgs e)
        {
            BaseMELLARIAUserControl baseUserControl = null;
            try
            {
                // The batch dialog's view type and constructor arguments come from the view model.
                // The type is created by its full name from its own assembly, ignoring case, and
                // must derive from BaseView, or ContentSource becomes null.
                this.ViewModel.GetBatchAddUIParaMeters();
                var tempUIType = this.ViewModel.BatchAddUIType;
                var frm = new AutoPopFrm()
                {
                    ContentSource = tempUIType.Assembly.CreateInstance(tempUIType.ToString(), true, BindingFlags.Default, null,
                           this.ViewModel.BatchAddUIConstructorParameters, null, null) as BaseView
                };
                var windowSetting = frm.CreateWindowSetting("批量添加");
                var result = ScadaWindowManager.ShowWindow(windowSetting);
                // A dialog result of false ends the handler here with no changes.
                if (!result.Value)
                {
                    return;
                }
                else
                {
                    BaseBatchAddViewModel batchAddViewModel = (BaseBatchAddViewModel)(frm.ContentSource.ViewModel);
                    // Only a positive Amount starts work. The selected row is captured before
                    // DataContext is cleared, and the grid stays unbound while the add runs.
                    if (batchAddViewModel != null && batchAddViewModel.Amount > 0)
                    {
                        BaseViewModel selectedBaseViewModel = this.ViewModel.SelectedRow;
                        this.DataContext = null;
                        _count = 1;
                        var t = this.FindParentObject<Window>();
                        // The progress animation is shown on the first BaseMELLARIAUserControl in the
                        // hosting window, and on this control only when none is found.
                        baseUserControl = t.FindFirstVisualChild<BaseMELLARIAUserControl>();
                        if (baseUserControl is null)
                        {
                            baseUserControl = this;
                        }
                        baseUserControl.AnimationConfig.Show();
                        baseUserControl.AnimationConfig.MsgContent = "正在批量添加变量...";
                        // BatchAdd runs on a separate thread and receives the Dispatcher for any
                        // UI work. Its exceptions are logged and shown, and the rebinding below
                        // runs whether it succeeded or not.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                this.ViewModel.BatchAdd(batchAddViewModel, selectedBaseViewModel, ref _count, this.Dispatcher);
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(ex);
                                ScadaWindowManager.ShowException(ex, "批量添加出现错误！");
                            }

                            // Back on the UI thread, the view model is rebound, which reinstalls
                            // the row filter through the data context handler. The last row is
                            // then selected and scrolled into view, the view model is marked
                            // modified and the progress animation is hidden.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.DataContext = this.ViewModel;
                                SelectLastRow();
                                IOTagsDataGrid.CommitEdit();
                                IOTagsDataGrid.Items.Refresh();
                                ViewModel.IsModify = true;
                                ScrollIntoView();
                                baseUserControl?.AnimationConfig?.Hide();
                            }));
                        });

                        thread.Start();
                    }
                }

            }
            catch (Exception ex)
            {
                // This catch covers failures up to starting the thread; after that, the worker
                // hides the animation itself.
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "批量添加出现错误！");
                baseUserControl?.AnimationConfig?.Hide();
            }
            finally
            {
            }
        }

        /// <summary>
        /// delete是否可执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteDeleteVariable(object sender, CanExecuteRoutedEventArgs e)
        {
            // Deletion needs a view model, at least one row and the view model's CanRemove
            // approval.
            if (this.ViewModel == null || this.ViewModel.ChildViewModels.Count <= 0 || !this.ViewModel.CanRemove())
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;   //本条命令默认是可执行的
            }
        }

        /// <summary>   
        /// 删除变量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ExcuteDeleteVariable(object sender, ExecutedRoutedEventArgs e)
        {
            // Routed-command entry point. It ignores its arguments and runs the parameterless
            // overload, which the Delete key also reaches.
            ExcuteDeleteVariable();
        }

        /// <summary>   
        /// 删除变量
        /// </summary>
        public void ExcuteDeleteVariable()
        {
            try
            {
                // Repeats the checks of CanExcuteDeleteVariable, since this public overload can
                // also be called directly.
                if (this.ViewModel == null || this.ViewModel.ChildViewModels.Count <= 0 || !this.ViewModel.CanRemove())
                {
                    return;
                }

                // The selected index is saved before rows change, so selection can be restored
                // near the same place afterwards.
                int index = IOTagsDataGrid.SelectedIndex;
                ViewModel.SelectedRows_Delete.Clear();
                //保存批量选中行
                if (IOTagsDataGrid.SelectedItems.Count > 0)
                {
                    // While deleting, a progress window is shown and the user element is disabled.
                    // The finally block restores both even when removal throws, and such
                    // exceptions are only logged.
                    ProgressBarAnimation progressBarAnimation = new ProgressBarAnimation();
                    try
                    {
                        progressBarAnimation.ChangeShowMsg("正在删除中...");
                        this.user.IsEnabled = false;
                        progressBarAnimation.Show();

                        //判断是否为全部删除
                        if (IOTagsDataGrid.SelectedItems.Count == this.ViewModel.ChildViewModels.Count)
                        {
                            // When every row of the collection is selected, a single Clear
                            // replaces row-by-row removal, with the grid unbound meanwhile.
                            this.DataContext = null;
                            ViewModel.Clear();
                            this.DataContext = this.ViewModel;
                        }
                        else
                        {
                            // The selection is copied into SelectedRows_Delete before anything is
                            // removed, because removing items changes SelectedItems. The removal
                            // loop then walks this copy while the grid is unbound, and the grid is
                            // rebound afterwards.
                            foreach (var selectedItem in IOTagsDataGrid.SelectedItems)
                            {
                                this.ViewModel.SelectedRows_Delete.Add(selectedItem as BaseViewModel);
                            }

                            this.DataContext = null;
                            //删除选中
                            foreach (var item in this.ViewModel.SelectedRows_Delete)
                            {
                                this.ViewModel.Remove(item);
                            }
                            this.DataContext = this.ViewModel;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                    finally
                    {
                        this.user.IsEnabled = true;
                        progressBarAnimation.Close();
                    }

                }
                else
                {
                    // With nothing selected, the user is asked to select rows, and no refresh or
                    // reselection happens.
                    ScadaWindowManager.ShowMessage("请选择要删除的行！", "提示");
                    return;
                }

                //执行删除之后记得刷新
                IOTagsDataGrid.CommitEdit();
                IOTagsDataGrid.Items.Refresh();
                // The saved index is kept if it still exists; otherwise the row above it is
                // selected. With 5 rows and index 4 selected, deleting that row leaves 4 rows, so
                // index 3 is chosen. With index 0 and an empty grid, nothing is selected.
                if (index >= 0 && IOTagsDataGrid.Items.Count - 1 >= index)
                {
                    IOTagsDataGrid.SelectedIndex = index;
                }
                else if (index > 0)
                {
                    IOTagsDataGrid.SelectedIndex = index - 1;
                }
                IOTagsDataGrid.Focus();
                JudgeIfButtonDeleteIsEnable();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "删除出现异常！");
            }
            finally
            {
            }
        }

        /// <summary>
        /// 导入变量按钮  由继承类实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void Button_Import_OnClick(object sender, RoutedEventArgs e)
        {
            BaseMELLARIAUserControl baseUserControl = null;
            // Only .xls and .xlsx files can be picked. Cancelling returns at once and skips the
            // refresh at the end of the method.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel 97-2003工作簿(*.xls)|*.xls|Excel 工作簿(*.xlsx)|*.xlsx";
            try
            {

                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }
                else
                {
                    // The view model's Import reports success or failure along with a message, and
                    // both are shown. Exceptions from the import are logged as warnings and shown;
                    // the outer catch only sees failures outside the import itself.
                    _count = 1;
                    string msg = "";
                    var t = this.FindParentObject<Window>();
                    baseUserControl = t.FindFirstVisualChild<BaseMELLARIAUserControl>();
                    if (baseUserControl is null)
                    {
                        baseUserControl = this;
                    }
                    baseUserControl.AnimationConfig.Show();
                    baseUserControl.AnimationConfig.MsgContent = "正在导入变量...";
                    try
                    {
                        if (this.ViewModel.Import(openFileDialog.FileName, out msg))
                        {
                            ScadaWindowManager.ShowMessage("导入成功！\r\n" + msg, "提示");

                        }
                        else
                        {
                            ScadaWindowManager.ShowMessage("导入失败！详情如下：\r\n" + msg, "提示");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnException(ex);
                        ScadaWindowManager.ShowException(ex, "导入出现异常！");
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "导入出现异常！");
            }
            finally
            {
                // The animation is hidden whether the import succeeded, failed or threw.
                baseUserControl?.AnimationConfig?.Hide();
            }

            // After any attempted import, the grid commits, refreshes, takes focus and scrolls to
            // the selected row.
            IOTagsDataGrid.CommitEdit();
            IOTagsDataGrid.Items.Refresh();
            IOTagsDataGrid.Focus();
            ScrollIntoView();
        }

        /// <summary>
        /// 导出excel是否可执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteExportToExcel(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is disabled only when a view model exists and has no rows.
            if (this.ViewModel != null && this.ViewModel.ChildViewModels.Count <= 0)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;   //本条命令默认是可执行的
            }
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteExportToExcel(object sender, ExecutedRoutedEventArgs e)
        {
            BaseMELLARIAUserControl baseUserControl = null;
            // An empty table shows a message and returns before any dialog opens.
            if (this.ViewModel.ChildViewModels.Count == 0)
            {
                ScadaWindowManager.ShowMessage("表中无数据", "提示");
                return;
            }
            //选择文件路径和默认文件名
            string tempDefaultFilePath = this.ViewModel.GetDefaultExportFileName();

            // The dialog opens in the user's Documents folder, with the view model's default name
            // and the same Excel filters as import.
            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Filter = "Excel 97-2003工作簿(*.xls)|*.xls|Excel 工作簿(*.xlsx)|*.xlsx",
                FileName = tempDefaultFilePath,
            };

            // ShowDialog returns a nullable bool, and cancelling gives false. Then nothing is
            // exported, and only the focus changes below.
            if ((bool)saveFileDialog.ShowDialog())
            {
                try
                {
                    var t = this.FindParentObject<Window>();
                    baseUserControl = t.FindFirstVisualChild<BaseMELLARIAUserControl>();
                    if (baseUserControl is null)
                    {
                        baseUserControl = this;
                    }
                    baseUserControl.AnimationConfig.Show();
                    baseUserControl.AnimationConfig.MsgContent = "正在导出变量...";
                    _count = 1;

                    // On success, the user is asked whether to open the file, and Process.Start
                    // hands its path to the system. On failure, the view model's message is shown.
                    if (this.ViewModel.Export(saveFileDialog.FileName, out string msg))
                    {
                        //询问是否打开
                        if (ScadaWindowManager.AskQuestion("导出成功！\r\n路径：" +
                            saveFileDialog.FileName + "\r\n是否打开表格?"))
                        {
                            System.Diagnostics.Process.Start(saveFileDialog.FileName);
                        }
                    }
                    else
                    {
                        //导出失败
                        ScadaWindowManager.ShowMessage("导出失败！详情如下：\r\n" + msg);
                    }


                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    ScadaWindowManager.ShowException(ex, "导出出现异常！");
                }
            }
            // Export runs on the UI thread inside this handler, so the animation is hidden only
            // after it completes or fails.
            baseUserControl?.AnimationConfig?.Hide();
            IOTagsDataGrid.Focus();
        }

        /// <summary>
        /// 保存是否可执行
        /// </summary>
        private bool CanExcuteSave()
        {
            // Save is disabled only when a view model exists and reports no modification; with no
            // view model it stays enabled.
            if (this.ViewModel != null && !this.ViewModel.IsModify)
            {
                return false;
            }
            else
            {
                return true;  //本条命令默认是可执行的
            }
        }

        /// <summary>   
        /// 保存变量
        /// </summary>
        /// <param name="paremeters"></param>
        public object ExcuteSave(object[] paremeters)
        {
            try
            {
                // Committing first pushes any cell still being edited into its row item, so
                // SaveButtonClick handlers see the latest values. The method always returns null
                // and turns exceptions into a logged error dialog.
                IOTagsDataGrid.CommitEdit();
                SaveButtonClick?.Invoke(this, new RoutedEventArgs());
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "保存出现错误！");
            }

            return null;
        }

        /// <summary>
        /// 全选是否可执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Select all is disabled only when a view model exists and has no rows.
            if (this.ViewModel != null && this.ViewModel.ChildViewModels.Count <= 0)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;   //本条命令默认是可执行的
            }
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteSelectAll(object sender, ExecutedRoutedEventArgs e)
        {

            // Selects every row in the current view; after a search, that is only the rows the
            // filter keeps.
            IOTagsDataGrid.SelectAll();
        }

        #endregion
        /// <summary>   
        /// 对子节点执行某种操作 
        /// </summary>    
        private IEnumerable<T> FindChildren<T>(DependencyObject parent)
            where T : class
        {
            // Walks the visual tree depth first, yielding each match before its descendants and
            // searching inside matches too; the parent itself is never yielded. The iterator is
            // lazy, so the tree is read only as the caller enumerates it.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count <= 0)
                yield break;

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                T tChild = child as T;

                if (tChild != null)
                    yield return tChild;

                foreach (T childOfChild in FindChildren<T>(child))
                    yield return childOfChild;
            }
        }
        #region 外部方法

        /// <summary>   
        /// 绑定数据  
        /// </summary>
        /// <param name="customDataGridViewModel"></param>
        public void SetDataContext(CustomDataGridViewModel customDataGridViewModel)
        {
            // A null view model is ignored. DataContext is cleared before ViewModel changes and
            // set again after, so the grid's data context handler runs against the new view model
            // and rebuilds the row filter. The first row is then selected.
            if (customDataGridViewModel != null)
            {
                this.DataContext = null;
                this.ViewModel = customDataGridViewModel;
                this.DataContext = this.ViewModel;
                this.UserControl_Loaded(null, null);
                DataGrid = this.IOTagsDataGrid;
            }

        }

        /// <summary>   
        /// 判断 删除按钮是否能使用 
        /// </summary>
        private void JudgeIfButtonDeleteIsEnable()
        {
            // Counts the items in the grid's view, so a search that hides every row also disables
            // the delete button.
            Button_DeleteIOTag.IsEnabled = IOTagsDataGrid.Items.Count > 0 ? true : false;
        }
        /// <summary>
        /// 选中最后一行
        /// </summary>
        public void SelectLastRow()
        {
            // Selects the last row of the current view and focuses the grid. An empty view leaves
            // the selection unchanged.
            if (this.IOTagsDataGrid.Items.Count >= 1)
            {
                this.IOTagsDataGrid.SelectedIndex = this.IOTagsDataGrid.Items.Count - 1;
                this.IOTagsDataGrid.Focus();
            }

        }
        private void ScrollIntoView()
        {
            // Scrolls only when a row is selected, bringing that row into view.
            if (IOTagsDataGrid.SelectedItem != null)
            {
                IOTagsDataGrid.ScrollIntoView(IOTagsDataGrid.SelectedItem);
            }
        }

        /// <summary>
        /// 鼠标右键点击的时候保证此DataGrid有光标且没有处于编辑状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IOTagsDataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focusing and committing on a right click means context menu commands act on a
            // focused grid with no edit in progress.
            if (!IOTagsDataGrid.IsFocused)
            {
                IOTagsDataGrid.Focus();
            }
            IOTagsDataGrid.CommitEdit();
        }

        /// <summary>
        /// 对绑定的DataGrid的单元格的点击行为控制   
        /// </summary>
        /// <param name="myDataGrid"></param>
        private void SetDataGridCellReadOnly(DataGrid myDataGrid)
        {
            //设置DataGrid的点击事件
            myDataGrid.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(
                delegate (object sender, ExecutedRoutedEventArgs args)
                {
                    // Only BeginEditCommand is inspected. The row view model is the DataContext of
                    // the element focused in the grid's focus scope, taken as
                    // BaseCustomDataGridRow. Marking the command handled when RowIsHitTestVisible
                    // is false keeps the built-in edit mode from starting on that row; all other
                    // rows and commands pass through.
                    if (args.Command == DataGrid.BeginEditCommand)
                    {
                        DataGrid dataGrid = sender as DataGrid;
                        var currentCell = FocusManager.GetFocusScope((DataGrid)sender);
                        var dataCel = (FocusManager.GetFocusedElement(currentCell) as FrameworkElement).DataContext;
                        var viewModel = dataCel as BaseCustomDataGridRow;
                        //这种方式实现了：双击args.Handled = true;时不进入自带的编辑状态，
                        //而改成进入自定义的编辑状态
                        if (!viewModel.RowIsHitTestVisible)
                        {
                            args.Handled = true;
                        }
                    }
                }));
        }
        public virtual void ExcuteTemplate(object sender, RoutedEventArgs e)
        {
            // Template handling belongs to the view model's TemplateButton; this control only
            // forwards the request.
            this.ViewModel.TemplateButton();
        }

        public virtual void CanExcuteTempalate(object sender, CanExecuteRoutedEventArgs e)
        {
            // The template command is always executable, even with no rows or no view model.
            e.CanExecute = true;
        }
        /// <summary>
        /// 清除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteClear(object sender, ExecutedRoutedEventArgs e)
        {
            // Clearing is delegated to the view model's ClearButton, and no commit, refresh or
            // reselection follows here.
            this.ViewModel.ClearButton();
        }
        #endregion

        private void IOTagsDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Delete removes the selected rows through ExcuteDeleteVariable. The key is always
            // marked handled, even with nothing selected, so the grid's built-in row deletion
            // never runs.
            if (e.Key == Key.Delete)
            {
                if (IOTagsDataGrid.SelectedItems != null && IOTagsDataGrid.SelectedItems.Count > 0)
                {
                    ExcuteDeleteVariable(null, null);
                }
                e.Handled = true;
            }
            else if ((e.Key == Key.Enter) && this.CurrentEditingDataGridCell != null)
            {
                // Enter ends edit mode on the last clicked cell, if there is one.
                CurrentEditingDataGridCell.IsEditing = false;
            }
        }


        /// <summary>
        /// 当前编辑的单元格
        /// </summary>
        public DataGridCell CurrentEditingDataGridCell { get; set; }


        /// <summary>
        /// Last cell clicked, set by CellMouseDown together with CurrentEditingDataGridCell.
        /// CellMouseLeave keeps this cell in edit mode, and the next click on a different cell ends
        /// its editing.
        /// </summary>
        public DataGridCell LastEditDataGridCell { get; set; }

        /// <summary>
        /// 鼠标进入单元格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CellMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // With no hover subscriber, entering a cell switches it into edit mode at once. A
            // subscriber replaces that behaviour entirely.
            if (CellMouseHoverEvent == null)
            {
                var tempCell = sender as DataGridCell;
                if (tempCell == null)
                {
                    return;
                }
                tempCell.IsEditing = true;
                return;
            }
            this.CellMouseHoverEvent.Invoke(sender, e);
        }

        /// <summary>
        /// 鼠标离开单元格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CellMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DataGridCell tempCell = sender as DataGridCell;
            // Leaving a cell ends its edit mode unless it is the last clicked cell, which stays in
            // edit mode until another cell is clicked.
            if (tempCell != LastEditDataGridCell)
            {
                tempCell.IsEditing = false;
            }
        }

        /// <summary>
        /// 鼠标在单元格中的按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CellMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the clicked cell as both current and last edited. When a different cell is
            // clicked, edit mode on the previous one is ended first.
            var tempCell = sender as DataGridCell;
            if (tempCell != null)
            {
                CurrentEditingDataGridCell = tempCell;
                if (LastEditDataGridCell != null && LastEditDataGridCell != tempCell)
                {
                    LastEditDataGridCell.IsEditing = false;
                }
                LastEditDataGridCell = tempCell;
            }
        }

        /// <summary>
        /// 清空工具栏
        /// </summary>
        public void Dispose()
        {
            // Disposal only empties the toolbar; event subscriptions made in the constructors stay
            // in place.
            this.ToolPanel.Items.Clear();
        }

        private void IOTagsDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Commits any pending edit when the grid unloads, so an edit in progress reaches its
            // item.
            var grid = sender as DataGrid;
            if (grid != null)
            {
                grid?.CommitEdit();
            }
        }

        /// <summary>
        /// 行选中变化通知ViewModel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IOTagsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Hands the grid's SelectedItems list to the view model on every selection change.
                this.ViewModel.SelectedRows = ((DataGrid)sender).SelectedItems;
            }
        }

        /// <summary>
        /// 搜索相关
        /// </summary>
        private ICollectionView _filterViewSource { get; set; }
        private void IOTagsDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The default view of ChildViewModels is shared by every control bound to that same
            // collection, so this filter applies to all of them. It is reinstalled on each data
            // context change, and the search column list is rebuilt.
            if (this.ViewModel.ChildViewModels != null)
            {
                _filterViewSource = CollectionViewSource.GetDefaultView(this.ViewModel.ChildViewModels);
                _filterViewSource.Filter = OnFilterRow;
                LoadSearchBoxDatasource();
            }
        }
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadSearchBoxDatasource();
        }

        /// <summary>
        /// Filter predicate for the default view. Every row passes while the search text is empty
        /// or no filter columns are configured; otherwise a row passes when any column listed in
        /// FilterColSources matches.
        /// </summary>
        private bool OnFilterRow(object item)
        {
            var viewModel = item as BaseViewModel;
            if (string.IsNullOrEmpty(this._filterStr))
            {
                return true;
            }
            if (this.ViewModel.FilterColSources == null || this.ViewModel.FilterColSources.Count <= 0)
            {
                return true;
            }

            foreach (var source in this.ViewModel.FilterColSources)
            {
                string val = viewModel.GetPropertyValue(source.Key)?.ToString();
                // When the filter type box shows "包含", the match is a case-insensitive substring
                // test and null values are skipped, so search text "ab" matches "XABY". Any other
                // selection requires the value's text to equal the search text exactly, case
                // included.
                if (this.CheckCombobox_FilterType.Text == "包含")
                {
                    if (val is null)
                    {
                        continue;
                    }
                    if (val.ToLower()?.Contains(this._filterStr?.ToLower()) == true)
                    {
                        return true;
                    }
                }
                else
                {
                    if (val == this._filterStr)
                    {
                        return true;
                    }
                }
            }

            // A row with no matching column is hidden from the view.
            return false;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBox_SearchRequested(object sender, SearchBoxEventArgs e)
        {
            // Stores the new search text and re-runs the filter over every row of the view.
            this._filterStr = e.FilterStr;
            _filterViewSource.Refresh();
        }

        /// <summary>
        /// 加载搜索下拉框
        /// </summary>
        private void LoadSearchBoxDatasource()
        {
            // The dictionary is rebuilt only when the view model already holds one; a null
            // DicFilterColSources stays null. Otherwise it is replaced with a fresh empty
            // dictionary before the columns are read, so a grid with no columns ends with an empty
            // list.
            if (this.ViewModel is null)
            {
                return;
            }
            if (this.ViewModel.DicFilterColSources is null)
            {
                return;
            }
            this.ViewModel.DicFilterColSources = null;
            this.ViewModel.DicFilterColSources = new Dictionary<string, string>();
            if (this.IOTagsDataGrid.Columns is null || this.IOTagsDataGrid.Columns.Count <= 0)
            {
                return;
            }

            foreach (var col in this.IOTagsDataGrid.Columns)
            {
                // Only custom template columns with a header are offered for filtering, keyed by FilterProperty.
                // When two columns share a FilterProperty, only the first is kept.
                if (!string.IsNullOrEmpty(col?.Header?.ToString()))
                {
                    var column = col as CustomDataGridTemplateColumn;
                    if (column is null)
                    {
                        continue;
                    }
                    if (!this.ViewModel.DicFilterColSources.ContainsKey(column.FilterProperty))
                    {
                        this.ViewModel.DicFilterColSources.Add(column.FilterProperty, column.Header?.ToString());
                    }
                }
            }
            // After a rebuild from at least one column, the filter type box returns to its first
            // entry. This happens on every column change and data context change.
            this.CheckCombobox_FilterType.SelectedIndex = 0;
        }
    }
}
