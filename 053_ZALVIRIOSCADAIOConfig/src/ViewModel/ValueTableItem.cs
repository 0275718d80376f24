/*
 * Holds one editable row of a value table for an IO tag, converting every entered Value and
 * IoValue to the tag data type of the owning ValuesChangeViewModel. The type is copied once in the
 * constructor, and conversion failures go to delegateCheckInfo when one is assigned.
 */
using ZALVIRIO.SCADA.UICommon;
using System;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
   public class ValueTableItem : NotifyPropertyChanged
    {
        #region 委托

        public delegate void DelegateCheckInfo(object obj);

        public DelegateCheckInfo delegateCheckInfo;

        public ValuesChangeViewModel _viewModel;

        public Type Tagtype;
        #endregion 委托
        public ValueTableItem(IOTagViewModel iOTagViewModel, ValuesChangeViewModel viewModel)
        {
            // The tag type is copied once here; a later change in the view model does not update
            // this row.
            Tagtype = viewModel.IOTagDataType;
            _viewModel = viewModel;
        }

        private object _value;
        public object Value { get {
                return _value;
            }
            set {
                // The comparison is by reference on object, so a newly boxed equal number still
                // counts as a change.
                if (_value != value)
                {
                    try
                    {
                        // Example: with Tagtype int, input '12' is stored as the int 12, while
                        // 'abc' throws a FormatException and nothing is stored.
                        value = Convert.ChangeType(value, Tagtype);
                        _value = value;
                        IsModify = true;
                        OnPropertyChanged("Value");
                    }
                    catch (Exception ex)
                    {
                        if (delegateCheckInfo != null)
                        {
                            delegateCheckInfo(ex.Message);
                        }
                        else
                        {
                            // Without a handler the old value stays and no notification is raised.
                            _value = Value;
                        }
                    }
                }
            }
        }

        private object _ioValue;

        public object IoValue
        {
            get
            {
                return _ioValue;
            }
            set
            {
                if (_ioValue != value)
                {
                    try
                    {
                        value = Convert.ChangeType(value, Tagtype);
                        _ioValue = value;
                        IsModify = true;
                        OnPropertyChanged("IoValue");
                    }
                    catch (Exception ex)
                    {
                        if (delegateCheckInfo != null)
                        {
                            delegateCheckInfo(ex.Message);
                        }
                        else
                        {
                            // Without a handler, the view model's Flag gets an invalid-format
                            // message and the old IoValue stays.
                            _viewModel.Flag = "输入的字符串格式不正确!";
                            _ioValue = IoValue;
                        }

                    }
                }
            }
        }
    }
}
