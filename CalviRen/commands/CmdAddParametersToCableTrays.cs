/*
 * Revit external command that attaches a fixed set of 20 shared parameters to the Cable Tray
 * category of the active document. It builds the parameter specs (display name, data type, fixed
 * GUID) and works out where the shared parameter definition file should live. It then hands the
 * specs, the single category and that path to ParameterIO, which performs the import.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using CalviRen.internationalization;
using CalviRen.math;
using CalviRen.sharedParameter;
using CalviRen.sharedParameter.interfaces;
using CalviRen.utils;

namespace CalviRen.commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute, so any model change has to
    /// happen inside transactions opened by the code it calls.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdAddParametersToCableTrays : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Parameters to import
            List<ExternalParameter> cabTrayParams = new List<ExternalParameter>();
            // Each GUID is the identity of its shared parameter and must stay stable.
            // ExternalEventHandler_SetUpProject uses the same 20 GUIDs, taking only its display
            // names from DataDictionary instead.
            cabTrayParams.Add(new ExternalParameter("Article", CommonTypes.Text, Guid.Parse("ebb9ebac-a56c-4a8f-9050-1423919c76b7")));
            cabTrayParams.Add(new ExternalParameter("Cross section area", CommonTypes.Area, Guid.Parse("fcf74e4e-a8d6-4631-b86e-0e2988db6a63")));
            cabTrayParams.Add(new ExternalParameter("Distributed load control cable", CommonTypes.LinearForce, Guid.Parse("7bcdb2e5-1bbb-435e-9232-d6dffe0850aa")));
            cabTrayParams.Add(new ExternalParameter("Distributed load power cable", CommonTypes.LinearForce, Guid.Parse("3edc9fc3-5340-43e3-8231-03d000ee32fe")));
            cabTrayParams.Add(new ExternalParameter("Product Manufacturer", CommonTypes.Text, Guid.Parse("005a88c3-2111-47cc-b394-0c9fc0c19116")));
            cabTrayParams.Add(new ExternalParameter("Material thickness", CommonTypes.Length, Guid.Parse("444ff3a4-7a43-4533-b540-20d55879430c")));
            cabTrayParams.Add(new ExternalParameter("Maximum length", CommonTypes.Length, Guid.Parse("4667c864-4c91-4e01-b3ad-a2e3487236cc")));
            cabTrayParams.Add(new ExternalParameter("Maximum load", CommonTypes.Force, Guid.Parse("109c3eb2-cbc3-43ce-ac60-bf366ff2c8c2")));
            cabTrayParams.Add(new ExternalParameter("Product category", CommonTypes.Text, Guid.Parse("b44c1b9b-ff65-4a59-96f7-3fc81a4073c1")));
            cabTrayParams.Add(new ExternalParameter("Product description", CommonTypes.Text, Guid.Parse("14c7a740-e294-4e32-ae3b-94d5918e8361")));
            cabTrayParams.Add(new ExternalParameter("Product material", CommonTypes.Text, Guid.Parse("78a208dd-50ed-4a95-8bff-d3516eb7b5e2")));
            cabTrayParams.Add(new ExternalParameter("Product material description", CommonTypes.Text, Guid.Parse("44299dee-4ba4-45a8-abbf-5956cf03b799")));
            cabTrayParams.Add(new ExternalParameter("Product note", CommonTypes.Text, Guid.Parse("f4137b43-61de-48f5-a5d6-4cb02f54e6e2")));
            cabTrayParams.Add(new ExternalParameter("Product type", CommonTypes.Text, Guid.Parse("f0bf4e37-a332-4a30-ac42-3684a8eb219e")));
            cabTrayParams.Add(new ExternalParameter("Weight", CommonTypes.Mass, Guid.Parse("047cf9ba-3c0f-4bc0-a5b5-b7825cde442b")));
            cabTrayParams.Add(new ExternalParameter("Height", CommonTypes.Length, Guid.Parse("45a1c922-ce85-47f7-8e9b-dae4719e2b95")));
            cabTrayParams.Add(new ExternalParameter("Width", CommonTypes.Length, Guid.Parse("fa44781c-2f95-48f5-b4e1-772a532598f2")));
            cabTrayParams.Add(new ExternalParameter("Image URL", CommonTypes.URL, Guid.Parse("0a6652a6-abb0-4f39-959b-bff09b885267")));
            cabTrayParams.Add(new ExternalParameter("Data sheet URL", CommonTypes.URL, Guid.Parse("004f8e2e-c833-4e79-a9ea-e2896e0045e5")));
            cabTrayParams.Add(new ExternalParameter("Assembling instructions URL", CommonTypes.URL, Guid.Parse("62c319c8-de4b-496e-bd85-836d3862415b")));

            // Shared Parameter Definition File
            string[] fileNameStrings = doc.PathName.Split('\\');
            // The last backslash-separated segment is the file name, and cutting it off the end
            // leaves the folder with its trailing backslash. For example, C:\Projects\a.rvt gives
            // a.rvt and C:\Projects\.
            string fileName = fileNameStrings[fileNameStrings.Length - 1];
            string path = doc.PathName.Remove(doc.PathName.Length - fileName.Length, fileName.Length);
            // An unsaved document has an empty PathName, so the split yields one empty segment,
            // nothing is removed and the path stays empty; the definition file then goes to the
            // temp folder.
            if (string.IsNullOrEmpty(path)) path = Path.GetTempPath();
            string filePath = path + @"\KTS_SharedParameters.txt";

            string languageType = "English";

            ICollection<Category> cats = new List<Category>();
            cats.Add(Category.GetCategory(doc, BuiltInCategory.OST_CableTray));

            // ParameterIO receives the document, specs and categories up front;
            // AddParametersToCategories then uses the language name and the definition file path
            // for the import.
            IParameterIO parIO = new ParameterIO(doc, cabTrayParams, cats);
            parIO.AddParametersToCategories(languageType, filePath);

            // Success is reported once the import returns; an exception thrown by ParameterIO is
            // not caught here and leaves Execute.
            return Result.Succeeded;
        }
    }
}
