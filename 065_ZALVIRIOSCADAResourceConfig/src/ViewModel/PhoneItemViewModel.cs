/*
 * Wraps a Phone model as a data grid row with two columns: a name shown as text and a phone number
 * the user can edit. The constructor stores the model and copies its fields in through LoadModel.
 * SaveModel writes the row's values back onto the same Phone. Both methods log and stop when Model
 * is not a Phone.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using ZALVIRIO.SCADA.Common.Collection;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 具体的联系人
    /// </summary>
    public class PhoneItemViewModel : BaseCustomDataGridRow
    {
        private string _phoneNum;

        /// <summary>
        /// 姓名
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBlock, "名称", "Name", MinWidth = 100)]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// 电话号码
        /// </summary>
        [CustomDatagridCol(ColumnType.InputTextBox, "号码", "PhoneNum", MinWidth = 250)]
        public string PhoneNum
        {
            get { return _phoneNum; }
            set
            {
                // A new number is stored, and change notification raised, only when it differs
                // from the current one and passes CheckNum. This setter does not touch IsModify.
                if (value != _phoneNum && CheckNum(value))
                {
                    _phoneNum = value;
                    OnPropertyChanged("PhoneNum");
                }
            }
        }

        /// <summary>
        /// 联系人构造器
        /// </summary>
        /// <param name="phone"></param>
        public PhoneItemViewModel(Phone phone)
        {
            Model = phone;
            // LoadModel is sealed, so a derived class cannot override it. That keeps this virtual
            // call in the constructor on this class's own loading code.
            LoadModel();
        }

        public override void SaveModel()
        {
            Phone phone = Model as Phone;
            if (phone == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Any exception thrown while copying is logged and not rethrown, so the Phone may be
            // left partly updated.
            try
            {
                phone.Name = this.Name;
                phone.PhoneNumber = PhoneNum;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        public sealed override void LoadModel()
        {
            Phone phone = Model as Phone;
            if (phone == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                this.Name = phone.Name;
                // The number is loaded through the PhoneNum setter, so it passes the same CheckNum
                // filter as a value typed in the grid.
                PhoneNum = phone.PhoneNumber;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            // This runs after the try block, so the row counts as unmodified after loading even
            // when copying threw and was logged.
            IsModify = false;
        }

        private bool CheckNum(string value)
        {
            return true;
        }
    }
}
