/*
 * Holds where a log source is found and the account used to reach it. Each of the three text
 * properties raises PropertyChanged on every assignment, so bound views follow edits through
 * INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 文件位置及访问账号（本地路径或文件服务器地址）
    /// </summary>
    public class FileConfig : INotifyPropertyChanged
    {
        private string _logLocation;
        private string _userName;
        private string _password;

        public event PropertyChangedEventHandler PropertyChanged;

        public string LogLocation
        {
            get { return _logLocation; }
            // Raised even when the new value equals the old one; the property name is supplied by
            // CallerMemberName.
            set { _logLocation = value; OnPropertyChanged(); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged(); }
        }

        public string Password
        {
            get { return _password; }
            // Stored as given, with no encoding applied here.
            set { _password = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// 可选的位置类型
        /// </summary>
        public List<PathType> PathTypeCollection { get; set; } = new List<PathType> { PathType.FilePath, PathType.FolderPath, PathType.FileServerPath };

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event is null when nothing has subscribed, so the null-conditional call then
            // does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 位置类型
    /// </summary>
    public enum PathType
    {
        FilePath,
        FolderPath,
        FileServerPath
    }
}
