/*
 * Pairs the two directions of page communication for one editor view: page-to-host calls go to a
 * JsCallMELLARIA bound to the view, and host-to-page calls go through a MELLARIACallJs bound to
 * the browser.
 */
using ZALVIRIO.SCADA.HMIConfig.Common;
using ZALVIRIO.SCADA.HMIConfig.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Log;
using CefSharp.Wpf;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class HtmlBridge
    {
        public JsCallMELLARIA JsCallMELLARIA { get; set; }

        public MELLARIACallJs MELLARIACallJs { get; set; }

        public HtmlBridge(HMIConfigView hmiConfigView, ChromiumWebBrowser webBrowser)
        {
            JsCallMELLARIA = new JsCallMELLARIA(hmiConfigView);
            MELLARIACallJs = new MELLARIACallJs(webBrowser);
        }

        /// <summary>
        /// Only writes the received text to the trace log; nothing is returned to the page.
        /// </summary>
        public void webClick(string source)
        {
            Logger.Trace("Received: " + source);
        }

        /// <summary>
        /// Forwards to JsCallMELLARIA, which catches its own exceptions and returns null on failure.
        /// </summary>
        public object invokeMELLARIA(string methodName, object data0, object data1)
        {
            return JsCallMELLARIA.InvokeMELLARIA(methodName, data0, data1);
        }
    }
}
