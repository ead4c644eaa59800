// Example host: does Revit's part, and no more, for the add-in on the Revit API stand-in (stubs/RevitAPI).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        // Usage: RevitHost.exe <project.rvt> [command class name ...]
        public static int Main(string[] args)
        {
            string hostDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Only direct AddIn children of the manifest root are read; both loops below pick
            // their entries from this one array by the Type attribute.
            XElement[] addIns = XDocument.Load(Path.Combine(hostDirectory, "CalviRen_UI.addin")).Root.Elements("AddIn").ToArray();
            Application app = new Application();
            // The add-in applications and the commands share this one Application, so handlers
            // hooked in OnStartup also hear about the document opened below.
            UIApplication uiApp = new UIApplication(app);

            // Applications start before any document opens, so a DocumentOpened handler they
            // register runs for the project opened next.
            foreach (XElement addIn in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
            {
                try
                {
                    IExternalApplication application = (IExternalApplication)Create(hostDirectory, addIn);
                    Console.WriteLine($"Application {addIn.Element("FullClassName").Value}: {application.OnStartup(new UIControlledApplication(app))}");
                }
                catch (Exception e)
                {
                    // A failing application is reported and skipped. GetBaseException reaches past
                    // the TargetInvocationException that Activator wraps around a constructor that
                    // throws.
                    Console.WriteLine($"Application {addIn.Element("FullClassName").Value} could not be loaded: {e.GetBaseException().Message}");
                }
            }

            // Revit gives documents Windows paths; OpenDocumentFile raises DocumentOpened
            Document doc = uiApp.OpenAndActivateDocument(Path.GetFullPath(args[0]).Replace('/', '\\')).Document;
            Console.WriteLine($"Opened {doc.PathName}");

            foreach (string commandName in args.Skip(1))
            {
                // Matching is by suffix, so the first Command entry in manifest order whose class
                // name ends with the argument wins; if nothing matches, First throws.
                XElement addIn = addIns.First(a => (string)a.Attribute("Type") == "Command" && a.Element("FullClassName").Value.EndsWith(commandName));
                string message = "";
                Result result = ((IExternalCommand)Create(hostDirectory, addIn)).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine($"Command {addIn.Element("FullClassName").Value}: {result} {message}");
            }
            // This runs after every command, so external events the commands raised are handled
            // here, before the model is listed.
            Console.WriteLine($"External events run: {ExternalEvent.RunPending(uiApp)}");

            // Element types are listed first, then all other elements.
            foreach (Element element in new FilteredElementCollector(doc).WhereElementIsElementType().Concat(new FilteredElementCollector(doc).WhereElementIsNotElementType()))
            {
                Console.WriteLine($"{element.Category?.Name} '{element.Name}' ({element.Id.IntegerValue})");
                foreach (Parameter parameter in element.Parameters)
                    Console.WriteLine($"    {parameter.Definition.Name} = {(parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString())}");
            }

            // Revit stays open after a command: the work a command starts in the background (CmdApiTest's family sync) gets time to end
            if (args.Length > 1)
                System.Threading.Thread.Sleep(3000);
            // Returns 0 whatever the commands returned.
            return 0;
        }

        private static object Create(string hostDirectory, XElement addIn)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(hostDirectory, addIn.Element("Assembly").Value));
            // GetType with throwOnError true throws when the class is absent, and CreateInstance
            // needs a public parameterless constructor.
            return Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName").Value, true));
        }
    }
}
