/*
 * Edits a file-type MES resource. It loads a FileResource into bindable properties, writes them
 * back, summarizes them for display and clears them on delete. The constructor sets the resource
 * type, attaches the model and calls LoadModel. SaveModel copies the properties back onto the same
 * Model object, and UpdataConfigDisplay rebuilds ConfigDisplay from the path and user name.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class FileResourceViewModel : MesResourceBaseItemViewModel
    {
        public FileResourceViewModel(FileResource item)
        {
            // A null argument becomes an empty FileResource, so Model is set after construction,
            // and LoadModel skips copying because that resource's Name is empty.
            if (item == null)
            {
                item = new FileResource();
            }
            ResourceType = "File";
            MesResourceType = MesResourceType.File;
            Model = item;
            LoadModel();

        }

        private string _filePath;
        public string FilePath
        {
            get
            {
                return _filePath;
            }

            set
            {
                if (_filePath != value)
                {
                    // Changes to FilePath and PathType both set IsModify, including the changes
                    // LoadModel makes while copying from the model.
                    _filePath = value;
                    IsModify = true;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        private PathType _pathType;

        public PathType PathType
        {
            get { return _pathType; }
            set
            {
                if (_pathType != value)
                {
                    _pathType = value;
                    IsModify = true;
                    OnPropertyChanged("PathType");
                }
            }
        }

        public override void LoadModel()
        {
            if (Model == null)
            {
                return;
            }
            var item = Model as FileResource;
            // Copies only from a resource with a non-empty Name; an unnamed one leaves the current
            // values, but the display summary is still rebuilt.
            if (!string.IsNullOrEmpty(item.Name))
            {
                Name = item.Name;
                FilePath = item.FilePath;
                Password = item.Password;
                UserName = item.UserName;
                Description = item.Description;
                ContainTitle = item.ContainTitle;
                PathType = item.PathType;
                MesResourceType = item.MesResourceType;
            }
            UpdataConfigDisplay();
        }

        public override void SaveModel()
        {
            var item = Model as FileResource;
            if (item == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Assignment failures are logged and not rethrown, so fields set before the failure
            // stay on the model.
            try
            {
                item.Name = Name;
                item.FilePath = FilePath;
                item.Password = Password;
                item.UserName = UserName;
                item.Description = Description;
                item.ContainTitle = ContainTitle;
                item.MesResourceType = MesResourceType;
                item.PathType = PathType;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        internal override void UpdataConfigDisplay()
        {
            var display = string.Empty;
            // Empty parts are skipped. For example, FilePath "D:\log.csv" and UserName "op" give
            // "D:\log.csv;op;", and both empty give "".
            if (!string.IsNullOrEmpty(FilePath))
            {
                display += $"{FilePath};";
            }
            if (!string.IsNullOrEmpty(UserName))
            {
                display += $"{UserName};";
            }
            ConfigDisplay = display;
        }

        protected override object DeleteConfig(object[] paremeters)
        {
            // Only a FileResource model is cleared; for anything else it logs and returns null
            // without calling the base delete.
            if (!(Model is FileResource item))
            {
                Logger.Info("Model is Null");
                return null;
            }
            FilePath = string.Empty;
            Password = string.Empty;
            UserName = string.Empty;

            return base.DeleteConfig(paremeters);
        }
    }
}
