using System;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// Grid of one group's alarm items; SaveModel refills the group's items from the rows in
    /// grid order.
    /// </summary>
    public class AlarmDatagridViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        public AlarmDatagridViewModel(ObjectCollection<AlarmGroup, AlarmItem> alarmItems)
        {
            Model = alarmItems;
            NewTagName = "Alarm";
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (!(Model is ObjectCollection<AlarmGroup, AlarmItem> alarmItems))
            {
                Logger.Info("Model is Null");
                return;
            }
            foreach (var item in alarmItems)
            {
                AddChild(new AlarmItemViewModel(this, item));
            }
        }

        public override void SaveModel()
        {
            if (!(Model is ObjectCollection<AlarmGroup, AlarmItem> alarmItems))
            {
                Logger.Info("Model is Null");
                return;
            }
            alarmItems.Clear();
            foreach (var row in ChildViewModels)
            {
                row.SaveModel();
                if (row.Model is AlarmItem item)
                {
                    alarmItems.Add(item);
                }
            }
        }

        /// <summary>
        /// A new row copies the selected one (sharing no model) or starts empty; it is named
        /// after NewTagName with the next free number.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var row = new AlarmItemViewModel(this, null);
                if (SelectedRow is AlarmItemViewModel selected)
                {
                    row.Description = selected.Description;
                    row.AlarmTemplateName = selected.AlarmTemplateName;
                }
                row.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
                AddChild(row);
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                return false;
            }
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            if (!(selectedBaseViewModel is AlarmItemViewModel))
            {
                return false;
            }
            RemoveChild(selectedBaseViewModel, true);
            return true;
        }
    }
}
