using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.Common.Object
{
    /// <summary>
    /// 对象模型基类
    /// </summary>
    public class BaseObject : IBaseObject, IRefObject
    {
        private string _classType;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string Description { get; set; }

        public long Identity { get; set; }

        /// <summary>
        /// Defaults to the short class name, as the tag type checks expect ("BoolTag").
        /// </summary>
        public virtual string ClassType
        {
            get { return _classType ?? GetType().Name; }
            set { _classType = value; }
        }

        /// <summary>
        /// Not saved: the tree sets it again when it is rebuilt.
        /// </summary>
        [JsonIgnore]
        public IBaseObject Parent { get; set; }

        /// <summary>
        /// The parent's full name and this name joined with a dot; the name alone at the top.
        /// </summary>
        [JsonIgnore]
        public virtual string FullName
        {
            get { return Parent == null ? Name : Parent.FullName + "." + Name; }
        }

        public virtual object GetPropertyValue(string propertyName)
        {
            var property = GetType().GetProperties().FirstOrDefault(p => p.Name == propertyName && p.GetIndexParameters().Length == 0);
            return property?.GetValue(this);
        }

        public IBaseObject ModuleRoot()
        {
            IBaseObject root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            return root;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
