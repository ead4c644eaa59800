/*
 * Launches the browser executable at a fixed path with one quoted URL argument, then brings its
 * window forward. Double quotes inside the URL become %22 so they cannot end the quoted argument
 * early. A null URL starts the browser with no arguments.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalteNex.Basics.http;
// helper class for starting a web browser instance
public static class BrowserHelper
{
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    public static void OpenBrowser(string url)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe",
            Arguments = url == null ? null : "\"" + url.Replace("\"", "%22") + "\"",
            UseShellExecute = true
        };

        using var process = Process.Start(startInfo);

        // Gives the new process a second to create its main window. MainWindowHandle stays zero
        // until that window exists, and the restore step is skipped if it is still zero.
        Thread.Sleep(1000);

        if (process != null)
        {
            IntPtr hWnd = process.MainWindowHandle;
            if (hWnd != IntPtr.Zero)
            {
                ShowWindow(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
            }
        }
    }
}
