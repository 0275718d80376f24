namespace ZALVIRIO.SCADA.UICommon.Businesses
{
    /// <summary>
    /// 工程中需刷新的配置类别（其名称作为数据库配置界面的类别）
    /// </summary>
    public enum ProjectRefreshType
    {
        /// <summary>
        /// The member name is used as the category text, so renaming it changes what users see.
        /// </summary>
        Tag
    }
}
