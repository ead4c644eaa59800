using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.internationalization;
using Newtonsoft.Json;
using Xunit;

// The add-in keeps its state in statics (Config, DataDictionary, M2M.AuthConfig): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalviRen.Tests
{
    /// <summary>Where the add-in's assemblies and its data folder lie, as Revit loads them.</summary>
    public static class AddIn
    {
        public static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Tests write into this folder (Settings.json, GARSATRO families), which is another reason
        /// they run one at a time.
        /// </summary>
        public static string DataPath(string name) => Path.Combine(Directory, "data", name);

        /// <summary>A new temporary folder, in the Windows form that Revit gives paths in (MONO_IOMAP maps it).</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calviren-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WindowsPath(string path) => path.Replace('/', '\\');
    }

    /// <summary>An empty project saved at a Windows-style path and active in a Revit UI, in the given language.</summary>
    public class Project
    {
        public readonly Application App = new Application();
        public readonly UIApplication UiApp;
        public readonly Document Doc;

        public Project(LanguageType language = LanguageType.English_USA)
        {
            // Both are set: the application language, and the static dictionary, which keeps the
            // language of the last Project created.
            App.Language = language;
            DataDictionary.InitializeLanguageDictionary(language);
            UiApp = new UIApplication(App);
            Doc = App.NewProjectDocument(UnitSystem.Metric);
            // Saved so the document has a path, from which tests take its folder.
            Doc.SaveAs(AddIn.WindowsPath(Path.Combine(AddIn.NewFolder(), "Project.rvt")));
            UiApp.ActiveUIDocument = new UIDocument(Doc);
        }
    }

    /// <summary>The GALNEREL backend stand-in on a free port, serving a data folder that the test writes; the add-in's
    /// data\Settings.json points at it.</summary>
    public sealed class Backend : IDisposable
    {
        public const string ClientId = "calviren-tests";
        public const string ClientSecret = "tests-secret";
        public readonly string DataFolder = AddIn.NewFolder();
        public readonly int Port;
        public string Url => $"http://127.0.0.1:{Port}";
        private readonly Process _process;

        public Backend(string clientSecretInSettings = ClientSecret)
        {
            // Binding to port 0 lets the system pick a free port. It is released at once so the
            // backend can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // An empty product list exists before any SetProducts call.
            File.WriteAllText(Path.Combine(DataFolder, "products.json"), "[]");
            // Overwrites the add-in's settings so it calls this backend. A test can pass a secret
            // here other than the one the backend accepts.
            File.WriteAllText(AddIn.DataPath("Settings.json"), JsonConvert.SerializeObject(new Settings { ApiHost = Url, ClientId = ClientId, ClientSecret = clientSecretInSettings, Scopes = "galnerel_product_data_read" }));

            _process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AddIn.Directory, "GalnerelBackend.exe")}\" {Port} \"{DataFolder}\" {ClientId} {ClientSecret}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the backend prints its first line, so no request is sent before it
            // listens. null means it exited first.
            string line = _process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
                throw new Exception("The backend stand-in did not start: " + line);
        }

        /// <summary>Writes the products file: each product with its last modification.</summary>
        public void SetProducts(params (string article, int width, DateTime lastModification)[] products)
        {
            var entries = new System.Collections.Generic.List<object>();
            foreach (var p in products)
                entries.Add(new { lastModification = p.lastModification, product = new { article = p.article, productCategory = "Cable ladder", productType = "RB 60", material = "S", height = 60, width = p.width, maxLength = 3000, thickness = 1.5, crossSectionArea = 50.0, distributedLoadControlCable = 1.2, distributedLoadPowerCable = 2.4, maximumLoad = 5.0, weight = 2.0, manufacturer = "GARSATRO", imageURL = "https://img.example/" + p.article + ".png" } });
            File.WriteAllText(Path.Combine(DataFolder, "products.json"), JsonConvert.SerializeObject(entries));
        }

        /// <summary>Writes a file into the backend's files folder, e.g. "RevitFamilies/2023/GARSATRO/RB 60-XXF_S.rfa".</summary>
        public string SetFile(string relativePath, string content)
        {
            string path = Path.Combine(DataFolder, "files", relativePath);
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // Waiting after the kill ensures the process has ended before the next test starts
            // another.
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
        }
    }
}
