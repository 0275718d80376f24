/*
 * Holds the settings for adding several IO tags at once: a base name, data type, start index,
 * description and the inherited Amount. When built from a selected tag, it pre-fills these values
 * from that tag; otherwise it uses the name IOTag and an amount of 10. The Name setter filters
 * input, and only accepted names mark the dialog modified. SaveModel only clears IsModify.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class IOTagBatchAddViewModel : BaseBatchAddViewModel
    {
        #region
        private IOTagViewModel _selectedIOTagViewModel;
        #endregion
        #region
        protected override bool IsModelMap { get; set; } 

        private string _name;
        [DisplayName("变量名")]
        [Required]
        [IsName]
        public override string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    // An empty name shows a message and re-raises the notification with the old
                    // value still in place, so bound views re-read the unchanged name.
                    if (string.IsNullOrEmpty(value))
                    {
                        ScadaWindowManager.ShowMessage("变量名不能为空");
                        OnPropertyChanged(nameof(Name));
                        return;
                    }
                    // Names that contain whitespace, consist only of digits, or contain a hyphen
                    // or slash are dropped silently, keeping the previous name.
                    if (Regex.IsMatch(value, @"\s"))
                    {
                        return;
                    }
                    if (Regex.IsMatch(value, @"^\d{1,}$"))
                    {
                        return;
                    }
                    if (value.Contains("-") || value.Contains("/"))
                    {
                        return;
                    }
                    _name = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        private DataTypeWithoutBCD _dataType;
        [DisplayName("变量类型")]
        [Required]
        public DataTypeWithoutBCD DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(DataType));
                }
            }
        }
        private string _startIndex;
        [DisplayName("起始索引")]
        public string StartIndex
        {
            get { return _startIndex; }
            set
            {
                if (_startIndex != value)
                {
                    _startIndex = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(StartIndex));
                }
            }
        }

        private string _describe;
        [DisplayName("变量描述")]
        public string Describe
        {
            get { return _describe; }
            set
            {
                if (_describe != value)
                {
                    _describe = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Describe));
                }
            }
        }

        private bool _useSelected;
        [DisplayName("是否参考选中项")]
        public bool UseSelected
        {
            get { return _useSelected; }
            set
            {
                if (_useSelected != value)
                {
                    _useSelected = value;
                    OnPropertyChanged(nameof(UseSelected));
                }
            }
        }
        #endregion

        #region function
        public IOTagBatchAddViewModel(IOTagViewModel iOTagViewModel)
        {
            if (iOTagViewModel != null)
            {
                _selectedIOTagViewModel = iOTagViewModel;
            }
            // Pre-filling goes through the setters, which mark the dialog modified; LoadModel
            // clears IsModify at the end.
            LoadModel();
        }
        public override void LoadModel()
        {
            if (_selectedIOTagViewModel != null)
            {
                ReferenceSelectedItem();
            }
            else
            {
                Name = "IOTag";
                Amount = 10;
            }
            IsModify = false;
        }

        public override void SaveModel()
        {
            try
            {
                IsModify=false;
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void ReferenceSelectedItem()
        {
            if (_selectedIOTagViewModel != null)
            {
                if (_selectedIOTagViewModel.Name != null && _selectedIOTagViewModel.Name != "")
                {
                    // For example, a selected tag named AI07 with RegNo 40001 gives the name AI
                    // and start index 40002. A RegNo that is not an integer, such as DB1.0, is
                    // copied unchanged. If the Name setter rejects the cut name, Name keeps its
                    // previous value.
                    Name = CutIOTagNumber(_selectedIOTagViewModel.Name);
                }
                else
                {
                    Name = "IOTag";
                }
                // Converted by the enum's underlying numeric value rather than by name.
                DataType = (DataTypeWithoutBCD)_selectedIOTagViewModel.DataType;
                int num = 0;
                if (int.TryParse(_selectedIOTagViewModel.RegNo, out num))
                {
                    StartIndex = (num + 1).ToString();
                }
                else
                {
                    StartIndex = _selectedIOTagViewModel.RegNo;
                }
                Amount = 10;
                Describe = _selectedIOTagViewModel.Description;
                // Records that the values came from a selected tag; this setter does not mark the
                // dialog modified.
                UseSelected = true;
            }
        }

        /// <summary>
        /// Removes trailing characters one at a time while the last one parses as a digit,
        /// recursing on the shortened name. Tag12 becomes Tag1, then Tag, which ends the recursion.
        /// </summary>
        private string CutIOTagNumber(string oldName)
        {
            string newName = "";
            int o = 0;
            if (int.TryParse(oldName.Substring(oldName.Length - 1),out o))
            {
                oldName = oldName.Substring(0, oldName.Length - 1);
                newName= CutIOTagNumber(oldName);
            }
            else
            {
                newName = oldName;
            }
            return newName; 
        }

        #endregion
    }
}
