/*
 * Drives the message format panel. It builds one editor view for each of Custom, Json and Xml, all
 * over the same IFormat, and stores them by the format type's name. Choosing a format type, a
 * symbol or a special field edits no text here. Each raises an event whose sender is the chosen
 * string, so a listener can switch views or insert text.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class FormatViewModel : BaseViewModel
    {
        /// <summary>
        /// Keys are FormatType names such as "Xml", the same strings that NameOfView sends with
        /// ViewsChangeEvent.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, IFormatView> ViewsDictionary;
        public event System.EventHandler ViewsChangeEvent;
        public event System.EventHandler SymbolChangeEvent;
        public event System.EventHandler PropertyChangeEvent;

        private FormatType _nameOfView;
        [System.ComponentModel.DisplayName("数  据  格  式 ")]
        [Required]
        public FormatType NameOfView
        {
            get { return _nameOfView; }
            set
            {
                _nameOfView = value;
                var handler = ViewsChangeEvent;
                // The sender is value.ToString(), so a listener can look the view up directly in
                // ViewsDictionary.
                handler?.Invoke(value.ToString(), new System.EventArgs());
                OnPropertyChanged("NameOfView");
            }
        }

        private string _symbol;
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                _symbol = value;
                var handler = SymbolChangeEvent;
                handler?.Invoke(value, new System.EventArgs());
                // The backing field is cleared after the event, so the bound control shows empty
                // and choosing the same symbol again still raises a change.
                _symbol = string.Empty;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// These are the field names offered for insertion; each selection through SpecialSymbol
        /// raises PropertyChangeEvent with the name as sender.
        /// </summary>
        private ObservableCollection<string> _specialList = new ObservableCollection<string>
        {
            "Key","Value","InitValue","QualityStamp","TimeStamp","MsTimeStamp","SecondTimeStamp"
        };

        public ObservableCollection<string> SpecialList
        {
            get { return _specialList; }
            set
            {
                _specialList = value;
                OnPropertyChanged("SpecialList");
            }
        }

        private ObservableCollection<string> _symbolList=new ObservableCollection<string>
        {
        };

        public ObservableCollection<string> SymbolList
        {
            get { return _symbolList; }
            set
            {
                _symbolList = value;
                OnPropertyChanged("SymbolList");
            }
        }

        private string _specialSymbol;
        public string SpecialSymbol
        {
            get { return _specialSymbol; }
            set
            {
                _specialSymbol = value;
                OnPropertyChanged("SpecialSymbol");
                OnSelectedChanged(value);
            }
        }

        private void OnSelectedChanged(string str)
        {
            if (PropertyChangeEvent == null) return;
            PropertyChangeEvent(str, new System.EventArgs());
        }

        public FormatViewModel(IFormat model)
        {
            Model = model;
            LoadModel();
        }

        public override void LoadModel()
        {
            var model = Model as IFormat;
            if (ViewsDictionary==null)
                ViewsDictionary = new System.Collections.Generic.Dictionary<string, IFormatView>();
            // Dictionary.Add throws on a duplicate key, so LoadModel can run only once per
            // instance. Each view model gets the same model object, and CustomFormatViewModel
            // swaps in its own instance when that object is not a CustomFormat.
            ViewsDictionary.Add(FormatType.Custom.ToString(), new CustomFormatConfigView(new CustomFormatViewModel(model)));
            ViewsDictionary.Add(FormatType.Json.ToString(), new JsonFormatConfigView(new JsonFormatViewModel(model)));
            ViewsDictionary.Add(FormatType.Xml.ToString(), new XmlConfigView(new XmlFormatViewModel(model)));
        }

        public override void SaveModel()
        {
            
        }
    }
}
