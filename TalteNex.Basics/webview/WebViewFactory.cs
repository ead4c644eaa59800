/*
 * Builds and owns one WebView window and its CommunicationCentral, keeping them in static fields
 * so endpoint code can resize, center or close the window without a reference to it. Callers set
 * WebView2AssemblyDirectoryPath, call Create, then call ShowDialog on an STA thread;
 * OpenWebBrowser does all of this on its own thread. Closing the window clears the stored window
 * and factory, so the next Create builds a fresh one. Route is shared state read by the Navigate
 * endpoint.
 */
using TalteNex.Basics.logger;
using TalteNex.Basics.webview.communication;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using TalteNex.Basics.dtos;
using System.IO;

namespace TalteNex.Basics.webview
{
    /// <summary>
    /// LOCAL_DIST loads the bundled dist page from disk; HTTPS loads the route passed to Create as
    /// a URL.
    /// </summary>
    public enum TargetUI
    {
        LOCAL_DIST,
        HTTPS
    }

    //  class to switch the ui depending on dev or production (directly from compiled dist folder or from server route)
    public class WebViewFactory
    {
        /// <summary>
        /// Shared with the static helpers below. It is null before the first Create and again once
        /// the window closes.
        /// </summary>
        private static WebViewMain WebViewWindow;
        private static WebViewFactory factory = null;

        public CommunicationCentral CommunicationCentral;
        public static string WebView2AssemblyDirectoryPath;
        /// <summary>
        /// Holds the last route passed to Create, which the Navigate endpoint returns to the page;
        /// Delete sets it to null.
        /// </summary>
        public static string Route = "/";
        //  constructor to switch the ui depending on dev or production (directly from compiled dist folder or from server route)
        private WebViewFactory(string title, string route, TargetUI targetUI, WindowDimensions dimensions = null, bool enableDevTools = false)
        {
            // Only the path field is checked here. The loader is then initialized from it, and
            // that call throws if the folder is blank or missing.
            if (WebView2AssemblyDirectoryPath == null)
            {
                LogHelper.LogError("WebViewFactory", "Private Controller", "WebView2AssemblyLoader is not initialized. Please call WebView2AssemblyLoader.Initialize() before using WebViewFactory.", "Package-P.B.");
                throw new Exception("WebView2AssemblyLoader is not initialized. Please call WebView2AssemblyLoader.Initialize() before using WebViewFactory.");
            }
            // Runs before the window is built, so WebView2 types used by the window can be
            // resolved from that folder. The loader ignores repeated calls.
            WebView2AssemblyLoader.Initialize(WebView2AssemblyDirectoryPath);

            CommunicationCentral = new CommunicationCentral();

            // Only HTTPS passes the route on as the URL; a null URL makes WebViewMain load the
            // local dist page.
            WebViewWindow = targetUI switch
            {
                TargetUI.LOCAL_DIST => new WebViewMain(dimensions, CommunicationCentral, null, enableDevTools),
                TargetUI.HTTPS => new WebViewMain(dimensions, CommunicationCentral, route, enableDevTools),
                _ => new WebViewMain(dimensions, CommunicationCentral, null, enableDevTools),
            };

            WebViewWindow.Closing += Window_Closing;
            WebViewWindow.Title = title;
            Route = route;
            WebViewWindow.ResizeMode = ResizeMode.CanResize;
        }

        public static WebViewFactory Create(string title, string route, TargetUI targetUI, WindowDimensions dimensions = null, bool enableDevTools = false)
        {
            // Arguments are ignored while a factory exists, so a second Create returns the first
            // window unchanged.
            if (factory == null)
                factory = new WebViewFactory(title, route, targetUI, dimensions, enableDevTools);

            return factory;
        }

        public static void SetWindowDimensions(WindowDimensionDto dto)
        {
            WebViewWindow.Width = dto.Width;
            WebViewWindow.Height = dto.Height;
            WebViewWindow.MinWidth = dto.MinWidth;
            WebViewWindow.MaxWidth = dto.MaxWidth;
            WebViewWindow.MinHeight = dto.MinHeight;
            WebViewWindow.MaxHeight = dto.MaxHeight;
        }

        public static void CenterWindow()
        {
            WebViewWindow.CenterWindowOnScreen();
        }

        /// <summary>
        /// Clears the factory and Route but leaves the window reference in place.
        /// </summary>
        public static void Delete()
        {
            factory = null;
            Route = null;
        }

        private void SetWindowConfigs()
        {
            WebViewWindow.WindowState = WindowState.Normal;
            WebViewWindow.Focus();

            CommunicationCentral.ListEndpoints();
        }

        public void ShowDialog()
        {
            SetWindowConfigs();

            // Topmost is set before ShowDialog, which blocks until the window closes.
            WebViewWindow.Topmost = true;
            WebViewWindow.ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing both lets the next Create build a new window, because a closed window
            // cannot be shown again.
            WebViewWindow = null;
            factory = null;

            LogHelper.LogInfo(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "WebView is closing.\n", "Package-P.B.");
        }
        public static void OpenWebBrowser(string url, TalteNex.Basics.dtos.WindowDimensionDto dimensions = null)
        {
            // The dialog runs on a new STA thread, which WPF windows need. Join blocks the caller
            // until the window closes.
            Thread thread = new Thread(() =>
            {
                // The url becomes the route, so it is also the value that Navigate reports.
                WebViewFactory factory = TalteNex.Basics.webview.WebViewFactory.Create("WebBrowser", url, TalteNex.Basics.webview.TargetUI.HTTPS);
                if (dimensions != null)
                    WebViewFactory.SetWindowDimensions(dimensions);
                factory.ShowDialog();
            })
            { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
        public static void CloseWindow()
        {
            if (WebViewWindow != null)
                WebViewWindow.Close();
        }
    }
}
