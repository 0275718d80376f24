using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.SMT
{
    /// <summary>
    /// 一块板的生产数据
    /// </summary>
    public class BaseSMTBoard
    {
        /// <summary>
        /// MES设备ID
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// 板条码
        /// </summary>
        public string Barcode { get; set; }
    }

    /// <summary>
    /// 贴片机的板数据
    /// </summary>
    public class SMTBoardData : BaseSMTBoard
    {
    }

    /// <summary>
    /// SPI/AOI检测的板数据
    /// </summary>
    public class AOIBoardData : BaseSMTBoard
    {
        /// <summary>
        /// 各检测项（含本地图片）
        /// </summary>
        public List<PartDetectionInfo> PartDetectionInfos { get; set; } = new List<PartDetectionInfo>();

        /// <summary>
        /// 上传后的图片
        /// </summary>
        public List<ImageInfo> ImageInfos { get; set; } = new List<ImageInfo>();
    }

    /// <summary>
    /// 一个检测项的图片
    /// </summary>
    public class PartDetectionInfo
    {
        public string ImageFileName { get; set; }

        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// 图片上传结果，ImageIndex从1起
    /// </summary>
    public class ImageInfo
    {
        public string ImageFileName { get; set; }

        public int ImageIndex { get; set; }

        public string ImageUrl { get; set; }

        public bool UpLoadResutl { get; set; }
    }
}
