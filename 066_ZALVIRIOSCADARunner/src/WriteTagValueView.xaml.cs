/*
 * Dialog that lets the user enter a new value for a tag, given either an IOTagViewModel or an
 * ITag. Each constructor stores its source and runs a matching setup that checks whether the
 * current value's text parses as a boolean. If it does, a combo box shows it; otherwise a text box
 * is filled, selected and focused. On OK, the visible control decides how Value is built: a
 * boolean from the combo box, text converted to the view model's DataType, or the raw text for an
 * ITag. The caller reads Value once DialogResult is set, and closing clears DataContext.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Runner.ViewModel;
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.Runner
{
    /// <summary>
    /// WriteTagValueView.xaml 的交互逻辑
    /// </summary>
    public partial class WriteTagValueView : Window, IDisposable
    {
        /// <summary>
        /// Only one of _tag and _iOTagViewModel is set, by whichever constructor ran; the OK
        /// handler checks the view model first.
        /// </summary>
        private ITag _tag { get; set; }
        private IOTagViewModel _iOTagViewModel;
        /// <summary>
        /// Result for the caller: a bool, an object converted to DataType, or a string on the ITag
        /// path.
        /// </summary>
        public object Value { get; set; }

        public WriteTagValueView(IOTagViewModel iOTagViewModel)
        {
            _iOTagViewModel = iOTagViewModel;
            InitializeComponent();
            Init();
        }

        public WriteTagValueView(ITag tag)
        {
            _tag = tag;
            InitializeComponent();
            InitTag();
        }

        private void Init()
        {
            if (this._iOTagViewModel != null)
            {
                bool boolValue;
                // Example: a value of true gives the text "True", which parses, so the combo box
                // shows it; a value of 1 does not parse and goes to the text box, and null shows
                // as an empty string.
                if (_iOTagViewModel.Value != null && bool.TryParse(_iOTagViewModel.Value.ToString(), out boolValue))
                {
                    grid_value.Visibility = Visibility.Collapsed;
                    combobox.Text = _iOTagViewModel.Value.ToString();
                }
                else
                {
                    combobox.Visibility = Visibility.Collapsed;
                    grid_value.Text = _iOTagViewModel.Value == null ? string.Empty : _iOTagViewModel.Value.ToString();
                    grid_value.SelectAll();
                    grid_value.Focus();
                }
            }
        }

        private void InitTag()
        {
            if (_tag != null)
            {
                bool boolValue;
                // Same choice as Init, made on the ITag's value.
                if (_tag.Value != null && bool.TryParse(_tag.Value.ToString(), out boolValue))
                {
                    grid_value.Visibility = Visibility.Collapsed;
                    combobox.Text = _tag.Value.ToString();
                }
                else
                {
                    combobox.Visibility = Visibility.Collapsed;
                    grid_value.Text = _tag.Value == null ? string.Empty : _tag.Value.ToString();
                    grid_value.SelectAll();
                    grid_value.Focus();
                }
            }
        }

        private void DeleteProjectList_OnClosed(object sender, EventArgs e)
        {
            // Closing the window clears its DataContext through Dispose.
            Dispose();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (_iOTagViewModel != null)
            {
                // Matches whenever the combobox is shown, including for a string like "true",
                // so the user's selection is the value written.
                if (combobox.Visibility == Visibility.Visible)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case.
                    Value = Convert.ToBoolean(combobox.Text);
                }
                else
                {
                    try
                    {
                        // A failed conversion keeps the dialog open so the text can be corrected.
                        Value = Convert.ChangeType(grid_value.Text, _iOTagViewModel.DataType);
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception(exception);
                        return;
                    }
                }
            }
            else if (_tag != null)
            {
                if (combobox.Visibility == Visibility.Visible)
                {
                    Value = Convert.ToBoolean(combobox.Text);
                }
                else
                {
                    try
                    {
                        // The ITag path stores the text as a string, with no conversion to a data
                        // type.
                        Value = grid_value.Text;
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception(exception);
                    }
                }
            }
            // True once a branch finishes with a value.
            this.DialogResult = true;
        }

        public void Dispose()
        {
            // Clears DataContext so the window no longer refers to its bound data.
            this.DataContext = null;
        }
    }
}
