/*
 * Holds working copies of three separator symbols taken from an ISymbolViewModel. LoadModel copies
 * them in at construction, the setters keep each one a single character distinct from the other
 * two, and SaveModel copies them back.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    public class SymbolViewModel : BaseViewModel
    {
        public SymbolViewModel(ISymbolViewModel viewModel)
        {
            Source = viewModel;
            LoadModel();
        }
        private string _messageSplitSymbol;//消息分割符
        [DisplayName(displayName: "消息分割符")]
        public string MessageSplitSymbol
        {
            get { return _messageSplitSymbol; }
            set
            {
                // A value is accepted only if it is one character and differs from both other
                // symbols. Anything else, including null or empty, is dropped with no change
                // notification.
                if (value != _messageSplitSymbol&&Check(value)&&value!=VariableSymbol && value != KeyValueSymbol)
                {
                    _messageSplitSymbol = value;
                    OnPropertyChanged(nameof(MessageSplitSymbol));
                }
            }
        }
        private string _keyValueSymbol;//分割符
        [DisplayName(displayName: "键值对分割符")]
        public string KeyValueSymbol
        {
            get { return _keyValueSymbol; }
            set
            {
                if (value != _keyValueSymbol && Check(value) && value != VariableSymbol&&value!=MessageSplitSymbol)
                {
                    _keyValueSymbol = value;
                    OnPropertyChanged(nameof(KeyValueSymbol));
                }
            }
        }

        private string _variableSymbol;//分割符
        [DisplayName(displayName: "变量标识符")]
        public string VariableSymbol
        {
            get { return _variableSymbol; }
            set
            {
                if (value != _variableSymbol && Check(value) && value != KeyValueSymbol && value != MessageSplitSymbol)
                {
                    _variableSymbol = value;
                    OnPropertyChanged(nameof(VariableSymbol));
                }
            }
        }

        public ISymbolViewModel Source { get; set; }
        /// <summary>
        /// Order matters because each setter compares against the symbols already set. With source
        /// values ',', ',' and ':', MessageSplitSymbol takes ',', VariableSymbol is rejected as a
        /// duplicate and stays null, and KeyValueSymbol takes ':'.
        /// </summary>
        public override void LoadModel()
        {
            MessageSplitSymbol = Source.MessageSplitSymbol;
            VariableSymbol = Source.VariableSymbol;
            KeyValueSymbol = Source.KeyValueSymbol;
        }

        public override void SaveModel()
        {
            // Every field is copied back, so a symbol rejected during load is written to the
            // source as null.
            Source.KeyValueSymbol = KeyValueSymbol;
            Source.MessageSplitSymbol = MessageSplitSymbol;
            Source.VariableSymbol = VariableSymbol;
        }

        private bool Check(string str)
        {
            // char.TryParse succeeds only for a non-null string of exactly one character, so "ab"
            // and "" both fail.
            return char.TryParse(str, out char a);
        }
    }
}
