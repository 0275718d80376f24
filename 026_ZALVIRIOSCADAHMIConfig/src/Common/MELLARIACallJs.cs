/*
 * Host-side commands for the drawing page, each sent through the page's global dispatcher with a
 * command name. Clearing, setting content, loading the tree, setting document data and notifying
 * save-all use ExecuteScriptAsync and do not wait for the page. GetContent and GetCurContent use
 * EvaluateScriptAsync and block on the task, so they return the page's answer as a string, or null
 * when the script gives no value. All calls use the single browser passed to the constructor.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    /// <summary>
    /// Calls the page's global mellariaInvoke with the command name as its first argument.
    /// </summary>
    public class MELLARIACallJs
    {
        private const string MELLARIAInvoke = "mellariaInvoke";

        private ChromiumWebBrowser _webBrowser;

        public MELLARIACallJs(ChromiumWebBrowser webBrowser)
        {
            _webBrowser = webBrowser;
        }

        /// <summary>
        /// 清空绘图界面
        /// </summary>
        public void Clear()
        {
            _webBrowser.ExecuteScriptAsync(MELLARIAInvoke, "clear");
        }

        /// <summary>
        /// 设置绘图界面的内容
        /// </summary>
        public void SetContent(string content,string viewName,string fullName)
        {
            _webBrowser.ExecuteScriptAsync(MELLARIAInvoke, "setContent", content, viewName, fullName);
        }

        public void SetLoadTree(string content)
        {
            _webBrowser.ExecuteScriptAsync(MELLARIAInvoke, "setLoadTree", content);
        }

        /// <summary>
        /// 设置绘图界面的文档数据
        /// </summary>
        /// <param name="docInfo"></param>
        public void SetDocInfo(object docInfo)
        {
            _webBrowser.ExecuteScriptAsync(MELLARIAInvoke, "setDocInfo", docInfo);
        }

        /// <summary>
        /// 获取绘图界面的内容
        /// </summary>
        /// <returns></returns>
        public string GetContent()
        {
            // .Result blocks the calling thread until the page replies. The inner Result is the
            // script's return value, and null becomes a null string.
            object content = _webBrowser.EvaluateScriptAsync(MELLARIAInvoke, "getContent").Result.Result;
            return content?.ToString();
        }

        public string GetCurContent()
        {
            object content = _webBrowser.EvaluateScriptAsync(MELLARIAInvoke, "getCurContent").Result.Result;
            return content?.ToString();
        }

        public void NotifySaveAll()
        {
            _webBrowser.ExecuteScriptAsync(MELLARIAInvoke, "notifySaveAll");
        }
    }
}
