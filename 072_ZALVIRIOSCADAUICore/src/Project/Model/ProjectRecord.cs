/*
 * Bindable record of one project: name, creation and modification times as text, folder path,
 * description and a visibility flag. It is marked Serializable. JsonIgnore keeps IsVisibility out
 * of Json.NET output, so deserialized records start with it false. Every setter raises property
 * change notification.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.UICommon;
using System;

namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    [Serializable]
    public class ProjectRecord : NotifyPropertyChanged
	{
	    private string _name;
	    public string Name
	    {
	        get { return _name; }
	        set
	        {
	            // Null, empty or unchanged names are ignored, yet notification still fires, so
	            // bindings re-read the kept name after a rejected rename.
	            if (value != _name && !string.IsNullOrEmpty(value))
	            {
	                _name = value;
                }
                OnPropertyChanged("Name");
            }
	    }
	    /// <summary>
	    /// Times are held as plain strings with no format checks.
	    /// </summary>
	    private string _createTime;
	    public string CreateTime
	    {
	        get { return _createTime; }
	        set
	        {
	            _createTime = value;
	            OnPropertyChanged("CreateTime");
	        }
	    }
	    private string _modifyTime;
	    public string ModifyTime
	    {
	        get { return _modifyTime; }
	        set
	        {
	            _modifyTime = value;
	            OnPropertyChanged("ModifyTime");
	        }
	    }
	    private string _projectPath;
	    public string ProjectPath
	    {
	        get { return _projectPath; }
	        set
	        {
	            _projectPath = value;
	            OnPropertyChanged("ProjectPath");
	        }
	    }

	    private string _description;
	    public string Description
	    {
	        get { return _description; }
	        set
	        {
	            _description = value;
	            OnPropertyChanged("Description");
	        }
	    }

       

	    private bool _isVisibility;
	    /// <summary>
	    /// View-only state, excluded from JSON so it is not persisted with the record.
	    /// </summary>
	    [JsonIgnore]
        public bool IsVisibility
	    {
	        get { return _isVisibility; }
	        set
	        {
	            _isVisibility = value;
	            OnPropertyChanged("IsVisibility");
	        }
	    }
	}
}
