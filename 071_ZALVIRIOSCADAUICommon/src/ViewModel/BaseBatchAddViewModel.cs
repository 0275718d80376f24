/*
 * Holds one bounded quantity for batch creation. The Amount setter checks the range, marks the
 * model modified and notifies bindings, while LoadModel and SaveModel do nothing.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class BaseBatchAddViewModel : BaseViewModel
    {
        private int _amount;

        [DisplayName("数量")]
        [Required]
        public int Amount
        {
            get => _amount;
            set
            {
                if (_amount != value)
                {
                    // Values outside 0..100000 show the message and return early, so _amount,
                    // IsModify and the notification stay unchanged; e.g. setting 100001 keeps the
                    // previous amount.
                    if (value < 0 || value > 100000)
                    {
                        ScadaWindowManager.ShowMessage("数量不能大于10万", null);
                        return;
                    }

                    _amount = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }
    }
}
