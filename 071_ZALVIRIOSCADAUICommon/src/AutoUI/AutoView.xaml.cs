/*
 * Builds a WPF data-entry form from a view model by reflection. For each listed property it picks
 * an editor (a selection combo box, an editable combo box, a text box, an Xceed date, time-span or
 * numeric picker, a check box or an enum combo box) and binds it to the property path. It then
 * places a label, the editor and a third element (a validation flag or a button) into the cells of
 * an inner grid. CreateGridRowDefine must run before items are added, because AddChildToGrid
 * computes each cell from RowCount, ColumnCount and the running CurrentItemIndex. Init<T> also
 * records the properties of T so that SetConverter can attach value converters, and SetDataContext
 * can later refill combo boxes registered by binding path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Helper;

namespace ZALVIRIO.SCADA.UICommon.AutoUI
{
    /// <summary>
    /// AutoView.xaml 的交互逻辑
    /// </summary>
    public partial class AutoView
    {
        #region 扩展后:属性部分

        /// <summary>
        /// Maps a binding path to the combo box created for it, so SetDataContext can later swap
        /// that combo box's items. Only the first control registered for a path is kept.
        /// </summary>
        private Dictionary<string, FrameworkElement> childDictory = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// Number of item rows, computed by CreateGridRowDefine. Vertical placement in
        /// AddChildToGrid uses it as the modulus, so it must be non-zero before any item is placed
        /// vertically.
        /// </summary>
        private int RowCount { get; set; }
        /// <summary>
        /// Number of logical columns. Each logical column takes three grid columns, plus a 10 px
        /// spacer between neighbours.
        /// </summary>
        private int ColumnCount { get; set; } = 1;
        /// <summary>
        /// Horizontal fills the grid row by row; any other value fills it column by column.
        /// </summary>
        private Orientation Orientation { get; set; }
        /// <summary>
        /// Inner grid that holds every label, editor and flag. Each constructor path and Init place
        /// it into the middle, star-sized column of a wrapper grid.
        /// </summary>
        private Grid grid = new Grid();
        /// <summary>
        /// 1-based position of the item being added. Each AddItemChild overload increments it first
        /// and nothing resets it, so further items continue after those already placed.
        /// </summary>
        private int CurrentItemIndex { get; set; }
        /// <summary>
        /// Runtime type chosen for the current property by AddItemChild; for a property declared as
        /// object it is the type of the current value.
        /// </summary>
        private Type _t;
        /// <summary>
        /// Property lookup by name for the type given to Init&lt;T&gt;. Only Init sets it, so for
        /// views built through the constructors SetConverter returns at once and no converter is
        /// attached.
        /// </summary>
        private Dictionary<string, PropertyInfo> _propertyInfos;

        #endregion

        #region 扩展后:构造函数部分 + 公开方法部分


        /// <summary>
        /// Leaves the control empty; Init must be called afterwards to set the content.
        /// </summary>
        public AutoView()
        {
            
        }

        /// <summary>
        /// The order matters: DataContext and _propertyInfos are set before ShowDataEnterWindow, so
        /// editors built there can find their converters. The wrapper grid is built afterwards and
        /// still receives the already filled inner grid.
        /// </summary>
        public void Init<T>(ViewModel.UIModel model, int columns =1,Orientation orientation =Orientation.Horizontal,params string[] propertys)
        {
            DataContext = model;
            _propertyInfos = GetPropertiesDic<T>();
            ShowDataEnterWindow(model, columns, orientation, propertys);
            ColumnCount = columns;

            // Wrapper layout with 1 px side columns and a star column in between, so the inner
            // grid stretches across the available width.
            var grid1 = new System.Windows.Controls.Grid();
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Pixel) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Pixel) });
            Grid.SetColumn(grid, 1);
            grid1.Children.Add(grid);
            this.Content = grid1;
        }
        public AutoView(int columns = 1)
        {
            // Must be set before CreateGridRowDefine runs, which the chained constructors do only
            // after this body completes.
            ColumnCount = columns;

            var grid1 = new System.Windows.Controls.Grid();
            grid1.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Pixel)});
            grid1.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)});
            grid1.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Pixel)});
            Grid.SetColumn(grid, 1);
            grid1.Children.Add(grid);
            this.Content = grid1;
        }
        /// <summary>
        /// The chained constructor builds the wrapper grid first; this body then fills the inner
        /// grid with one row entry per name in include, in the given order.
        /// </summary>
        public AutoView(ViewModel.UIModel model, int columnCount = 1,Orientation direction=Orientation.Horizontal,params string[] include) : this(columnCount)
        {
            DataContext = model;
         
            ShowDataEnterWindow(model, columnCount, direction, include);
        }

        /// <summary>
        /// 布局方式
        /// </summary>
        public enum LayoutType
        {
            /// <summary>
            /// 所列属性按方向排成一行（水平）或一列（垂直）
            /// </summary>
            Layout,
        }

        /// <summary>
        /// Horizontal puts every listed property side by side in one row: 3 names give columnCount
        /// 3 and RowCount 1. Vertical uses one column with one row per name. Math.Max keeps the
        /// column count at 1 when include is empty.
        /// </summary>
        public AutoView(ViewModel.UIModel model, LayoutType layoutType, Orientation direction, params string[] include)
            : this(model, direction == Orientation.Horizontal ? Math.Max(include.Length, 1) : 1, direction, include)
        {
        }

        /// <summary>
        /// Builds the form from ready-made items instead of a model. viewitems is enumerated twice,
        /// once by Count() to size the rows and once to add the items.
        /// </summary>
        public AutoView(IEnumerable<AutoViewItem> viewitems, int columns = 1, Orientation orientation = Orientation.Horizontal) : this(columns)
        {
            ColumnCount = columns;
            Orientation = orientation;
            CreateGridRowDefine(viewitems.Count());
            foreach (var item in viewitems)
            {
                AddItemChild(item);
            }
        }

        #endregion

        #region 扩展后:方法部分
        /// <summary>
        /// Each editor binds "Value" on the AutoViewItem itself, because the item becomes the
        /// control's DataContext. A limited item gets an editable combo box using the item's own
        /// source and paths; any other item gets an editor chosen by its Type.
        /// </summary>
        internal void AddItemChild(AutoViewItem property)
        {
            CurrentItemIndex++;
            var label = new Label
            {
                Content = property.DisplayName + ":",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // Placeholder that both branches below replace.
            var valueControl = new Grid() as FrameworkElement;
            var valueBinding = new Binding("Value");

            if (property.IsLimitve)
            {
                var cobxKind = new ComboBox()
                {
                    IsEditable = true,
                    IsTextSearchEnabled = false,
                    IsTextSearchCaseSensitive = false,
                    ItemsSource = property.ItemsSource,
                    DisplayMemberPath = property.DisplayMemberPath,
                    SelectedValuePath = property.SelectedValuePath

                };
                // Binds the selected value, not the text, so typed text that matches no item does
                // not write back through this binding.
                cobxKind.SetBinding(ComboBox.SelectedValueProperty, valueBinding);
                cobxKind.DataContext = property;
                valueControl = cobxKind;
            }
            else
            {
                // No attributes are passed here, so a DateTime uses the default format and numeric
                // editors keep the full range of their type.
                valueControl = GetUserControl(property.Type, valueBinding, property.IsReadOnly);
                valueControl.DataContext = property;
                valueControl.Margin = new Thickness(5, 5, 5, 5);
            }
            // An empty Grid fills the third cell, so these items get no validation flag.
            AddChildToGrid(label, valueControl, new Grid());
        }

        /// <summary>
        /// Maps a type to an editor and applies the optional attributes: DisplayFormatAttribute
        /// sets the date format, and RangeAttribute sets numeric bounds. A value type that matches
        /// no branch returns null; any type that is not a value type throws.
        /// </summary>
        private FrameworkElement GetUserControl(Type type, BindingBase binding, bool isReadOnly, params object[] attributes)
        {
            FrameworkElement valueControl = null;
            if (type == typeof(DateTime))
            {

                // Matches the exact attribute type only, so a subclass of DisplayFormatAttribute
                // is ignored here.
                var displayFormatAttr = attributes.Where(t => t.GetType() == typeof(DisplayFormatAttribute)).FirstOrDefault();

                var kind = new Xceed.Wpf.Toolkit.DateTimePicker()
                {
                    IsReadOnly = isReadOnly,
                    Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom
                };
                var format = displayFormatAttr as DisplayFormatAttribute;
                if (format != null)
                {
                    kind.FormatString = format.DataFormatString;
                }
                else
                {
                    // Fallback format when no DisplayFormatAttribute is supplied.
                    kind.FormatString = "yyyy-MM-dd HH:mm:ss";

                }

                kind.SetBinding(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty, binding);
                valueControl = kind;
            }
            else if (type == typeof(TimeSpan))
            {
                var kind = new Xceed.Wpf.Toolkit.TimeSpanUpDown() { IsReadOnly = isReadOnly };
                kind.SetBinding(Xceed.Wpf.Toolkit.TimeSpanUpDown.ValueProperty, binding);
                valueControl = kind;
            }
            else if (type.IsValueType)
            {
                // Without a RangeAttribute, range?.Maximum.ToString() is null, TryParse fails and
                // the type's own limits stay in place. With [Range(0, 100)] on an int, max32
                // becomes 100 and min32 becomes 0. A bound that does not parse for the target type
                // keeps that type's limit.
                var range = attributes.FirstOrDefault(t => t is RangeAttribute) as RangeAttribute;

                if (type == typeof(Int32) || type == typeof(int?))
                {

                    int max32 = int.MaxValue;
                    int min32 = int.MinValue;
                    int maxTempValue32;
                    if (int.TryParse((range?.Maximum.ToString()), out maxTempValue32)) max32 = maxTempValue32;
                    int minTempValue32;
                    if (int.TryParse((range?.Minimum.ToString()), out minTempValue32)) min32 = minTempValue32;
                    valueControl = new Xceed.Wpf.Toolkit.IntegerUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Maximum = max32,
                        Minimum = min32
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, binding);
                }
                else if (type == typeof(long?) || type == typeof(long))
                {
                    long max64 = long.MaxValue;
                    long min64 = long.MinValue;
                    long maxTempValue64;
                    if (long.TryParse((range?.Maximum.ToString()), out maxTempValue64)) max64 = maxTempValue64;
                    long minTempValue64;
                    if (long.TryParse((range?.Minimum.ToString()), out minTempValue64)) min64 = minTempValue64;
                    valueControl = new Xceed.Wpf.Toolkit.LongUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Maximum = max64,
                        Minimum = min64
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.LongUpDown.ValueProperty, binding);
                }
                else if (type == typeof(Int16) || type == typeof(Int16?))
                {
                    Int16 max16 = Int16.MaxValue;
                    Int16 min16 = Int16.MinValue;
                    Int16 maxTempValue16;
                    if (Int16.TryParse((range?.Maximum.ToString()), out maxTempValue16)) max16 = maxTempValue16;
                    Int16 minTempValue16;
                    if (Int16.TryParse((range?.Minimum.ToString()), out minTempValue16)) min16 = minTempValue16;
                    valueControl = new Xceed.Wpf.Toolkit.ShortUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Minimum = min16,
                        Maximum = max16
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.ShortUpDown.ValueProperty, binding);
                }
                else if (type == typeof(Single) || type == typeof(Single?))
                {
                    Single maxS = Single.MaxValue;
                    Single minS = Single.MinValue;
                    Single maxSTempValue;
                    if (Single.TryParse((range?.Maximum.ToString()), out maxSTempValue)) maxS = maxSTempValue;
                    Single minSTempValue;
                    if (Single.TryParse((range?.Minimum.ToString()), out minSTempValue)) minS = minSTempValue;
                    valueControl = new Xceed.Wpf.Toolkit.SingleUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Minimum = minS,
                        Maximum = maxS
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.SingleUpDown.ValueProperty, binding);
                }
                else if (type == typeof(Double) || type == typeof(Double?))
                {
                    Double maxD = Double.MaxValue;
                    Double minD = Double.MinValue;
                    Double maxDTempValue;
                    if (Double.TryParse((range?.Maximum.ToString()), out maxDTempValue)) maxD = maxDTempValue;
                    Double minDTempValue;
                    if (Double.TryParse((range?.Minimum.ToString()), out minDTempValue)) minD = minDTempValue;
                    valueControl = new Xceed.Wpf.Toolkit.DoubleUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Minimum = minD,
                        Maximum = maxD
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, binding);
                }
                else if (type == typeof(Decimal) || type == typeof(Decimal?))
                {
                    Decimal maxDC = Decimal.MaxValue;
                    Decimal minDC = Decimal.MinValue;
                    Decimal maxDTempValue;
                    if (Decimal.TryParse((range?.Maximum.ToString()), out maxDTempValue)) maxDC = maxDTempValue;
                    Decimal minDTempValue;
                    if (Decimal.TryParse((range?.Minimum.ToString()), out minDTempValue)) minDC = minDTempValue;
                    valueControl = new Xceed.Wpf.Toolkit.DecimalUpDown()
                    {
                        IsReadOnly = isReadOnly,
                        Minimum = minDC ,
                        Maximum = maxDC 
                    };
                    valueControl.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, binding);
                }
                else if (type == typeof(Boolean) || type == typeof(Boolean?))
                {

                    // Read-only is shown by disabling the check box, since CheckBox has no
                    // IsReadOnly.
                    valueControl = new CheckBox() { IsEnabled = !isReadOnly };
                    valueControl.SetBinding(CheckBox.IsCheckedProperty, binding);
                }
                else if (type.IsEnum)
                {
                    // Lists every value of the enum. With an empty DisplayMemberPath each item
                    // shows its ToString() name, and the selected value is bound directly to the
                    // enum property.
                    var kind = new ComboBox();
                    List<object> items = new List<object>();
                    var values = Enum.GetValues(type);
                    foreach (var v in values)
                    {
                        items.Add(v);
                    }
                    kind.ItemsSource = items;
                    kind.DisplayMemberPath = "";

                    kind.SetBinding(Selector.SelectedValueProperty, binding);
                    valueControl = kind;

                }

                return valueControl;
            }

            // The message states that the data type is not supported.
            throw new Exception("不支持此数据类型");
        }
        /// <summary>
        /// Sets the layout fields and sizes the rows for all names before adding any item. The
        /// order of propertyNames therefore decides which cell each property takes.
        /// </summary>
        private void ShowDataEnterWindow(ZALVIRIO.SCADA.UICommon.ViewModel.UIModel Model, int columns = 1, Orientation orientation = Orientation.Horizontal, params string[] propertyNames)
        {
            DataContext = Model;
            ColumnCount = columns;
            Orientation = orientation;
            CreateGridRowDefine(propertyNames.Length);
            foreach (var a in propertyNames)
            {
                AddItemChild(Model.GetType(), a);
            }
        }
        /// <summary>
        /// RowCount is the ceiling of itemCount / ColumnCount: 5 items in 2 columns give 3 rows.
        /// Each call appends definitions rather than replacing them.
        /// </summary>
        internal void CreateGridRowDefine(int itemCount)
        {
            RowCount = (int)Math.Ceiling(itemCount / (ColumnCount * 1f));
            for (int i = 0; i < ColumnCount; i++)
            {

                // Per logical column: an Auto label column, a star editor column at least 200
                // wide, and an Auto flag column.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                // The 10 px spacer goes only between logical columns. 2 columns therefore give 7
                // grid columns, with the editors at indexes 1 and 5, matching the stride of 4 in
                // AddChildToGrid.
                if (i + 1 < ColumnCount)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
                }

            }
            for (int j = 0; j < RowCount; j++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength() });
            }
            // One extra Auto row after the item rows.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
        }
        /// <summary>
        /// Resolves the property (dotted paths allowed) and its effective type, then chooses one of
        /// three paths. The first is a selection combo box for complex reference types or
        /// [Limitative] properties. The second is an editable combo box for
        /// [ComboBoxCanEditBingdingText]. The third is a typed editor; that path and complex types
        /// without [Limitative] also get a validation flag.
        /// </summary>
        internal void AddItemChild(Type ModelType, string BindingPath)
        {
            CurrentItemIndex++;
            PropertyInfo prop = GetPropertyType(ModelType, BindingPath);
            // For a property declared as object, the editor follows the current value's runtime
            // type. If the value is null the method returns, and the slot already counted in
            // CurrentItemIndex stays empty.
            if (prop.PropertyType == typeof(object))
            {
                if (ModelType.GetProperty(BindingPath).GetValue(DataContext, null) == null) return;
                _t = ModelType.GetProperty(BindingPath)?.GetValue(DataContext, null)?.GetType();

            }
            else
            {
                _t = prop.PropertyType;
            }
            var label = new TextBlock();

            var valueControl = new Grid() as FrameworkElement;
            var flag = new Path() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 5, 0), Height = 16, Width = 16, Stretch = Stretch.Uniform };
            // && binds tighter than ||, so [Limitative] alone selects this branch even for strings
            // or numbers. Otherwise the type must be a reference type other than string and
            // object.
            if (!_t.IsPrimitive && !_t.IsEnum && !_t.IsValueType && _t != typeof(string) && _t != typeof(object) && _t != typeof(DateTime) || prop.GetCustomAttributes(typeof(LimitativeAttribute), true).Length > 0)
            {

                // Label text comes from AutoViewPropertyAttribute; without it, the
                // DisplayNameAttribute of the property supplies the name.
                var automode = Helper.CustomAttributeExtensions.GetCustomAttribute<AutoViewPropertyAttribute>(prop);
                if (automode == null)
                {
                    var name = Helper.CustomAttributeExtensions.GetCustomAttribute<DisplayNameAttribute>(prop);
                    automode = new AutoViewPropertyAttribute() { DisplayName = name.DisplayName };
                }
                label = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                var selectedValueBinding = new Binding(BindingPath) { ValidatesOnDataErrors = true, NotifyOnValidationError = true };
                // A virtualizing panel creates item containers only for the visible part of a long
                // list.
                valueControl = new ComboBox()
                {
                    IsEditable = false,
                    IsTextSearchEnabled = false,
                    IsTextSearchCaseSensitive = false,
                    ItemsPanel = new ItemsPanelTemplate()
                    {
                        VisualTree = new FrameworkElementFactory(typeof(VirtualizingStackPanel))
                    }
                };
                (valueControl as ComboBox).SetBinding(Selector.SelectedValueProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
                // Registers the combo box so SetDataContext can later supply its items by binding
                // path.
                if (!childDictory.ContainsKey(BindingPath))
                {
                    childDictory.Add(BindingPath, valueControl);
                }
                // A resource reference makes the label follow later changes of that resource, such
                // as a language switch; otherwise the fixed display name is used.
                if (!String.IsNullOrEmpty(automode.LanguageSourceKey))
                {
                    label.SetResourceReference(TextBlock.TextProperty, automode.LanguageSourceKey);
                }
                else
                {
                    label.Text = automode.DisplayName;
                }
                // A DisplayColumnAttribute on the property's type names the member to show in the
                // combo box. The label then prefers the property's own DisplayName, or else that
                // of the display-column member, with ":" appended.
                var DisplayColumnAttr =
                    ModelType.GetProperty(BindingPath).PropertyType.GetCustomAttributes(typeof(DisplayColumnAttribute), true)
                        as DisplayColumnAttribute[];
                if (DisplayColumnAttr != null && DisplayColumnAttr.Length > 0)
                {
                    var dstattr = ModelType.GetProperty(BindingPath).PropertyType.GetProperty(DisplayColumnAttr[0].DisplayColumn).GetCustomAttributes(typeof(DisplayNameAttribute), true) as DisplayNameAttribute[];
                    var dstattr2 = ModelType.GetProperty(BindingPath).GetCustomAttributes(typeof(DisplayNameAttribute), true) as DisplayNameAttribute[];
                    if (dstattr2.Length == 1 || (dstattr != null && dstattr.Length == 1))
                    {
                        label.Text = (dstattr2.Length == 1 ? dstattr2[0].DisplayName : dstattr[0].DisplayName) + ":";
                        (valueControl as ComboBox).DisplayMemberPath = DisplayColumnAttr[0].DisplayColumn;
                    }
                }
                // LimitativeAttribute names paths on the model: ItemsSource, DisplayNamePath and
                // SelectedValuePath are bound, not copied, so the model supplies the list and
                // paths at run time.
                var limitative = prop.GetCustomAttributes(typeof(LimitativeAttribute), false).FirstOrDefault() as LimitativeAttribute;
                if (limitative != null)
                {

                    IconButton btn = null;
                    // A command name adds a 24x24 button in the third cell, bound to the model's
                    // command of that name.
                    if (!string.IsNullOrEmpty(limitative.CommandName))
                    {
                        btn = new IconButton()
                        {
                            Height = 24,
                            Width = 24,
                            Cursor = Cursors.Hand
                        };
                        btn.SetBinding(IconButton.UICommandProperty, new Binding(limitative.CommandName));
                    }



                    (valueControl as ComboBox).SetBinding(ItemsControl.ItemsSourceProperty, new Binding(limitative.ItemsSource));
                    (valueControl as ComboBox).SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding(limitative.DisplayNamePath));
                    (valueControl as ComboBox).SetBinding(Selector.SelectedValuePathProperty, new Binding(limitative.SelectedValuePath));
                    // With CanEdit, both SelectedValue and Text are bound two-way to the same
                    // path, so free text also reaches the model.
                    if (limitative.CanEdit)
                    {

                        (valueControl as ComboBox).IsEditable = true;
                        (valueControl as ComboBox).SetBinding(Selector.SelectedValueProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
                        (valueControl as ComboBox).SetBinding(ComboBox.TextProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
                    }

                    valueControl.Margin = new Thickness(5, 5, 5, 5);
                    // Both exits return early, so limited combo boxes get no validation flag.
                    if (btn == null)
                    {
                        AddChildToGrid(label, valueControl, new Grid());
                        return;
                    }
                    AddChildToGrid(label, valueControl, btn);
                    return;
                }
            }
            else if (prop.GetCustomAttributes(typeof(ComboBoxCanEditBingdingTextAttribute), true).Length > 0)
            {
                // Editable combo box with no items of its own; items can be given later through
                // SetDataContext, since it is registered below.
                var nameattr = prop.GetCustomAttributes(typeof(DisplayNameAttribute), true) as DisplayNameAttribute[];
                label = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                var comboBox = new System.Windows.Controls.ComboBox()
                {
                    IsEditable = true,
                };
               
                // SelectedValue and Text both bind two-way to the property, so either picking an
                // item or typing writes back.
                comboBox.SetBinding(Selector.SelectedValueProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
                comboBox.SetBinding(ComboBox.TextProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
                valueControl = comboBox;
                if (!childDictory.ContainsKey(BindingPath))
                {
                    childDictory.Add(BindingPath, valueControl);
                }

                // Only a single DisplayName is used here; without one the label stays empty unless
                // the display-column rule below sets it.
                if (nameattr != null && nameattr.Length == 1)
                {
                    label.Text = nameattr[0].DisplayName;
                }
                var DisplayColumnAttr =
                    ModelType.GetProperty(BindingPath).PropertyType.GetCustomAttributes(typeof(DisplayColumnAttribute), true)
                        as DisplayColumnAttribute[];
                if (DisplayColumnAttr != null && DisplayColumnAttr.Length > 0)
                {
                    var dstattr = ModelType.GetProperty(BindingPath).PropertyType.GetProperty(DisplayColumnAttr[0].DisplayColumn).GetCustomAttributes(typeof(DisplayNameAttribute), true) as DisplayNameAttribute[];
                    var dstattr2 = ModelType.GetProperty(BindingPath).GetCustomAttributes(typeof(DisplayNameAttribute), true) as DisplayNameAttribute[];
                    if (dstattr2.Length == 1 || (dstattr != null && dstattr.Length == 1))
                    {
                        label.Text = (dstattr2.Length == 1 ? dstattr2[0].DisplayName : dstattr[0].DisplayName) + ":";
                        (valueControl as ComboBox).DisplayMemberPath = DisplayColumnAttr[0].DisplayColumn;
                    }
                }
            }
            else
            {
                // Default update trigger; an UpdateSourceAttribute overrides it. Only the string
                // editor uses it, because the numeric editors set LostFocus themselves.
                var em = UpdateSourceTrigger.LostFocus;
                
                var automode = Helper.CustomAttributeExtensions.GetCustomAttribute<AutoViewPropertyAttribute>(prop);
                if (automode == null)
                {
                    var name = Helper.CustomAttributeExtensions.GetCustomAttribute<DisplayNameAttribute>(prop);
                    automode = new AutoViewPropertyAttribute() {DisplayName = name.DisplayName};
                }
                // Read-only can come from ReadOnlyAttribute, or from IsReadOnlyAttribute, which
                // names a model property to bind to. When both are present, the
                // IsReadOnlyAttribute branch wins and ReadOnlyAttribute is not read.
                bool IsReadOnly = false;
                var Readonly = prop.GetCustomAttributes(typeof(System.ComponentModel.ReadOnlyAttribute), true) as ReadOnlyAttribute[];
                var update = prop.GetCustomAttributes(typeof(UpdateSourceAttribute), true) as UpdateSourceAttribute[];
                var bingdings = prop.GetCustomAttributes(typeof(IsReadOnlyAttribute), true) as IsReadOnlyAttribute[];

                if (update.Length > 0)
                {
                    em = update[0].UpdateSourceTrigger;
                }
                if (automode != null)
                {
                    // Adds one more Auto row for each property handled here, on top of the rows
                    // made by CreateGridRowDefine.
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    label = new TextBlock()
                    {
                        MinWidth = 20,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 5, 0),
                    };
                    // Same label rule as above: a resource reference when a key is given,
                    // otherwise the display name.
                    if (!String.IsNullOrEmpty(automode.LanguageSourceKey))
                    {
                        label.SetResourceReference(TextBlock.TextProperty, automode.LanguageSourceKey);
                    }
                    else
                    {
                        label.Text = automode.DisplayName;
                    }
                    // Two-way with ValidatesOnDataErrors, so errors reported by the model appear
                    // in Validation.Errors of the editor, where the flag reads them.
                    var valueBinding = new Binding(BindingPath)
                    { ValidatesOnDataErrors = true, NotifyOnValidationError = true,Mode = BindingMode.TwoWay };
                    if (bingdings.Length > 0)
                    {
                        var binding_ReadOnly = new Binding()
                        {
                            Path = new PropertyPath(bingdings[0].BindingName),  Mode = BindingMode.TwoWay
                        };
                    }
                    else if (Readonly.Length > 0)
                    {
                        IsReadOnly = Readonly[0].IsReadOnly;
                        if (IsReadOnly)
                        {
                            // With ReadOnly(true) the binding becomes OneWay, so the editor never
                            // writes back to the model.
                            valueBinding.Mode = BindingMode.OneWay;
                        }
                    }
                    if (_t == typeof(string))
                    {

                        // Wraps text up to 5 visible lines and caps the width at 800 so long
                        // values do not stretch the grid.
                        valueControl = new TextBox()
                        {
                            MaxLines = 5,
                            TextWrapping = TextWrapping.Wrap,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            IsReadOnly = IsReadOnly,
                            MaxWidth = 800
                        };
                        valueBinding.UpdateSourceTrigger = em;
                        // Attaches a converter when the type given to Init<T> has a property named
                        // after this path plus "Converter".
                        SetConverter(valueBinding, BindingPath);
                        valueControl.SetBinding(TextBox.TextProperty, valueBinding);
                        if (bingdings.Length > 0)
                        {
                            // Ties IsReadOnly to the model property named by the attribute, so
                            // read-only state can change at run time.
                            valueControl.SetBinding(TextBox.IsReadOnlyProperty, new Binding() { Path = new PropertyPath(bingdings[0].BindingName), Mode = BindingMode.TwoWay });
                        }

                        // A StringTypeAttribute puts a button in the third cell instead of the
                        // validation flag; every path through this block returns early.
                        var selector = prop.GetCustomAttributes(typeof(StringTypeAttribute), false).FirstOrDefault() as StringTypeAttribute;
                        if (selector != null)
                        {
                            if (selector.Selector != SelectorType.None)
                            {
                            
                                if (selector.Selector == SelectorType.FileSelector)
                                {
                                    var btnSelector = new IconButton(){Text="...",Height=24,Width=24, IconType= Interfaces.IconType.Add, DisplayMode= Interfaces.DisplayMode.OnlyText};
                                    btnSelector.Click += (s, e) =>
                                    {
                                        // Writes the chosen file name straight into the property
                                        // by reflection on the editor's DataContext, bypassing the
                                        // binding. The text box shows it only once the model
                                        // reports the change.
                                        System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                                        if (fileDialog.ShowDialog()== System.Windows.Forms.DialogResult.OK)
                                        {
                                            prop.SetValue(((FrameworkElement)(valueControl)).DataContext, fileDialog.FileName, null);
                                        }

                                    };
                                    AddChildToGrid(label, valueControl, btnSelector);
                                }
                                else if (selector.Selector == SelectorType.FolderSelector)
                                {
                                    var btnSelector = new IconButton() { Text = "", Height = 24, Width = 24, IconType=Interfaces.IconType.Import, DisplayMode= Interfaces.DisplayMode.OnlyIcon};
                                    btnSelector.Click += (s, e) =>
                                    {
                                        // Same pattern as the file button, storing the selected
                                        // folder path.
                                        var dig = new System.Windows.Forms.FolderBrowserDialog();
                                        if (dig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                        {
                                            
                                            prop.SetValue(((FrameworkElement)(valueControl)).DataContext, dig.SelectedPath, null);


                                        }

                                    };
                                    AddChildToGrid(label, valueControl, btnSelector);

                                }
                                else if (selector.Selector == SelectorType.UserDefine)
                                {
                                    // The button runs the model command named by CommandName.
                                    var btnSelector = new IconButton();
                                    btnSelector.SetBinding(IconButton.UICommandProperty,new Binding(selector.CommandName));
                                    valueControl.Margin = new Thickness(5, 5, 5, 5);
                                    AddChildToGrid(label, valueControl, btnSelector);
                                }
                                valueControl.Margin = new Thickness(5, 5, 5, 5);
                                return;

                            }
                            else
                            {
                                // Reached when Selector is None; a command button bound to
                                // CommandName is still added.
                                var btnSelector = new IconButton();
                                btnSelector.SetBinding(IconButton.UICommandProperty, new Binding(selector.CommandName));
                                valueControl.Margin = new Thickness(5, 5, 5, 5);

                                AddChildToGrid(label, valueControl, btnSelector);
                                return;
                            }
                          
                        }
                    }
                    else if (_t == typeof(DateTime) || _t == typeof(DateTime?))
                    {
                        // Uses the DisplayFormatAttribute format when present, otherwise a fixed
                        // default. Both cases use the Custom format mode.
                        var kindAttr = prop.GetCustomAttributes(typeof(DisplayFormatAttribute), true) as
                        DisplayFormatAttribute[];
                        #region 绑定日期类型处理                     
                        {
                            var kind = new Xceed.Wpf.Toolkit.DateTimePicker();
                          
                            kind.IsReadOnly = IsReadOnly;
                            if (kindAttr != null && kindAttr.Length > 0)
                            {
                                kind.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
                                kind.FormatString = kindAttr[0].DataFormatString;
                            }
                            else
                            {
                                kind.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
                                kind.FormatString = "yyyy-MM-dd HH:mm:ss";   //做供给统计表时，发现此默认格式有问题，永远带毫秒                              
                            }
                            if (bingdings.Length > 0)
                            {
                                var binding_ReadOnly = new Binding()
                                {
                                    Path = new PropertyPath(bingdings[0].BindingName),
                                    Mode = BindingMode.TwoWay
                                };
                                // The read-only state follows the model property named by
                                // IsReadOnlyAttribute.
                                kind.SetBinding(Xceed.Wpf.Toolkit.DateTimePicker.IsReadOnlyProperty, binding_ReadOnly);
                            }
                            SetConverter(valueBinding, BindingPath);
                            kind.SetBinding(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty, valueBinding);

                            valueControl = kind;
                        }
                        #endregion
                    }
                    else if (_t == typeof(TimeSpan))
                    {
                        #region 绑定TimeSpan类型
                        {
                            var kind = new Xceed.Wpf.Toolkit.TimeSpanUpDown();
                            kind.IsReadOnly = IsReadOnly;
                            if (bingdings.Length > 0)
                            {
                                var binding_ReadOnly = new Binding()
                                {
                                    Path = new PropertyPath(bingdings[0].BindingName),  Mode = BindingMode.TwoWay
                                };
                                kind.SetBinding(Xceed.Wpf.Toolkit.TimeSpanUpDown.IsReadOnlyProperty, binding_ReadOnly);
                            }
                            // Without an IsReadOnlyAttribute, read-only comes from
                            // ReadOnlyAttribute through the IsReadOnly value set above.
                            kind.SetBinding(Xceed.Wpf.Toolkit.TimeSpanUpDown.ValueProperty, valueBinding);

                            valueControl = kind;
                        } 
                        #endregion
                    }
                    else if (_t.IsValueType)
                    {
                        #region 绑定数值类型处理

                        {

                            // Each numeric type gets the matching Xceed up-down, without the
                            // RangeAttribute limits applied in GetUserControl. These editors
                            // always update on LostFocus, whatever UpdateSourceAttribute says.
                            if (_t == typeof(Int32) || _t == typeof(Int32?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.IntegerUpDown()
                                {
                                    IsReadOnly = IsReadOnly,
                                };
                               
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, valueBinding);

                            }
                            if (_t == typeof(Int64) || _t == typeof(Int64?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.LongUpDown()
                                {
                                    IsReadOnly = IsReadOnly,
                                };
                                
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.LongUpDown.ValueProperty, valueBinding);

                            }
                            else if (_t == typeof(Byte) || _t == typeof(Byte?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.ByteUpDown()
                                {
                                    IsReadOnly = IsReadOnly,
                                };
                               
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.ByteUpDown.ValueProperty, valueBinding);
                            }
                            else if (_t == typeof(Int16) || _t == typeof(Int16?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.ShortUpDown()
                                {
                                    IsReadOnly = IsReadOnly,

                                };
                                
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.ShortUpDown.ValueProperty, valueBinding);
                            }
                            else if (_t == typeof(Single) || _t == typeof(Single?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.SingleUpDown()
                                {
                                    IsReadOnly = IsReadOnly,
                                };
                               
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.SingleUpDown.ValueProperty, valueBinding);
                            }
                            else if (_t == typeof(Double) || _t == typeof(Double?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.DoubleUpDown()
                                {
                                    IsReadOnly = IsReadOnly,
                                };
                               
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, valueBinding);

                            }
                            else if (_t == typeof(Decimal) || _t == typeof(Decimal?))
                            {
                                valueControl = new Xceed.Wpf.Toolkit.DecimalUpDown()
                                {
                                    IsReadOnly = IsReadOnly,

                                };
                                
                                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, valueBinding);
                            }
                            else if (_t == typeof(bool) || _t == typeof(bool?))
                            {
                                // Fixed width and left alignment keep the check box from
                                // stretching across the star column.
                                valueControl = new CheckBox() { IsEnabled = !IsReadOnly, Width = 20, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                                SetConverter(valueBinding, BindingPath);
                                valueControl.SetBinding(CheckBox.IsCheckedProperty, valueBinding);
                            }
                            else if (_t.IsEnum)
                            {
                                // All enum values are offered and shown by their names, with the
                                // selected value bound two-way to the property.
                                var kind = new ComboBox();
                                List<object> items = new List<object>();
                                var values = Enum.GetValues(_t);
                                foreach (var v in values)
                                {
                                    items.Add(v);
                                }
                                kind.ItemsSource = items;
                                kind.DisplayMemberPath = "";
                                kind.SetBinding(Selector.SelectedValueProperty, valueBinding);

                                valueControl = kind;
                            }
                            if (bingdings.Length > 0)
                            {
                                var binding_ReadOnly = new Binding()
                                {
                                    Path = new PropertyPath(bingdings[0].BindingName),  Mode = BindingMode.TwoWay
                                };
                                valueControl.SetBinding(Xceed.Wpf.Toolkit.DateTimePicker.IsReadOnlyProperty, binding_ReadOnly);
                            }
                        }

                        #endregion
                    }
                    else if (_t.IsArray)
                    {

                    }
                }
            }

            // The flag's Tag holds the editor's Validation.Errors collection, and its tooltip
            // shows the first error's content.
            flag.SetBinding(Path.TagProperty, new Binding("(Validation.Errors)") { Source = valueControl });
            flag.SetBinding(Path.ToolTipProperty, new Binding("Tag[0].ErrorContent") { RelativeSource = RelativeSource.Self });

            // By default the flag is a red remove icon. When the error count is 0 it switches to a
            // green OK icon, and it is hidden while the editor has focus.
            var style = new Style(typeof(Path));
            style.Setters.Add(new Setter() { Property = Path.DataProperty, Value = ViewModel.Icons.GlyphiconsSource["glyphicon-remove-circle"] });
            var converter = new BrushConverter();
            style.Setters.Add(new Setter() { Property = Path.FillProperty, Value = converter.ConvertFromString("#FFEA4030") });
            var trigger = new DataTrigger() { Binding = new Binding("Tag.Count") { RelativeSource = RelativeSource.Self }, Value = 0 };
            trigger.Setters.Add(new Setter() { Property = Path.DataProperty, Value = ViewModel.Icons.GlyphiconsSource["glyphicon-ok-circle"] });
            trigger.Setters.Add(new Setter() { Property = Path.FillProperty, Value = converter.ConvertFromString("#FF339933") });
            style.Triggers.Add(trigger);
            var focusTrigger = new DataTrigger() { Binding = new Binding("IsFocused") { Source = valueControl }, Value = true };
            focusTrigger.Setters.Add(new Setter() { Property = Path.VisibilityProperty, Value = Visibility.Hidden });
            focusTrigger.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = Brushes.ForestGreen });
            style.Triggers.Add(focusTrigger);
            flag.Style = style;
            // Lets the flag's bindings resolve against the editor rather than the model.
            flag.DataContext = valueControl;
            valueControl.Margin = new Thickness(5, 5, 5, 5);
            // Places the label, the editor and the validation flag in the cell given by the
            // current item index.
            AddChildToGrid(label, valueControl, flag);


        }



        /// <summary>
        /// Horizontal: the column is ((i-1) % ColumnCount) * 4 and the row is floor((i-1) /
        /// ColumnCount). With 2 columns, item 3 goes to row 1, column 0, and item 4 to row 1,
        /// column 4. Vertical: the row is (i-1) % RowCount and the column is floor((i-1) /
        /// RowCount) * 4. With 3 rows, item 4 goes to row 0, column 4. The stride of 4 matches the
        /// label, editor, flag and spacer columns.
        /// </summary>
        private void AddChildToGrid(UIElement label, UIElement valueControl, UIElement flag)
        {

            int rowIndex;


            int columnIndex = 0;
            if (Orientation == Orientation.Horizontal)
            {
                columnIndex = ((CurrentItemIndex - 1) % ColumnCount) * 4;
                rowIndex = (int)Math.Floor((CurrentItemIndex - 1) / (ColumnCount * 1f));
            }
            else
            {
                rowIndex = (CurrentItemIndex - 1) % RowCount;
                columnIndex = (int)Math.Floor((CurrentItemIndex - 1) / (RowCount * 1f)) * 4;
            }
            Grid.SetColumn(label, columnIndex);
            Grid.SetRow(label, rowIndex);
            Grid.SetColumn(valueControl, columnIndex + 1);
            Grid.SetRow(valueControl, rowIndex);
            grid.Children.Add(label);
            grid.Children.Add(valueControl);
            // A null third element just leaves the flag column of that cell empty.
            if (flag != null)
            {
                Grid.SetColumn(flag, columnIndex + 2);
                Grid.SetRow(flag, rowIndex);
                grid.Children.Add(flag);
            }

        }
        /// <summary>
        /// For a generic model type, the first generic argument is searched. Dotted paths recurse
        /// one segment at a time: "A.B.C" finds A, then resolves "B.C" on A's type. A missing last
        /// name yields null.
        /// </summary>
        private PropertyInfo GetPropertyType(Type Type, string PropertyPath)
        {
            var type = Type;
            if (Type.IsGenericType)
            {
                type = Type.GetGenericArguments()[0];
            }
            var Paths = PropertyPath.Split('.');
            if (Paths.Length > 1)
            {
                var path = Paths[1];
                if (Paths.Length > 2)
                {
                    for (int i = 2; i < Paths.Length; i++)
                    {
                        path += "." + Paths[i];
                    }

                }
                return GetPropertyType(type.GetProperty(Paths[0]).PropertyType, path);
            }
            return type.GetProperty(Paths[0]);
        }

        /// <summary>
        /// Replaces the items, display path and value path of the combo box registered under
        /// ChildKey; an unknown key is ignored.
        /// </summary>
        public void SetDataContext(string ChildKey, IEnumerable DataContext, string DislayPath, string SelectedValuePath)
        {
            if (childDictory.ContainsKey(ChildKey))
            {
                (childDictory[ChildKey] as ComboBox).ItemsSource = DataContext;
                (childDictory[ChildKey] as ComboBox).DisplayMemberPath = DislayPath;
                (childDictory[ChildKey] as ComboBox).SelectedValuePath = SelectedValuePath;
            }
        }
        /// <summary>
        /// Looks up a property named path + "Converter" on the Init&lt;T&gt; type, then creates an
        /// instance of that property's declared type through its parameterless constructor. For the
        /// path "Speed", a property "SpeedConverter" whose type implements IValueConverter gets
        /// used. Without Init there is no lookup and nothing is attached.
        /// </summary>
        private void SetConverter(Binding binding, string path)
        {
            if (String.IsNullOrEmpty(path)||binding==null||this._propertyInfos==null)
            {
                return;
            }
            if (this._propertyInfos.ContainsKey(path + "Converter"))
            {
                var c = this._propertyInfos[path + "Converter"];
                var instance = (IValueConverter)Activator.CreateInstance(c.PropertyType);
                if (instance != null)
                {
                    binding.Converter = instance;
                }
            }
        }

        /// <summary>
        /// Indexes the public properties of T by name. When names repeat, the first property
        /// returned by reflection is kept.
        /// </summary>
        private Dictionary<string, PropertyInfo> GetPropertiesDic<T>()
        {
            var tt = typeof(T);
            var propes = tt.GetProperties();
            var resutl = new Dictionary<string, PropertyInfo>();
            foreach (var item in propes)
            {
                if (!resutl.ContainsKey(item.Name))
                {
                    resutl.Add(item.Name, item);
                }
            }
            return resutl;
        }

        #endregion

    }


}
