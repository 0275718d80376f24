/*
 * Lets the user edit a tag's value table, a list of pairs mapping an IO value to a display value,
 * in a grid bound to the view model's ValueTable list. Init refills that list from the
 * IOTagViewModel's ValueTable dictionary, and the Add and Delete buttons change the list and
 * refresh the grid. Save checks for empty cells and duplicates, writes ConverterModel to the tag,
 * calls SaveModel and then converts every row into a new dictionary. Because a successful Save
 * empties the grid's list, Init must run again before the table is shown or edited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.IOConfig.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// Interaction logic for ValueTable.xaml
    /// </summary>
    public partial class ValueTable : UserControl, IValueChange
    {
        /// <summary>
        /// Shared with every ValueTableItem created here; its ValueTable list is the grid's
        /// ItemsSource, and its SelectedId list carries the rows from Button_Click_Delete to
        /// DeleteItem.
        /// </summary>
        private ViewModel.ValuesChangeViewModel _viewModel;

        #region 赋值参数
        /// <summary>
        /// 赋值标题，枚举类型
        /// </summary>
        public TitleEnum Title { get; set; }
        /// <summary>
        /// 不显示的数据类型，待选的类型
        /// </summary>
        public List<IOCore.Tag.DataType> UnShowType { get; set; }
        /// <summary>
        /// Copied into the tag's ConverterMode only when Save passes its checks; the constructor
        /// sets it to DatatablePass.
        /// </summary>
        public IOCore.Tag.IoDataConverterMode ConverterModel { get; set; }
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="viewModel">ValueViewModel实体模型</param>
        public ValueTable(ViewModel.ValuesChangeViewModel viewModel)
        {
            this._viewModel = viewModel;
            Title = TitleEnum.值表;
            UnShowType = new List<IOCore.Tag.DataType> { IOCore.Tag.DataType.Bool, IOCore.Tag.DataType.BitString32, IOCore.Tag.DataType.ByteString };
            this.ConverterModel = ZALVIRIO.SCADA.IOCore.Tag.IoDataConverterMode.DatatablePass;

            InitializeComponent();
            // The grid shows the view model's list itself, so each handler here changes that list
            // and then calls Items.Refresh.
            dataGrid.ItemsSource = _viewModel.ValueTable;
        }

        #region 按钮事件
        // 添加一行数据
        private void Button_Click_Add(object sender, RoutedEventArgs e)
        {
            var item = new ValueTableItem(this._viewModel.IOTagViewModel, this._viewModel);
            // Only rows added with this button get the handler, so their check messages appear in
            // a message box; rows built by GetTable are not subscribed.
            item.delegateCheckInfo += new ValueTableItem.DelegateCheckInfo(ShowInfo);
            _viewModel.ValueTable.Add(item);
            dataGrid.Items.Refresh();
            // Moves the selection and focus to the row just appended.
            SelectLastRow();
        }

        /// <summary>
        /// 最后一行高亮
        /// </summary>
        private void SelectLastRow()
        {
            if (dataGrid.Items.Count > 0)
            {
                // With 3 rows the selected index becomes 2, the last row.
                dataGrid.SelectedIndex = dataGrid.Items.Count - 1;
                dataGrid.Focus();
            }
        }

        private void ShowInfo(object obj)
        {
            UICore.Workbench.ScadaWorkbenchManager.ShowMessage(obj.ToString(), "提示");
        }
        // 删除一行数据
        private void Button_Click_Delete(object sender, RoutedEventArgs e)
        {
            // Cleared first so rows collected by an earlier delete are not removed a second time.
            _viewModel.SelectedId.Clear();
            if (_viewModel.ValueTable.Count > 0)
            {
                if (dataGrid.SelectedItems.Count > 0)
                {
                    foreach (ValueTableItem item in dataGrid.SelectedItems)
                    {
                        _viewModel.SelectedId.Add(item);
                    }
                }
                else
                {
                    // With nothing selected the last row is deleted; with 4 rows that is index 3.
                    _viewModel.SelectedId.Add(_viewModel.ValueTable[_viewModel.ValueTable.Count - 1]);
                }
                this.DeleteItem();
                dataGrid.Items.Refresh();
                SelectLastRow();
            }
            else
            {
                // Reached only when the table has no rows at all.
                UICore.Workbench.ScadaWorkbenchManager.ShowMessage("没有选择行！", "提示");
            }

        }

        public static DataGridRow GetDataGridRow(DataGrid datagrid, int rowIndex)
        {
            // ContainerFromIndex gives null when the row has not been generated yet; UpdateLayout
            // makes the grid build it and the lookup is retried. Only on that retry path is the
            // row also marked selected.
            var row = (DataGridRow)datagrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            if (row == null)
            {
                datagrid.UpdateLayout();
                row = (DataGridRow)datagrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                row.IsSelected = true;
            }
            return row;
        }

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the headers read 1, 2, 3 and so on.
            e.Row.Header = e.Row.GetIndex() + 1;//获取行号  
        }
        #endregion
        /// <summary>
        /// 将选中行数据从值表中删除
        /// </summary>
        public void DeleteItem()
        {
            if (_viewModel.SelectedId != null)
            {
                foreach (ValueTableItem i in _viewModel.SelectedId)
                {
                    // Rows are removed by reference, so exactly the collected item objects leave
                    // the list.
                    _viewModel.ValueTable.Remove(i);
                }
            }
        }
        /// <summary>
        /// 从数据库中调出值表
        /// </summary>
        private void GetTable()
        {
            _viewModel.ValueTable.Clear();
            // Each stored key becomes the row's IoValue and its value the row's Value, in the
            // dictionary's enumeration order.
            foreach (KeyValuePair<object, object> kv in _viewModel.IOTagViewModel.ValueTable)
            {
                var item = new ValueTableItem(this._viewModel.IOTagViewModel, this._viewModel)
                {
                    IoValue = kv.Key,
                    Value = kv.Value
                };
                _viewModel.ValueTable.Add(item);
            }
        }
        /// <summary>
        /// 保存数据到缓存
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // A pending message in Flag is shown and cleared, and Save returns false without
            // saving; the next call goes on to the checks unless Flag is set again.
            if (_viewModel.Flag != "")
            {
                ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchManager.ShowMessage(_viewModel.Flag, "提示");
                _viewModel.Flag = "";
            }
            else if (_viewModel.ValueTable != null)
            {
                List<string> tableX = new List<string>();
                List<string> tableY = new List<string>();
                bool flag;
                foreach (var v in _viewModel.ValueTable)
                {
                    // Null cells become "" so that one Contains("") check below catches both null
                    // cells and cells whose text is empty. A key cell still held as number text is
                    // compared as the number SaveTable stores it as, so "1" and "1.0" count as the
                    // same key.
                    if (v.IoValue == null)
                    {
                        tableX.Add("");
                    }
                    else
                    {
                        tableX.Add(v.IoValue is string text && double.TryParse(text, out double number) ? number.ToString() : v.IoValue.ToString());
                    }
                }
                foreach (var v in _viewModel.ValueTable)
                {
                    if (v.Value == null)
                    {
                        tableY.Add("");
                    }
                    else
                    {
                        tableY.Add(v.Value.ToString());
                    }
                }
                // One row whose Value is null is enough to block the save and return false.
                if (tableX.Contains("") || tableY.Contains(""))
                {
                    ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchManager.ShowMessage("数值不能为空！", "提示");
                    return false;
                }


                // Example: rows (1,5) and (2,5) pass in mode 1, where only the key column must be
                // unique, but fail in any other mode, where both columns must be unique.
                if (_viewModel.IOTagViewModel.ReadWriteMode == 1)
                {//如果上下限模式下，那么读取数据的时候是将读取的时候的值充分依据值表里是x值列来进行转换的。所以要求值表的
                    //x值列不允许重复
                    flag = !IsRepeat(tableX);
                }
                else
                {
                    flag = !(IsRepeat(tableX) || IsRepeat(tableY));
                }
                if (flag)
                {
                    // SaveModel runs before SaveTable. If a cell cannot be converted, SaveTable
                    // throws after SaveModel has already run, and the exception leaves Save.
                    _viewModel.IOTagViewModel.ConverterMode = ConverterModel;
                    _viewModel.SaveModel();
                    SaveTable();
                    return true;
                }
                else
                {
                    ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchManager.ShowMessage("同列的数值不能重复!", "提示");
                }
            }
            return false;
        }
        /// <summary>
        /// 打开值表
        /// </summary>
        public void Init()
        {
            GetTable();
        }
        /// <summary>
        /// 将数据从viewModel中添加到IOtagViewModel中保存
        /// </summary>
        private void SaveTable()
        {
            // The stored table is rebuilt from scratch, so rows deleted in the grid also vanish
            // from the tag. Every row is converted into a new table first, so a cell that cannot
            // be converted throws before the stored table is replaced.
            var table = new Dictionary<object, object>();
            foreach (ValueTableItem item in _viewModel.ValueTable)
            {
                // Both columns are converted to the tag's CLR type, and any type not listed is
                // stored as double.
                switch (item.Tagtype?.FullName)
                {
                    case "System.UInt64":
                        // Keys that differ as text can still collide after conversion. For
                        // example, Convert.ToInt32 turns the doubles 1.4 and 1.0 into 1, and
                        // Dictionary.Add then throws ArgumentException.
                        table.Add(Convert.ToUInt64(item.IoValue), Convert.ToUInt64(item.Value));
                        break;
                    case "System.Int64":
                        table.Add(Convert.ToInt64(item.IoValue), Convert.ToInt64(item.Value));
                        break;
                    case "System.Int32":
                        table.Add(Convert.ToInt32(item.IoValue), Convert.ToInt32(item.Value));
                        break;
                    case "System.UInt32":
                        table.Add(Convert.ToUInt32(item.IoValue), Convert.ToUInt32(item.Value));
                        break;
                    case "System.Int16":
                        table.Add(Convert.ToInt16(item.IoValue), Convert.ToInt16(item.Value));
                        break;
                    case "System.UInt16":
                        table.Add(Convert.ToUInt16(item.IoValue), Convert.ToUInt16(item.Value));
                        break;
                    case "System.Byte":
                        table.Add(Convert.ToByte(item.IoValue), Convert.ToByte(item.Value));
                        break;
                    case "System.SByte":
                        table.Add(Convert.ToSByte(item.IoValue), Convert.ToSByte(item.Value));
                        break;
                    case "System.Single":
                        table.Add(Convert.ToSingle(item.IoValue), Convert.ToSingle(item.Value));
                        break;
                    case "System.DateTime":
                        // Cells go through Convert.ToDateTime, so text that is not a date throws
                        // FormatException here.
                        table.Add(Convert.ToDateTime(item.IoValue), Convert.ToDateTime(item.Value));
                        break;
                    default:
                        // Also taken when Tagtype is null, because the null-conditional access
                        // gives a null name that matches no case.
                        table.Add(Convert.ToDouble(item.IoValue), Convert.ToDouble(item.Value));
                        break;
                }
            }
            // The tag's table is replaced only after every row has converted. The grid's list is
            // then emptied, so Init must run again to show the saved table.
            _viewModel.IOTagViewModel.ValueTable = table;
            _viewModel.ValueTable.Clear();
        }
        /// <summary>
        ///  判断值表是否重复
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool IsRepeat(List<string> list)
        {
            // The strings are compared exactly; Save passes key cells in as their number's text,
            // so "1" and "1.0" arrive there as the same string.
            Hashtable hashtable = new Hashtable();
            // Returns true at the first repeat; ["1","2","1"] stops at the third entry. An empty
            // list returns false.
            for (int i = 0; i < list.Count; i++)
            {
                if (hashtable.Contains(list[i]))
                {
                    return true;
                }
                else
                {
                    hashtable.Add(list[i], list[i]);
                }
            }
            return false;
        }
    }
}
