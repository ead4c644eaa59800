/*
 * Lets the runtime find WebView2 assemblies in a chosen folder, not only in the application
 * directory. Initialize checks the folder, stores it in a static field and hooks
 * AppDomain.AssemblyResolve once. The handler then serves later failed loads of WebView2
 * assemblies from that folder.
 */
using TalteNex.Basics.logger;
using System;
using System.IO;
using System.Reflection;

namespace TalteNex.Basics.webview;

public static class WebView2AssemblyLoader
{
    private static string _libraryPath;
    public static bool IsInitialized = false;
    /// <summary>
    /// Initializes the WebView2 assembly loader with the specified library path
    /// </summary>
    /// <param name="libraryPath">The path where WebView2 assemblies are located</param>
    public static void Initialize(string libraryPath)
    {
        // Only the first successful call counts. Later calls return here even with another path,
        // so the folder cannot be changed afterwards; a call that throws leaves IsInitialized
        // false.
        if (IsInitialized)
            return;
        if (string.IsNullOrWhiteSpace(libraryPath))
        {
            LogHelper.LogError("WebView2AssemblyLoader", "Initialize", "Library path must not be null or empty. libraryPath", "Package-P.B.");
            throw new ArgumentException("Library path must not be null or empty.", nameof(libraryPath));
            
        }

        if (!Directory.Exists(libraryPath))
        {
            LogHelper.LogError("WebView2AssemblyLoader", "Initialize", "The specified library path does not exist: " + libraryPath, "Package-P.B.");
            throw new DirectoryNotFoundException($"The specified library path does not exist: {libraryPath}");
        }

        _libraryPath = libraryPath;

        AppDomain.CurrentDomain.AssemblyResolve += ResolveWebView2Assembly;

        IsInitialized = true;
    }

    private static Assembly ResolveWebView2Assembly(object sender, ResolveEventArgs args)
    {
        if (_libraryPath == null)
            return null;

        // Failed loads of other assemblies fall through with null, so the runtime or other
        // handlers deal with them.
        if (args.Name.StartsWith("Microsoft.Web.WebView2", StringComparison.OrdinalIgnoreCase))
        {
            // The display name, e.g. Microsoft.Web.WebView2.Wpf, Version=x, Culture=neutral,
            // reduces to its simple name, giving Microsoft.Web.WebView2.Wpf.dll.
            string assemblyFileName = new AssemblyName(args.Name).Name + ".dll";
            string filePath = Path.Combine(_libraryPath, assemblyFileName);
            if (File.Exists(filePath))
            {
                return Assembly.LoadFrom(filePath);
            }
        }

        return null;
    }
}
