namespace ZALVIRIO.SCADA.UICommon.Controls.TabControlTabItems
{
    /// <summary>
    /// Commands for closing tabs relative to the tab that raised them: itself, the tabs on one
    /// side, all tabs, or all tabs except itself.
    /// </summary>
    public enum ChildCloseModel
    {
        /// <summary>
        /// 关闭自己
        /// </summary>
        CloseMe,
        /// <summary>
        /// 关闭左边的
        /// </summary>
        CloseLeft,
        /// <summary>
        /// 关闭右边的
        /// </summary>
        CloseRight,
        /// <summary>
        /// 关闭全部的
        /// </summary>
        CloseAll,
        /// <summary>
        /// 关闭除了自己的其他的所有
        /// </summary>
        CloseAllButMe
    }
}
