/*
 * Builds a DataGrid template column for text that is picked through commands. In display mode a
 * TextBlock shows the row value. In edit mode a TextBox is re-templated into a grid that holds an
 * inner TextBox, a "···" choose button and, unless HideDeleteButton is set, a "×" delete button.
 * Both buttons take their Command from the row properties named by ChooseCommandSource and
 * DeleteCommandSource. Template triggers on the text hide the delete button when the text is empty
 * and hide both buttons when it equals "N/A".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 通过对话框编辑文本
    /// </summary>
    public class DataGridColTextDialog : DataGridCustomColumn, IDataGridCustomColumn
    {             
        /// <summary>
        /// 查找的按钮命令源
        /// </summary>
        public string ChooseCommandSource { get; set; }

        /// <summary>
        /// 删除的按钮命令源
        /// </summary>
        public string DeleteCommandSource { get; set; }

        /// <summary>
        /// 是否隐藏删除按钮
        /// </summary>
        public bool HideDeleteButton { get; set; }

        /// <summary>
        /// 构建对象
        /// </summary>
        /// <param name="header">列头</param>
        /// <param name="bindingSource">单元格绑定点(字符串类型)</param>
        /// <param name="chooseCommandSource">查找数据的命令源</param>
        /// <param name="deleteCommandSource">删除数据的命令源</param>
        /// <param name="editable">是否可编辑</param>
        /// <param name="hideDeleteButton">是否隐藏删除按钮</param>
        public DataGridColTextDialog(string header, string bindingSource, 
            string chooseCommandSource, string deleteCommandSource, bool editable = true, bool hideDeleteButton = false)
            : base(header, bindingSource)
        {
            this.Header = header;
            this.DataSource = bindingSource;
            this.ChooseCommandSource = chooseCommandSource;
            this.DeleteCommandSource = deleteCommandSource;
            this.Editable = editable;
            // The Editable property also defaults to true, but the constructor always overwrites
            // it with the argument, whose default is true as well.
            this.HideDeleteButton = hideDeleteButton;
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool Editable { get; set; } = true;


        /// <summary>
        /// Builds two visual trees: the display TextBlock, and an editing TextBox whose whole look
        /// comes from a ControlTemplate supplied through a Style. Each call assigns new templates
        /// to the same inherited column object.
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            // 公共参数设置
            SetCommonParameters(column);

            #region 单元格模板

            //文字模块
            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory lblState = new FrameworkElementFactory(typeof(TextBlock));
            Binding colBdState = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // With no ValueConverter, the binding has no converter and the TextBlock shows the
            // value's default string form.
            if (ValueConverter != null)
            {
                colBdState.Converter = ValueConverter;
            }
            lblState.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            // When the inherited isNumberCol is true the text is right-aligned; otherwise it is
            // left-aligned.
            if (isNumberCol == true)
            {
                lblState.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);

            }
            else
            {
                lblState.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            lblState.SetBinding(TextBlock.TextProperty, colBdState);

            // The tooltip binding is added only when ToolTipSource is non-empty; the same rule is
            // repeated for the editing TextBox further down.
            if (!string.IsNullOrEmpty(ToolTipSource))
            {
                Binding toolTipBinding = new Binding(ToolTipSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                lblState.SetBinding(TextBlock.ToolTipProperty, toolTipBinding);
            }
            cellTemplate.VisualTree = lblState;
            column.CellTemplate = cellTemplate;
            #endregion

            #region 编辑模板
            //模板方式创建文本框
            DataTemplate cellEditingTemplate = new DataTemplate();
            // TargetType must be TextBox because the template is applied by a TextBox style, and
            // its triggers test TextBox.TextProperty on that outer TextBox.
            ControlTemplate cellEditingControlTemplate = new ControlTemplate()
            {
                TargetType = typeof(TextBox)
            };
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            //第一列用于TextBox，第二列用于查找按钮，第三列用于删除按钮
            FrameworkElementFactory columnDefinitionForTb = new FrameworkElementFactory(typeof(ColumnDefinition));
            FrameworkElementFactory columnDefinitionForCommonButton = new FrameworkElementFactory(typeof(ColumnDefinition));
            FrameworkElementFactory columnDefinitionForDeleteButton = new FrameworkElementFactory(typeof(ColumnDefinition));

            // The star width lets the inner TextBox take all the space left after the two Auto
            // columns. The Auto columns size to the buttons, so when no delete button is created
            // its column collapses to zero width.
            columnDefinitionForTb.SetValue(ColumnDefinition.WidthProperty, new GridLength(1.0, GridUnitType.Star));
            columnDefinitionForCommonButton.SetValue(ColumnDefinition.WidthProperty, new GridLength(1.0, GridUnitType.Auto));
            columnDefinitionForDeleteButton.SetValue(ColumnDefinition.WidthProperty, new GridLength(1.0, GridUnitType.Auto));
            grid.AppendChild(columnDefinitionForTb);
            grid.AppendChild(columnDefinitionForCommonButton);
            grid.AppendChild(columnDefinitionForDeleteButton);

            FrameworkElementFactory txtBox = new FrameworkElementFactory(typeof(TextBox));
            // This binding uses LostFocus, so typed text reaches the row only when focus leaves.
            // ValueConverter may be null here, which leaves the binding without a converter.
            Binding txtBd = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                Converter = ValueConverter
            };
            txtBox.SetBinding(TextBox.TextProperty, txtBd);
            txtBox.SetValue(TextBox.VerticalAlignmentProperty, VerticalAlignment.Stretch);//使用拉伸包裹容器，防止高度被压缩
            txtBox.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);//让内容属性 文字处于垂直居中
            txtBox.SetValue(TextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);//占满
            txtBox.SetValue(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);//水平向左

            //如果不可编辑
            if (!this.Editable)
            {
                txtBox.SetValue(UIElement.IsEnabledProperty, false);
            }
            // The read-only state follows the row property named by IsReadOnlySource, separately
            // from the Editable flag. A read-only TextBox still allows text selection; a disabled
            // one does not.
            Binding readOnlyBinding = new Binding(this.IsReadOnlySource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            txtBox.SetBinding(TextBoxBase.IsReadOnlyProperty, readOnlyBinding);

            txtBox.SetValue(Grid.ColumnProperty, 0);//指定第一列
            //设置查找按钮
            FrameworkElementFactory btnChoose = new FrameworkElementFactory(typeof(Button));
            // The Setter TargetName values below refer to this name and to "buttonDelete";
            // renaming either element without updating the setters breaks the triggers.
            btnChoose.Name = "buttonChoose";
            btnChoose.SetValue(Button.ContentProperty, "···");
            btnChoose.SetValue(Grid.ColumnProperty, 1);//指定第二列
            btnChoose.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            btnChoose.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);//让内容属性 文字处于垂直居中
            btnChoose.SetValue(Control.BackgroundProperty, new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#f2f2f2"))));
            //按鈕的的事件触发，通过与ViewModel绑定的事件触发
            btnChoose.SetBinding(Button.CommandProperty, new Binding(ChooseCommandSource));
            grid.AppendChild(txtBox);
            //append the choose button
            grid.AppendChild(btnChoose);

            // The delete button, its empty-text trigger and its "N/A" setter must all stay inside
            // this same condition. A setter whose TargetName names no element of the template
            // cannot be resolved.
            if (!this.HideDeleteButton)
            {
                //设置删除按钮
                FrameworkElementFactory buttonDelete = new FrameworkElementFactory(typeof(Button));
                buttonDelete.Name = "buttonDelete";
                buttonDelete.SetValue(Button.ContentProperty, "×");
                buttonDelete.SetValue(Grid.ColumnProperty, 2);//指定第三列
                buttonDelete.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
                buttonDelete.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 0, 0));
                buttonDelete.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);//让内容属性 文字处于垂直居中
                buttonDelete.SetValue(Control.BackgroundProperty, new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#f2f2f2"))));
                //按鈕的的事件触发，通过与ViewModel绑定的事件触发
                buttonDelete.SetBinding(Button.CommandProperty, new Binding(DeleteCommandSource));
                grid.AppendChild(buttonDelete);

                //sets the trigger.
                Trigger buttonRemoveTrigger = new Trigger()
                {
                    Property = TextBox.TextProperty,
                    Value = ""
                };
                var setterButtonRemoveTrigger = new Setter()
                {
                    TargetName = "buttonDelete",
                    Property = Button.VisibilityProperty,
                    Value = Visibility.Hidden
                };
                buttonRemoveTrigger.Setters.Add(setterButtonRemoveTrigger);
                cellEditingControlTemplate.Triggers.Add(buttonRemoveTrigger);
            }

            //sets the trigger.
            Trigger buttonChooseTrigger = new Trigger()
            {
                Property = TextBox.TextProperty,
                Value = "N/A"
            };
            var setterButtonChooseTrigger = new Setter()
            {
                TargetName = "buttonChoose",
                Property = Button.VisibilityProperty,
                Value = Visibility.Hidden
            };
            buttonChooseTrigger.Setters.Add(setterButtonChooseTrigger);

            //sets the trigger as well.
            if (!this.HideDeleteButton)
            {
                var setterButtonDeleteTrigger = new Setter()
                {
                    TargetName = "buttonDelete",
                    Property = Button.VisibilityProperty,
                    Value = Visibility.Hidden
                };
                buttonChooseTrigger.Setters.Add(setterButtonDeleteTrigger);
            }
           
            // The grid becomes the template's root and replaces the TextBox's normal chrome, so
            // the outer TextBox shows no edit area of its own; typing happens in the inner
            // TextBox.
            cellEditingControlTemplate.VisualTree = grid;

            //trigger add to 
            cellEditingControlTemplate.Triggers.Add(buttonChooseTrigger);
            // Because the template is delivered by a Style setter, the triggers'
            // TextBox.TextProperty refers to the Text of the outer TextBox that this style is
            // applied to.
            var setter = new Setter { Property = Control.TemplateProperty, Value = cellEditingControlTemplate };
            var style = new Style { TargetType = typeof(TextBox) };
            style.Setters.Add(setter);

            FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);

            textBox.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);      
         
            //使用style style里是setter
            textBox.SetValue(FrameworkElement.StyleProperty, style);
            // The outer TextBox binds two-way on every change and holds the value the triggers
            // inspect. The inner TextBox writes to the same path, but only when it loses focus.
            Binding cellEditingTextBinding = new Binding(DataSource)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };


            textBox.SetBinding(TextBox.TextProperty, cellEditingTextBinding);
            if (!string.IsNullOrEmpty(ToolTipSource))
            {
                Binding toolTipBinding = new Binding(ToolTipSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                textBox.SetBinding(TextBox.ToolTipProperty, toolTipBinding);
            }
            // When IsEnableSource is given, it enables or disables the whole editing control; the
            // inner TextBox and both buttons inherit that state.
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                Binding isEnableBinding = new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                textBox.SetBinding(TextBox.IsEnabledProperty, isEnableBinding);
            }
            cellEditingTemplate.VisualTree = textBox;
            column.CellEditingTemplate = cellEditingTemplate;
            #endregion
            return column;
        }
    }
}
