/*
 * Edits a JSON message format by loading string fields from a JsonFormat model and writing them
 * back to it. The constructor stores the given IFormat and loads it straight away. If the model is
 * not a JsonFormat, LoadModel puts a new default JsonFormat in its place, so SaveModel has a
 * JsonFormat to write to. The two symbols are edited as strings and turned into single chars only
 * on save, while the Format text passes through unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class JsonFormatViewModel : BaseViewModel,ISymbolViewModel
    {
        public JsonFormatViewModel(IFormat iFormat)
        {
            Model = iFormat;
            LoadModel();
        }
        public override void LoadModel()
        {
            var jsonFormat = Model as JsonFormat;
            if (jsonFormat != null)
            {
                // Each symbol is a char on the model and is shown here as a one-character string.
                VariableSymbol = jsonFormat.VariableSymbol.ToString();
                KeyValueSymbol = jsonFormat.KeyValueSymbol.ToString();
                Format = jsonFormat.Format;
                return;
            }

            // A null model or any other format type is replaced, and the new default JsonFormat's
            // values fill the fields.
            JsonFormat encodeFormat = new JsonFormat();
            Model = encodeFormat;
            VariableSymbol =encodeFormat .VariableSymbol.ToString();
            KeyValueSymbol = encodeFormat.KeyValueSymbol.ToString();
            Format = encodeFormat.Format;
        }

        public override void SaveModel()
        {
            var jsonFormat = Model as JsonFormat;
            if (jsonFormat != null)
            {
                // Convert.ToChar on a string needs exactly one character. Null, empty or longer
                // text throws, and fields assigned above the failing line stay written.
                jsonFormat.VariableSymbol = Convert.ToChar(VariableSymbol);
                jsonFormat.KeyValueSymbol = Convert.ToChar(KeyValueSymbol);
                jsonFormat.Format = Format;
                // Saving stamps the format as Json, the type the format editor opens it with.
                jsonFormat.FormatType = FormatType.Json;
            }
        }
        /// <summary>
        /// Each of the three setters raises a change notice only when the value differs from the
        /// stored one.
        /// </summary>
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
        /// <summary>
        /// A plain auto-property: LoadModel and SaveModel do not touch it, and it raises no change
        /// notice.
        /// </summary>
        public string MessageSplitSymbol { get; set; }
    }
}
