/*
 * Holds fixed names: data-source and data-type identifiers, folder names that Helper uses to build
 * paths, and URL request prefixes for images and views.
 */
using System;

namespace ZALVIRIO.SCADA.WebSocket.Common
{
    public sealed class NameHelper
    {


        internal const String MELLARIA_DATA_SOURCE = "mellaria";
        internal const String TAG_DATA_TYPE = "tag";
        internal const String ALARM_DATA_TYPE = "alarm";
        internal const String SYSTEM_EVENT_DATA_TYPE = "systemevent";

        public static string ViewsDir => "Views";

        public static string RootDir => "HMI";

        public static string RunDir => "Runtime";

        public static string ImagesDir => "Images";

        /// <summary>
        /// Request paths start with a slash, unlike the folder names above.
        /// </summary>
        public static string Img_RequestPath => "/images";

        public static string Views_RequestPath => "/views";
    }
}
