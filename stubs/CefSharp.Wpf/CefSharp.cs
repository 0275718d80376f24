// Stand-in for CefSharp (CefSharp, CefSharp.Wpf): ChromiumWebBrowser keeps its address, context-menu
// handler and bound objects, but embeds no browser, so no page loads and no script runs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public enum CefMenuCommand
    {
    }

    [Flags]
    public enum CefEventFlags
    {
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>
        /// isAsync is ignored here; CefSharp uses it to bind the object's methods as async calls
        /// that return promises.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync)
        {
            if (_objects.ContainsKey(name))
                throw new ArgumentException("Object already bound: " + name, nameof(name));
            _objects.Add(name, objectToBind);
        }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Calls a page function by name; with no page behind the stand-in, nothing is called.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
        }

        /// <summary>
        /// Calls a page function by name and returns its result; the stand-in has no page, so the result is null.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            return Task.FromResult(new JavascriptResponse());
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null));

        private readonly IBrowser _browser = new NoBrowser();

        // Raised when a page has loaded, which never happens without a browser.
#pragma warning disable CS0067
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore CS0067

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// The handler is only stored here, whereas CefSharp calls it when the page's context menu
        /// opens.
        /// </summary>
        public IContextMenuHandler MenuHandler { get; set; }

        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IBrowser GetBrowser()
        {
            return _browser;
        }

        /// <summary>
        /// Opens nothing in this stub, unlike CefSharp, which opens a DevTools window.
        /// </summary>
        public void ShowDevTools()
        {
        }

        public void CloseDevTools()
        {
        }

        /// <summary>
        /// Shows nothing here, whereas CefSharp opens the page source.
        /// </summary>
        public void ViewSource()
        {
        }

        private sealed class NoBrowser : IBrowser
        {
            /// <summary>
            /// Does nothing in this stub, whereas CefSharp closes the browser.
            /// </summary>
            public void CloseBrowser(bool forceClose)
            {
            }
        }
    }
}
