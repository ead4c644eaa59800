/*
 * Hosts a WebViewPage in a window and points its WebView2 control either at dist/index.html next
 * to the assembly or at a given URL, chosen by whether the URL is null. Setup happens in OnLoaded,
 * after the window exists, and both paths keep browser data in a WebViewUserData folder beside the
 * assembly. WindowDimensions supplies the starting size and its limits.
 */
using TalteNex.Basics.webview.communication;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace TalteNex.Basics.webview;

/// <summary>
/// The defaults set each minimum equal to its maximum, so a window built from them is fixed at 400
/// by 1800.
/// </summary>
public class WindowDimensions
{
    public int MinWidth = 400;
    public int MaxWidth = 400;
    public int MinHeight = 1800;
    public int MaxHeight = 1800;

    public override string ToString()
    {
        return $"MinWidth: {MinWidth}, \nMaxWidth: {MaxWidth}, \nMinHeight: {MinHeight}, \nMaxHeight: {MaxHeight}";
    }
}

// host class for the layout of the WebView
public partial class WebViewMain : Window
{
    /// <summary>
    /// Both paths are resolved from the executing assembly's folder, not from the working
    /// directory.
    /// </summary>
    private string pathWebViewUserData = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WebViewUserData\\");
    private string pathLocalDist = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "dist\\index.html");
    public WebViewPage page;
    private string url;

    public WebViewMain(WindowDimensions dimensions, CommunicationCentral communicationCentral, string url = null, bool enableDevTools = false)
    {
        InitializeComponent();
        this.url = url;
        page = new WebViewPage(communicationCentral);

        Loaded += OnLoaded;
        page.webView.ContentLoading += WebView_ContentLoading;

        Content = page;

        SetWindowDimensions(dimensions);

        // Dev tools can only be toggled after the core exists. The flag is applied when
        // initialization reports success and is ignored otherwise.
        page.webView.CoreWebView2InitializationCompleted += (sender, e) =>
        {
            if (e.IsSuccess)
                page.webView.CoreWebView2.Settings.AreDevToolsEnabled = enableDevTools;
        };
    }
    public void SetIcon(string path)
    {
        this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
    }
    private void SetWindowDimensions(WindowDimensions dimensions)
    {
        // A null argument falls back to the defaults above.
        if (dimensions == null)
            dimensions = new WindowDimensions();

        MinWidth = dimensions.MinWidth;
        MaxWidth = dimensions.MaxWidth;
        MinHeight = dimensions.MinHeight;
        MaxHeight = dimensions.MaxHeight;
        // The window opens at its minimum size.
        Width = MinWidth;
        Height = MinHeight;
    }
    public void CenterWindowOnScreen()
    {
        // Get the current screen where the window is located
        var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

        // Calculate the center of that screen, its pixels taken in device-independent units
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
        // Working-area pixels are divided by the DPI scale to get WPF units. For example, 2880
        // pixels at scale 1.5 give 1920, and a 400-wide window on a screen starting at 0 then gets
        // Left = 960 - 200 = 760.
        double screenWidth = screen.WorkingArea.Width / dpi.DpiScaleX;
        double screenHeight = screen.WorkingArea.Height / dpi.DpiScaleY;
        double windowWidth = this.Width;
        double windowHeight = this.Height;

        this.Left = screen.WorkingArea.Left / dpi.DpiScaleX + (screenWidth / 2) - (windowWidth / 2);
        this.Top = screen.WorkingArea.Top / dpi.DpiScaleY + (screenHeight / 2) - (windowHeight / 2);
    }
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A null URL means the local dist build; any other value is loaded as a web address.
        if (url == null)
            await InitializeSettingsForLocalDist();
        else
            InitializeSettingsWeb();
    }
    private void WebView_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
    {
        Debug.WriteLine("Content is loading");
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        Debug.WriteLine("Window is closing.");
    }
    private async Task InitializeSettingsForLocalDist()
    {
        // The core is created first with an explicit environment so the chosen data folder is
        // used. Setting Source before that would start initialization with default settings.
        await InitializeCoreWebView2Async(page.webView, pathWebViewUserData);
        page.webView.Source = new Uri(pathLocalDist);
    }

    private async Task InitializeCoreWebView2Async(WebView2 wv, string userDataFolder = null)
    {

        CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();
        // When no folder is given, the code shows the temp path in a message box and then uses a
        // folder named after the assembly under that path.
        if (string.IsNullOrEmpty(userDataFolder))
        {
            MessageBox.Show(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name);
            userDataFolder = Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name);
        }
        CoreWebView2Environment cwv2Environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);

        await wv.EnsureCoreWebView2Async(cwv2Environment);
    }

    private void InitializeSettingsWeb()
    {
        // CreationProperties must be set before Source, because assigning Source starts
        // initialization with whatever properties are present at that moment.
        page.webView.CreationProperties.UserDataFolder = this.pathWebViewUserData;
        page.webView.Source = new Uri(url);
    }
}
