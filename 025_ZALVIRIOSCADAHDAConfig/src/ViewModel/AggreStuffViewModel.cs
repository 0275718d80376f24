/*
 * Grid row for one aggregation item: a source column, an aggregation method chosen from the
 * AggregationMethod enum, and an alias. It extends the shared row base and overrides loading and
 * saving of the AggregationStuff model. It also overrides the GetOtherStr hook, which both the
 * ColumnName and AggregationMethod setters call, so the alias follows either change. Once both
 * values are non-empty, for example column "Temp" and method "Avg", the alias becomes "Temp_Avg"
 * and replaces any alias typed before.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class AggreStuffViewModel : StuffViewModelBase
    {
        #region 属性

        private string _AggregationMethod;
        /// <summary>
        /// 聚合方法
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "聚合方法", "AggregationMethod", ComboBoxItemSource = "AggregationMethodDic", ComboBoxTxtDataSource = "AggregationMethod", IsEnableSource = "MethodEnabled", Order = 2, MinWidth = 80)]
        public string AggregationMethod
        {
            get
            {
                return _AggregationMethod;
            }

            set
            {
                if (_AggregationMethod != value)
                {
                    _AggregationMethod = value;
                    // Only a real change marks the row modified and rebuilds the alias. Assigning
                    // the same method again leaves a hand-edited alias intact.
                    this.IsModify = true;
                    GetOtherStr();
                    this.OnPropertyChanged("AggregationMethod");
                }
            }
        }

        private string _otherName;
        /// <summary>
        /// 别名
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "别名", "OtherName", Order = 3, IsEnableSource = "MethodEnabled", MinWidth = 100, MaxWidth = 180)]
        public string OtherName
        {
            get
            {
                return _otherName;
            }

            set
            {
                if (_otherName != value)
                {
                    _otherName = value;
                    this.IsModify = true;
                    this.OnPropertyChanged("OtherName");
                }
            }
        }

        /// <summary>
        /// Method list for the combo box, filled from the enum by LoadModel.
        /// </summary>
        private Dictionary<string, string> _aggregationMethodDic;
        /// <summary>
        /// 聚合方法排列
        /// </summary>
        public Dictionary<string, string> AggregationMethodDic
        {
            get
            {
                return _aggregationMethodDic;
            }

            set
            {
                if (_aggregationMethodDic != value)
                {
                    _aggregationMethodDic = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="stuff"></param>
        /// <param name="columnNames"></param>
        /// <param name="methodEnabled"></param>
        public AggreStuffViewModel(AggreStuffsViewModel parent, AggregationStuff stuff, List<String> columnNames, bool methodEnabled =true) : base(parent, stuff, columnNames, methodEnabled)
        {

        }

        /// <summary>
        /// Runs from the base constructor after it has stored the column list, so _columnNames is
        /// available here even though this class's constructor body has not run yet.
        /// </summary>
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
                // Setting the method rebuilds the alias from column and method, so the stored
                // alias is set after it and survives loading.
                AggregationMethod = stuff.MethodName;
                OtherName = stuff.OtherName;
                // Maps each column name to itself for the combo box. A duplicate name or a null
                // list throws; the catch below logs it, and the method list is then left unfilled.
                ColumnNamesDic = this._columnNames.ToDictionary(f=> f, k => k);
                AggregationMethodDic = EnumHelper.ConvertEnumToDictionary<AggregationMethod, string, string>();

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // The setters above mark the row modified, so the flag is cleared afterwards. This
            // also happens when loading failed part way.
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
                // Copies the four edited values back into the same model object that LoadModel
                // read.
                stuff.Name = Name;
                stuff.ColumnName = ColumnName;
                stuff.OtherName = OtherName;
                stuff.MethodName = AggregationMethod;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        protected override void GetOtherStr()
        {
            // An empty column or method leaves the current alias unchanged. During loading the
            // column is set before the method, so the column setter produces no alias yet.
            if (!String.IsNullOrEmpty(this.ColumnName) && !String.IsNullOrEmpty(this.AggregationMethod))
            {
                OtherName = ColumnName + "_" + AggregationMethod;
            }
        }
    }
}
