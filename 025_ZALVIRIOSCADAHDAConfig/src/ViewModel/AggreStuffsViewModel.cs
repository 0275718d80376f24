/*
 * Builds the child rows for a list of aggregation stuffs and creates new blank stuffs, relying on
 * the base class for naming, child storage and the name-change handler. LoadModel turns each
 * existing stuff into a child row. CreateTagVariable appends a fresh stuff named from the "Stuff"
 * prefix.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class AggreStuffsViewModel : StuffsViewModelBase
    {
        public AggreStuffsViewModel(List<AggregationStuff> Stuffs, List<string> columnName, bool isMethod = false)
            : base(Stuffs, columnName, isMethod)
        {
        }

        /// <summary>
        /// Only proceeds when Model is a List&lt;AggregationStuff&gt;; otherwise it logs and adds
        /// no children. Each child is wired to the base NameChange handler before AddChild, so
        /// renames raise events from the start.
        /// </summary>
        public override void LoadModel()
        {
            var model = Model as List<AggregationStuff>;
            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            foreach (var stuff in model)
            {
                var child = new AggreStuffViewModel(this, stuff,ColumnNames,true);
                child.NameChanged += NameChange;

                AddChild(child);
            }
        }
        protected override StuffViewModelBase CreateTagVariable(StuffViewModelBase refTagVariableViewModel)
        {
            try
            {
                // The number is one past the highest current "Stuff" number from GetMaxNum, so a
                // new name does not reuse an existing suffix.
                var name = GetNewName("Stuff", GetMaxNum("Stuff") + 1);
                var NewTagVariableViewModel = new AggreStuffViewModel(this, new AggregationStuff { Name = name }, ColumnNames, true);
                AddChild(NewTagVariableViewModel);
                return NewTagVariableViewModel;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
