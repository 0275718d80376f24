using System;
using System.IO;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.Common.Repository
{
    /// <summary>
    /// 以 JSON 文件保存的模型
    /// </summary>
    public class JsonRepository
    {
        private readonly bool _isIgnoreEmptyVal;

        public JsonRepository(string fileName)
            : this(fileName, null)
        {
        }

        /// <summary>
        /// With isIgnoreEmptyVal, null properties are left out of the file.
        /// </summary>
        public JsonRepository(string fileName, object model, bool isIgnoreEmptyVal = true)
        {
            FileName = fileName;
            Model = model;
            _isIgnoreEmptyVal = isIgnoreEmptyVal;
        }

        public string FileName { get; }

        public object Model { get; set; }

        /// <summary>
        /// Reads the file as the given type. A missing file, or one that does not read as that
        /// type, leaves Model null.
        /// </summary>
        public void Load(Type modelType)
        {
            Model = null;
            if (!File.Exists(FileName))
            {
                return;
            }
            try
            {
                Model = JsonConvert.DeserializeObject(File.ReadAllText(FileName), modelType);
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
            }
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            Directory.CreateDirectory(dir);
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = _isIgnoreEmptyVal ? NullValueHandling.Ignore : NullValueHandling.Include
            };
            File.WriteAllText(FileName, JsonConvert.SerializeObject(Model, Formatting.Indented, settings));
        }
    }
}
