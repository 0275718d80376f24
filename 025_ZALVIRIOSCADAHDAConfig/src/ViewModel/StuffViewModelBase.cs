/*
 * Shared base for aggregation grid rows. It owns the source column combo box, the method-enabled
 * flag and the name, and maps these to and from an AggregationStuff model. The constructor stores
 * the parent, model, column list and flag, then calls the virtual LoadModel, so a subclass
 * override runs before the subclass constructor body. Changing the column calls the empty
 * GetOtherStr hook, which subclasses override to rebuild dependent text such as an alias.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class StuffViewModelBase : BaseCustomDataGridRow
    {
        #region 属性

        /// <summary>
        /// Raw column list kept from the constructor; LoadModel turns it into ColumnNamesDic.
        /// </summary>
        protected List<string> _columnNames;
        protected string _columnName;
        protected Dictionary<string, string> _columnNamesDic = new Dictionary<string, string>();

        /// <summary>
        /// 列名
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "列名", "ColumnName", ComboBoxItemSource = "ColumnNamesDic", ComboBoxTxtDataSource = "ColumnName", Order = 1, MinWidth = 100, MaxWidth = 180)]
        public string ColumnName
        {
            get
            {
                return _columnName;
            }

            set
            {
                if (_columnName != value)
                {
                    _columnName = value;
                    this.IsModify = true;
                    // The hook runs after the new column is stored, so an override reads the
                    // updated ColumnName.
                    GetOtherStr();
                    this.OnPropertyChanged("ColumnName");
                }
            }
        }

        /// <summary>
        /// Named as the enable source by subclass grid columns. The constructor sets it before
        /// loading.
        /// </summary>
        private bool _methodEnabled = false;
        /// <summary>
        /// 是否启用聚合方法
        /// </summary>
        public bool MethodEnabled
        {
            get
            {
                return _methodEnabled;
            }

            set
            {
                if (_methodEnabled != value)
                {
                    _methodEnabled = value;
                    this.OnPropertyChanged("MethodEnabled");
                }
            }
        }

        #endregion
        protected override bool IsModelMap
        {
            get;
            set;
        } = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="stuff"></param>
        /// <param name="columnNames"></param>
        /// <param name="methodEnabled"></param>
        public StuffViewModelBase(StuffsViewModelBase parent, AggregationStuff stuff, List<String> columnNames, bool methodEnabled = true) : base()
        {
            this.Parent = parent;
            this.Model = stuff;
            // Stored before LoadModel because loading builds the combo box items from this list.
            _columnNames = columnNames;
            MethodEnabled = methodEnabled;
            LoadModel();
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                if (value != base.Name)
                {
                    base.Name = value;
                    // Asks the reference view, if one exists, to show the row's new full name. The
                    // notification below is raised even when the name is unchanged.
                    ScadaWindowManager.GetInstance<IReferenceView>()?.Display(FullName);
                }

                this.OnPropertyChanged("Name");
            }
        }

        public Dictionary<string, string> ColumnNamesDic
        {
            get
            {
                return _columnNamesDic;
            }

            set
            {
                if (_columnNamesDic != value)
                {
                    _columnNamesDic = value;
                }
            }
        }

        public override void LoadModel()
        {
            AggregationStuff stuff = this.Model as AggregationStuff;
            if (stuff == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            try
            {
                Name = stuff.Name;
                ColumnName = stuff.ColumnName;
                // Each column maps to itself. Duplicate names or a null list throw, and the catch
                // below logs the error.
                ColumnNamesDic = this._columnNames.ToDictionary(f => f, k => k);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // Cleared after the setters above mark the row modified. This also happens when
            // loading failed part way.
            IsModify = false;
        }

        public override void SaveModel()
        {
            AggregationStuff stuff = this.Model as AggregationStuff;
            if (stuff == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                // Writes back into the model object that LoadModel read; the modified flag is left
                // as it is.
                stuff.Name = Name;
                stuff.ColumnName = ColumnName;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Called from the column setter. It is empty here, so in this class changing the column
        /// updates only the column.
        /// </summary>
        protected virtual void GetOtherStr()
        {
        }
    }
}
