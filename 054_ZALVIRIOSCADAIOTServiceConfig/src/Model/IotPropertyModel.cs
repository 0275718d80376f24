namespace ZALVIRIO.SCADA.IOTServiceConfig.Model
{
    /// <summary>
    /// One row of the mapping from a plant variable to a cloud entity property; every field is a
    /// string, and none is checked for null or empty.
    /// </summary>
    public class IotPropertyModel
    {
        /// <summary>
        /// log变量名
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// log变量参数描述
        /// </summary>
        public string TagDesc { get; set; }

        /// <summary>
        /// 云平台实体名
        /// </summary>
        public string IOTEntityName { get; set; }

        /// <summary>
        /// 云平台实体ID
        /// </summary>
        public string IOTEntityID { get; set; }

        /// <summary>
        /// 云平台属性名称
        /// </summary>
        public string IOTEntityPropertyName { get; set; }

        /// <summary>
        /// 云平台属性ID
        /// </summary>
        public string IOTEntityPropertyId { get; set; }

        /// <summary>
        /// 上传设置
        /// </summary>
        public string UploadSet { get; set; }
    }
}
