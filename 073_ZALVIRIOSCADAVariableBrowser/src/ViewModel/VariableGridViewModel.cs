/*
 * Holds what a variable grid needs: connection and tree paths, a column-to-property map, the row
 * source, value converters and filter criteria. It sends filter requests out through the public
 * filter delegate, which the owner assigns; while that delegate is null, setting IsFilter or
 * SearchName only stores the value. IsFilter triggers the delegate only on a false-to-true change
 * with a non-empty FilterProper, while SearchName triggers it on every assignment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections;
namespace ZALVIRIO.SCADA.VariableBrowser.ViewModel
{
    public class VariableGridViewModel
    {
        public VariableGridViewModel(string connectPath,string itemTreeFath)
        {
            this.ConnectPath = connectPath;
            this.ItemTreePath = itemTreeFath;
       }
        #region Property
        public string ConnectPath
        {
            get;
            set;
        }

        public Dictionary<string, string> ColAndProperty
        {
            get;
            set;
        }
        public System.Collections.IEnumerable Source
        {
            get;
            set;
        }
        public string FilterProper
        {
            get;
            set;
        }

        public List<string> ButtonFilterProperValues
        {
            get;
            set;
        }

        public string DisPlayName
        {
            get;
            set;
        }

        public Dictionary<string, IValueConverter> TextConverters
        {
            get;
            set;
        }

        /// <summary>
        /// Callback signature that receives the property to filter on, the accepted values for it
        /// and the current search text.
        /// </summary>
        public delegate void Filter(string filterProperName, List<string> filterProperValues, string searchName = "");
        public string ItemTreePath;

        private bool _isFilter = false;
        public bool IsFilter
        {
            get { return _isFilter; }
            set
            {
                if (_isFilter != value)
                {
                    _isFilter = value;
                    // Turning filtering off, or on while FilterProper is empty, only records the
                    // flag and runs no callback; the value list is passed as it stands, so it is
                    // null if never assigned.
                    if (value && !String.IsNullOrEmpty(this.FilterProper))
                    {
                        filter?.Invoke(this.FilterProper, this.ButtonFilterProperValues, this.SearchName);
                    }
                }
            }
        }


        /// <summary>
        /// Starts empty rather than null, matching the delegate's default searchName.
        /// </summary>
        private string _searchName = "";
        public string SearchName
        {
            get 
            {
                return this._searchName; 
            }
            set
            {
                if(this._searchName!=value)
                { 
                    this._searchName = value;
                }
                // Runs even when the text is unchanged and regardless of IsFilter or FilterProper,
                // so setting the same text twice calls the delegate twice, and FilterProper can
                // reach it as null.
                filter?.Invoke(this.FilterProper, this.ButtonFilterProperValues, this.SearchName);

            }
        }
        /// <summary>
        /// Invoked with ?. so an unassigned delegate is simply skipped.
        /// </summary>
        public Filter filter;
        #endregion
    }
}
