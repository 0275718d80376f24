/*
 * Edits an XmlFormat's variable symbol, key-value symbol and format text, holding the symbols as
 * strings for binding and converting them to and from single characters. If the model is not an
 * XmlFormat, LoadModel replaces it with a new default XmlFormat, so a later SaveModel writes into
 * that new instance. MessageSplitSymbol only satisfies ISymbolViewModel and is neither loaded nor
 * saved.
 */
using System;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class XmlFormatViewModel: BaseViewModel, ISymbolViewModel
    {
        public XmlFormatViewModel(IFormat iFormat)
        {
            Model = iFormat;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model is XmlFormat xmlFormat)
            {
                VariableSymbol = xmlFormat.VariableSymbol.ToString();
                KeyValueSymbol = xmlFormat.KeyValueSymbol.ToString();
                Format = xmlFormat.Format;
            }
            else
            {
                // The passed object is left unchanged; the edited format is the one now held in
                // Model.
                XmlFormat jsonFormat = new XmlFormat();
                Model = jsonFormat;
                VariableSymbol = jsonFormat.VariableSymbol.ToString();
                KeyValueSymbol = jsonFormat.KeyValueSymbol.ToString();
                Format = jsonFormat.Format;
            }
        }

        public override void SaveModel()
        {

            if (Model is XmlFormat xmlFormat)
            {
                // Convert.ToChar needs exactly one character: null throws ArgumentNullException
                // and empty or longer text throws FormatException, so each symbol must be a single
                // character before saving.
                xmlFormat.VariableSymbol = Convert.ToChar(VariableSymbol);
                xmlFormat.KeyValueSymbol = Convert.ToChar(KeyValueSymbol);
                xmlFormat.Format = Format;
                // FormatType is set to Xml on every save.
                xmlFormat.FormatType = FormatType.Xml;
            }
        }

        private string _keyValueSymbol;

        public string KeyValueSymbol
        {
            get => _keyValueSymbol;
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
            get => _variableSymbol;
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
            get => _format;
            set
            {
                if (value != _format)
                {
                    _format = value;
                    OnPropertyChanged("Format");
                }
            }
        }


        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public string MessageSplitSymbol { get; set; }
    }
}
