/*
 * One row of the connection-string grid, with its columns defined by the CustomDatagridCol
 * attributes: a name, a connection configuration string chosen through a button, and a
 * description. A name change is accepted only when the name is not empty and no row of the parent
 * ConnectStrItemsViewModel already uses it. LoadModel and SaveModel are empty.
 */
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel
{
    /// <summary>
    /// 连接字符串项
    /// </summary>
    public class ConnectStrItemViewModel : BaseCustomDataGridRow
    {
        #region 数据库连接Text
        private string _connetionStr;
        #endregion
        #region 描述
        private string _description;
        #endregion
        public override void LoadModel()
        {
        }
        public override void SaveModel()
        {
        }
        public ConnectStrItemViewModel()
        {
        }
        #region 属性

        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "名称", "Name")]
        public override string Name
        {
            get { return base.Name; }
            // A rejected name is dropped and the old name stays, with no error. For example, if
            // row 1 is "A", setting row 2 to "A" leaves row 2 as it was.
            set { base.Name = IsUnique(value)?value:base.Name; }
        }
        /// <summary>
        /// 数据库连接配置
        /// </summary>
        [CustomDatagridCol(ColumnType.ChooseColumn, "数据库连接配置", "ConnectionConfigStr", DataGridColTextDialogEditable = false, ChooseButtonCommand = "ConnectionCommand", MinWidth = 200, HideDeleteButton = true)]
        public string ConnectionConfigStr 
        { 
            get 
            {
                return this._connetionStr;
            
            }
            set 
            {
                // Unlike Description, a change here also sets IsModify.
                if(value!=this._connetionStr)
                {
                    this._connetionStr = value;
                    OnPropertyChanged("ConnectionConfigStr");
                    IsModify = true;
                }
            } 
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get { return this._description; }
            set
            {
                if (value!=this._description)
                {
                    this._description = value;
                    OnPropertyChanged("Description");
                }
                
            }
        }
        public UICommand ConnectionCommand { get; set; }
        private object ConnectionConfig(object[] paremeters)
        {
            return null;
        }
        #endregion
        /// <summary>
        /// 验证唯一性
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null and empty names are always rejected.
                return false;
            }
            ConnectStrItemsViewModel pViewModel = Parent as ConnectStrItemsViewModel;
            if (pViewModel is null)
            {
                // A row with no ConnectStrItemsViewModel parent accepts any non-empty name.
                return true;
            }
            // The row itself is checked too, so setting a name equal to its own current name is
            // rejected; that leaves the name the same.
            foreach (var item in pViewModel.ChildViewModels)
            {
                // String == makes this an ordinal, case-sensitive match, so "Db" and "db" count as
                // different names.
                if ((item as ConnectStrItemViewModel).Name == value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
