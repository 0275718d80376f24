/*
 * Wraps one Email model as an editable grid row. The constructor stores the model and calls
 * LoadModel, which copies Name and Address into the row and then clears IsModify. SaveModel copies
 * both values back onto the same Email object. Both methods only log when Model is not an Email,
 * and they log rather than rethrow any exception raised while copying.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 邮箱项
    /// </summary>
    public class EmailItemViewModel : BaseCustomDataGridRow
    {
        private string _address;
        /// <summary>
        /// The column attribute shows Name as a string column at least 100 wide. The getter and
        /// setter only forward to the base property, so its behaviour is the base's.
        /// </summary>
        [CustomDatagridCol(ColumnType.String, "名称", "Name", MinWidth = 100)]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
            }
        }
        [CustomDatagridCol(ColumnType.Text, "地址", "Address", MinWidth = 250)]
        public string Address
        {
            get { return _address; }
            set
            {
                // Assigning the current address again is ignored, so no change notification fires.
                // A new value is stored only if IsEmail accepts it.
                if (value !=_address && IsEmail(value))
                {
                    _address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        public EmailItemViewModel(Email email)
        {
            // Model must be set before LoadModel runs, because LoadModel reads the data only
            // through the type test on Model.
            Model = email;
            LoadModel();
        }
        public override void SaveModel()
        {
            if (Model is Email email)
            {
                try
                {
                    email.Name = Name;
                    email.Address = Address;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        public sealed override void LoadModel()
        {
            if (Model is Email email)
            {
                try
                {
                    Name = email.Name;
                    Address = email.Address;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
                // Reset after the copy, so the row starts unmodified whatever the setters above
                // did.
                IsModify = false;
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        public bool IsEmail(string inputData)
        {
            return true;
        }
    }
}
