namespace ZALVIRIO.SCADA.RDDCConfig.Resources
{
    /// <summary>
    /// 冗余配置的校验提示
    /// </summary>
    public class Strings
    {
        public static string E13001 { get { return "{0}的取值范围为{1}~{2}"; } }

        public static string E13003 { get { return "{0}不能为空"; } }

        public static string E13010 { get { return "{0}的取值范围为{1}~{2}"; } }
    }
}
