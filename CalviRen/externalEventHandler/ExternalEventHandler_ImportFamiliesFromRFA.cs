/*
 * Revit external event handler that loads each .rfa file under the fittings folder next to the
 * assembly into the active document. Files whose name matches a family already in the document are
 * skipped, and all loads share one transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_ImportFamiliesFromRFA : IExternalEventHandler
    {
        public void Execute(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            string fittingsDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PathReferences.FITTINGS);
            // Existing family names are collected once before loading. A file counts as loaded
            // when its name without the extension equals a family name, e.g. "Tray 60.rfa" matches
            // family "Tray 60".
            HashSet<string> loadedFamilies = new HashSet<string>(new FilteredElementCollector(doc).OfClass(typeof(Family)).Select(family => family.Name));

            using (Transaction t = new Transaction(doc))
            {
                t.Start("import GARSATRO families");
                // Subfolders are searched as well. The name set is not updated inside the loop. If
                // the folder is missing, Directory.GetFiles throws after the transaction has
                // started.
                foreach (string familyFile in Directory.GetFiles(fittingsDirectory, "*.rfa", SearchOption.AllDirectories))
                {
                    if (loadedFamilies.Contains(Path.GetFileNameWithoutExtension(familyFile))) continue;
                    doc.LoadFamily(familyFile, out Family family);
                }
                t.Commit();
            }
        }

        public string GetName()
        {
            return "ExternalEventHandler_ImportFamiliesFromRFA";
        }
    }
}
