using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// Visibility here refers to the related-objects area, not the whole view.
    /// </summary>
    public interface IReferenceView
    {
        /// <summary>
        /// ReferenceView中关联区域的显示属性
        /// </summary>
        Visibility Visibility { get; }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        void Display(params string[] fullPath);
       
    }
}
