/*
 * Holds one recipe record as a grid row: Name, Description and a Values list taken from the Record
 * model. SaveModel disposes the current Record and puts in a new one with only the name and
 * description. It leaves the values for the owning RecipeViewModel to copy in afterwards. Clone
 * gives a separate row with the same name, description and value references.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方项目
    /// </summary>
    public class RecordViewModel : BaseCustomDataGridRow
    {
        #region 属性

        private string _description;

        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "名称", nameof(Name))]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (this.Name != value)
                {
                    base.Name = value;
                    OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "描述", nameof(Description), MinWidth = 200)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// Unlike Description, this setter raises PropertyChanged and sets IsModify even when the
        /// value does not change.
        /// </summary>
        private string _tmpProperty;
        public string TmpProperty
        {
            get { return _tmpProperty; }
            set
            {
                if (_tmpProperty != value)
                {
                    _tmpProperty = value;
                }
                OnPropertyChanged(nameof(TmpProperty));
                IsModify = true;
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// A null record is replaced by an empty one, so Model is set before LoadModel runs.
        /// </summary>
        public RecordViewModel(Recipe.Record record) : base()
        {
            if (record == null)
            {
                record = new Recipe.Record();
            }
            
            Model = record;
            LoadModel();
        }

        /// <summary>
        /// Loaded rows take the model's Values array; a blank row from RecordsViewModel starts with
        /// one null per element.
        /// </summary>
        public List<Object> Values { get; set; } = new List<Object>();

        #endregion

        #region ICloneable 成员    
        /// <summary>
        /// A name is accepted only when the base check passes and the parent RecordsViewModel, if
        /// there is one, reports no existing row with that name.
        /// </summary>
        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }

            RecordsViewModel recordsViewModel = this.Parent as RecordsViewModel;
            if (recordsViewModel != null && recordsViewModel.CheckExistSameName(name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Values are copied entry by entry into the new row's own list. Replacing an entry in one
        /// list leaves the other alone, but the objects in both lists are shared.
        /// </summary>
        public object Clone()
        {
            RecordViewModel recordViewModel = new RecordViewModel(new Recipe.Record());
            recordViewModel.Name = this.Name;
            recordViewModel.Description = this.Description;

            foreach (Object value in this.Values)
            {
                recordViewModel.Values.Add(value);
            }
            return recordViewModel;
        }
        #endregion

        #region 模型加载、保存

        public override void LoadModel()
        {
            //数据异常返回
            if (Model == null)
            {
                Model = new Recipe.Record();
            }

            //开始加载数据模型
            Recipe.Record record = Model as Recipe.Record;
            Name = record.Name;
            Description = record.Description;

            //配方值
            if (record.Values != null)
            {
                // The model's values are appended to the list, which is not cleared first.
                Values.AddRange(record.Values);
            }

            IsModify = false;
        }

        /// <summary>
        /// Values are not written to the new Record here; RecipeViewModel's SaveModel and Clone
        /// copy them in after this call.
        /// </summary>
        public override void SaveModel()
        {
            (Model as Recipe.Record).Dispose();

            Recipe.Record record = new Recipe.Record();
            record.Name = Name;
            record.Description = Description;
            Model = record;

            IsModify = false;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Values becomes null, so code that reads it after Dispose gets null.
            Values?.Clear();
            Values = null;
        }

        #endregion
    }
}
