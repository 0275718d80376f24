/*
 * Contract for a view that edits an IFormat model of a given FormatType: it inserts symbols,
 * properties and tag paths into the format text, replaces strings, checks and saves.
 */
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    public interface IFormatView
    {
        FormatType FormatType { get; set; }

        IFormat Model { get; set; }

        ISymbolViewModel SymbolViewModel { get; set; }

        bool Save();

        void InsertSymbol(string str);

        void InsertProperty(string str);

        void InsertTagPath(string path, string propertyName);

        void Init();

        void UpdateString(string oldString, string newString);

        bool Check();
    }
}
