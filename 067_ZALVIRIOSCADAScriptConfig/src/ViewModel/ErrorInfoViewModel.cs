/*
 * Turns one error message into a grid row that holds its line number and the message text with the
 * file-and-line prefix removed. The constructor gets the file and line through two regex helpers.
 * Each helper returns an empty string or zero when nothing matches or an exception is logged. The
 * constructor then strips the prefix in either of two forms.
 */
using System;
using System.Text.RegularExpressions;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ScriptConfig.ViewModel {
  public class ErrorInfoViewModel : BaseCustomDataGridRow {
    private string _description = null;
    private int    _row         = 0;
    public ErrorInfoViewModel(string error) {
      Name = string.Format("ABC{0}", GenerateUid.GenerateGuid());
      string file = GetFile(error);
      Row = GetRow(error);
      var Name1 = string.Format("File \"{0}\", line {1},", file, Row);
      var Name2 = string.Format("File \"{0}\", line {1}\r\n", file, Row);
      Description = error.Replace(Name1, "").Replace(Name2, "");
    }

    [CustomDatagridCol(ColumnType.String, "错误详情", "Description")]
    public string Description {
      get { return _description; }
      set {
        if (value != _description) {
          _description = value;
          OnPropertyChanged("Description");
        }
      }
    }

    [CustomDatagridCol(ColumnType.String, "行", "Row")]
    public int Row {
      get { return _row; }
      set {
        if (value != _row) {
          _row = value;
          OnPropertyChanged("Row");
        }
      }
    }

    private int GetRow(string error) {
      int result = 0;
      try {
        Regex regex = new Regex("line +\\d+");
        var match = regex.Matches(error);
        if (match != null && match.Count > 0) {
          // Splitting on a single space means "line  5" with two spaces gives an empty token, so
          // TryParse fails and Row stays 0.
          int.TryParse(match[0].Value?.Split(' ')[1], out result);
        }
      }

      catch (Exception exception) {
        Logger.Exception(exception);
      }
      return result;
    }

    private string GetFile(string error) {
      string result = string.Empty;
      try {
        // The greedy .* runs to the last quote in the message, so later quoted text becomes part
        // of the file name once all the quotes are stripped.
        Regex regex = new Regex("File \".*\"");
        var match = regex.Matches(error);
        if (match != null && match.Count > 0) {
          string value = match[0].Value;
          var regex1 = new Regex("\".*\"");
          result = regex1.Matches(value)[0].Value.Replace("\"", "");
        }
      }
      catch (Exception exception) {
        Logger.Exception(exception);
      }
      return result;
    }

    protected override bool CheckNameValid(string name) {
      return true;
    }
  }
}
