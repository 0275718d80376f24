/*
 * Maps a CustomFormat template onto string properties for binding. Its three separator characters
 * are shown as strings and converted back with Convert.ToChar on save, while Format holds the
 * template text. If the supplied IFormat is not a CustomFormat, loading swaps in a fresh
 * CustomFormat with its defaults, so SaveModel has a CustomFormat to write to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.DataService.Templates;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class CustomFormatViewModel : BaseViewModel, ISymbolViewModel
    {
        public CustomFormatViewModel(IFormat iFormat)
        {
            Model = iFormat;
            LoadModel();
        }

        public override void LoadModel()
        {
            var customFormat = Model as CustomFormat;
            if (customFormat != null)
            {
                MessageSplitSymbol = customFormat.MessageSplitSymbol.ToString();
                VariableSymbol = customFormat.VariableSymbol.ToString();
                KeyValueSymbol = customFormat.KeyValueSymbol.ToString();
                Format = customFormat.Format;
            }
            else
            {
                // The caller's object is left as it was in this case; edits go into the new
                // instance, which is reachable through Model.
                var format = new CustomFormat();
                Model = format;
                MessageSplitSymbol = format.MessageSplitSymbol.ToString();
                VariableSymbol = format.VariableSymbol.ToString();
                KeyValueSymbol = format.KeyValueSymbol.ToString();
                Format = format.Format;
            }
        }

        public override void SaveModel()
        {
            var customFormat = Model as CustomFormat;
            if (customFormat != null)
            {
                // Convert.ToChar needs each symbol string to be exactly one character. An empty,
                // longer or null string throws here, and symbols assigned before it stay changed.
                customFormat.MessageSplitSymbol = Convert.ToChar(MessageSplitSymbol);
                customFormat.VariableSymbol = Convert.ToChar(VariableSymbol);
                customFormat.KeyValueSymbol = Convert.ToChar(KeyValueSymbol);
                customFormat.Format = Format;
                // FormatType is set to Custom on every save, whatever the model held before.
                customFormat.FormatType = FormatType.Custom;
            }
        }

        private string _messageSplitSymbol;
        public string MessageSplitSymbol
        {
            get { return _messageSplitSymbol; }
            set
            {
                if (value != _messageSplitSymbol)
                {
                    _messageSplitSymbol = value;
                    OnPropertyChanged("MessageSplitSymbol");
                }
            }
        }

        private string _keyValueSymbol;
        public string KeyValueSymbol
        {
            get { return _keyValueSymbol; }
            set
            {
                if (value != _keyValueSymbol)
                {
                    _keyValueSymbol = value;
                    OnPropertyChanged("KeyValueSymbol");
                }
            }
        }

        private string _variableSymbol;
        public string VariableSymbol
        {
            get { return _variableSymbol; }
            set
            {
                if (value != _variableSymbol)
                {
                    _variableSymbol = value;
                    OnPropertyChanged("VariableSymbol"); 
                }
            }
        }

        private string _format;
        public string Format
        {
            get { return _format; }
            set
            {
                if (value != _format)
                {
                    _format = value;
                    OnPropertyChanged("Format"); 
                }
            }
        }
    }
}
