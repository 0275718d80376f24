/*
 * Forwards gallery commands from the page to its own GalleryManager. Any exception is shown in the
 * workbench instead of being thrown to the browser, and null is returned.
 */
using System;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class JsCallMELLARIAAsync
    {
        private readonly GalleryManager _galleryManager;

        public JsCallMELLARIAAsync()
        {
            _galleryManager = new GalleryManager();
        }

        /// <summary>
        /// The URI becomes the prefix of each picture Src. If it is never set, the null prefix
        /// concatenates as empty, giving relative paths such as "gallery/...".
        /// </summary>
        public void SetUri(string uri)
        {
            _galleryManager.Uri = uri;
        }
        ///<summary>
        /// 在cef的线程上执行，可能会出现问题
        /// </summary>
        public object invokeMELLARIA(string methodName, object data0, object data1)
        {
            try
            {
                return _galleryManager.InvokeMELLARIA(methodName, data0, data1);
            }
            catch (Exception e)
            {
                ScadaWorkbenchManager.ShowException(e);
            }
            return null;
        }
    }
}
