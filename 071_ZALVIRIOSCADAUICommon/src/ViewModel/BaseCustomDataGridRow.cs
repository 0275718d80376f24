/*
 * Base view model for a grid row that exposes two bindable row states, hit-testing and visibility.
 * Each raises PropertyChanged only when the value actually changes, and LoadModel and SaveModel do
 * nothing.
 */
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class BaseCustomDataGridRow : BaseViewModel
    {
        /// <summary>
        /// Rows take mouse input until this is set to false.
        /// </summary>
        private bool _rowIsHitTestVisible = true;
        public bool RowIsHitTestVisible
        {
            get
            {
                return _rowIsHitTestVisible;
            }
            set
            {
                if (_rowIsHitTestVisible != value)
                {
                    _rowIsHitTestVisible = value;
                    OnPropertyChanged("RowIsHitTestVisible");
                }
            }
        }

        /// <summary>
        /// Left at the enum default, which is Visibility.Visible, so new rows are shown.
        /// </summary>
        private Visibility _rowVisibility;
        public Visibility RowVisibility
        {
            get
            {
                return _rowVisibility;
            }
            set
            {
                if (_rowVisibility != value)
                {
                    _rowVisibility = value;
                    OnPropertyChanged("RowVisibility");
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
