/*
 * Plain data holders for a picture gallery. GalleryPic carries one picture's SVG content and
 * images, plus new group and picture names. GalleryInfo, GalleryGroupInfo and GalleryPicInfo
 * describe a source zip as groups that each list pictures.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class GalleryPic
    {
        public const string InternalName = "content.svg";
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public Dictionary<string, string> Images { get; set; }

        public string NewGroupName { get; set; }
        public string NewName { get; set; }
    }

    public class GalleryInfo
    {
        /// <summary>
        /// Groups starts as an empty list, so callers can add groups straight away. Pics in
        /// GalleryGroupInfo is set up the same way, but GalleryPicInfo.Images is not.
        /// </summary>
        public GalleryInfo()
        {
            Groups = new List<GalleryGroupInfo>();
        }
        public string SourceZipFile { get; set; }
        public List<GalleryGroupInfo> Groups { get; set; }
    }
    public class GalleryGroupInfo
    {
        public GalleryGroupInfo()
        {
            Pics = new List<GalleryPicInfo>();
        }
        public string Name { get; set; }
        public List<GalleryPicInfo> Pics { get; set; }
    }
    public class GalleryPicInfo
    {
        public string Name { get; set; }
        public string Src { get; set; }
        public List<string> Images { get; set; }
    }
}
