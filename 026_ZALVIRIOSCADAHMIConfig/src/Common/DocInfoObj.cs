namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    /// <summary>
    /// Document data sent to the editor through SetDocInfo.
    /// </summary>
    public class DocInfoObj
    {
        /// <summary>
        /// 该参数暂时无效
        /// </summary>
        public string FileFullName { get; set; }

        /// <summary>
        /// 绘图界面控件的name属性值，通常为文件的名字不含后缀
        /// </summary>
        public string Container { get; set; }

    }
}
