/*
 * External event handler that prepares the active project for cable tray product data. It first
 * makes sure basket and ladder cable tray types with fittings exist, loading them from a backup
 * family next to the add-in assembly when either is missing. Only then does it check the ladder
 * type for the productCode parameter. When that parameter is absent, it imports the 20 cable tray
 * shared parameters and creates the LastDataSync project information parameter, seeding it with
 * the current UTC time if it has no value.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using CalviRen.internationalization;
using System.Collections.Generic;
using CalviRen.utils;
using System.IO;
using Autodesk.Revit.DB.Electrical;
using CalviRen.math;
using CalviRen.sharedParameter.interfaces;
using CalviRen.sharedParameter;
using Autodesk.Revit.ApplicationServices;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_SetUpProject : IExternalEventHandler
    {
        public void Execute(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            // The types must exist before AddParameterToProject runs, because its check reads a
            // parameter from the ladder type.
            CreateNewDefaultCableTrayType(doc);
            AddParameterToProject(doc);
        }

        public string GetName()
        {
            return "ExternalEventHandler_SetUpProject";
        }

        /// <summary>
        /// Adds the parameters, then creates the LastDataSync project information parameter. Its
        /// value is written only while empty, so running setup again keeps an earlier sync time.
        /// The stored text follows the current culture's date format because DateTime.ToString() is
        /// used.
        /// </summary>
        private void AddParameterToProject(Document doc)
        {
            // ImportIsRequired is true when the ladder type already carries productCode, so this
            // returns early and the import runs only when that parameter is missing.
            if (ImportIsRequired(doc)) return;

            List<ExternalParameter> extPars = CreateCableTrayParameterList();

            string languageType = "English";
            ICollection<Category> categories = ChooseCategories(doc);
            IParameterIO parIO = new ParameterIO(doc, extPars, categories);
            // Unlike CmdAddParametersToCableTrays, this uses GALNEREL_SharedParameters.txt and the
            // categories found by scanning the document's category map.
            parIO.AddParametersToCategories(languageType, GetPathOfDefinitionFile(doc, "GALNEREL_SharedParameters.txt"));

            // Create LastDataSync ProjectInfo Parameter
            ProjectInfoService.CreateProjectInfoParameter(doc, "LastDataSync");

            // Add default target date projectinfo parameter value
            if (string.IsNullOrEmpty(ProjectInfoService.GetDocumentMetadata(doc, "LastDataSync")))
                ProjectInfoService.SetDocumentMetadata(doc, "LastDataSync", DateTime.UtcNow.ToString(), ParameterIO.ParameterValueType.STRING);
        }

        /// <summary>
        /// Display names come from DataDictionary in US English, while the GUIDs match those in
        /// CmdAddParametersToCableTrays, so both routes bind the same shared parameters even if the
        /// names differ.
        /// </summary>
        private List<ExternalParameter> CreateCableTrayParameterList()
        {
            List<ExternalParameter> extPars = new List<ExternalParameter>();
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productCode", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("ebb9ebac-a56c-4a8f-9050-1423919c76b7")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("crossSectionArea", LanguageType.English_USA), CommonTypes.Area, Guid.Parse("fcf74e4e-a8d6-4631-b86e-0e2988db6a63")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("distributedLoadControlCable", LanguageType.English_USA), CommonTypes.LinearForce, Guid.Parse("7bcdb2e5-1bbb-435e-9232-d6dffe0850aa")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("distributedLoadPowerCable", LanguageType.English_USA), CommonTypes.LinearForce, Guid.Parse("3edc9fc3-5340-43e3-8231-03d000ee32fe")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productManufacturer", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("005a88c3-2111-47cc-b394-0c9fc0c19116")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("materialThickness", LanguageType.English_USA), CommonTypes.Length, Guid.Parse("444ff3a4-7a43-4533-b540-20d55879430c")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("maximumLength", LanguageType.English_USA), CommonTypes.Length, Guid.Parse("4667c864-4c91-4e01-b3ad-a2e3487236cc")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("maximumLoad", LanguageType.English_USA), CommonTypes.Force, Guid.Parse("109c3eb2-cbc3-43ce-ac60-bf366ff2c8c2")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productCategory", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("b44c1b9b-ff65-4a59-96f7-3fc81a4073c1")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productDescription", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("14c7a740-e294-4e32-ae3b-94d5918e8361")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productMaterial", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("78a208dd-50ed-4a95-8bff-d3516eb7b5e2")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productMaterialDescription", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("44299dee-4ba4-45a8-abbf-5956cf03b799")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productNote", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("f4137b43-61de-48f5-a5d6-4cb02f54e6e2")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("productType", LanguageType.English_USA), CommonTypes.Text, Guid.Parse("f0bf4e37-a332-4a30-ac42-3684a8eb219e")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("weight", LanguageType.English_USA), CommonTypes.Mass, Guid.Parse("047cf9ba-3c0f-4bc0-a5b5-b7825cde442b")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("height", LanguageType.English_USA), CommonTypes.Length, Guid.Parse("45a1c922-ce85-47f7-8e9b-dae4719e2b95")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("width", LanguageType.English_USA), CommonTypes.Length, Guid.Parse("fa44781c-2f95-48f5-b4e1-772a532598f2")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("imageURL", LanguageType.English_USA), CommonTypes.URL, Guid.Parse("0a6652a6-abb0-4f39-959b-bff09b885267")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("dataSheetURL", LanguageType.English_USA), CommonTypes.URL, Guid.Parse("004f8e2e-c833-4e79-a9ea-e2896e0045e5")));
            extPars.Add(new ExternalParameter(DataDictionary.GetValue("assemblingInstructionsURL", LanguageType.English_USA), CommonTypes.URL, Guid.Parse("62c319c8-de4b-496e-bd85-836d3862415b")));

            return extPars;
        }

        private List<ExternalParameter> CreateProjectInfoParameterList()
        {
            List<ExternalParameter> extPars = new List<ExternalParameter>();
            extPars.Add(new ExternalParameter("LastDataSync", CommonTypes.Text, Guid.Parse("52996d13-d8c3-4811-bbbc-939e524737e7")));

            return extPars;
        }

        private bool ImportIsRequired(Document doc)
        {
            // Only the ladder type with fittings is checked; the basket type is not consulted.
            CableTrayType ladderType = RevitUtils.GetCableTrayType(doc, CableTrayShape.Ladder, isWithFittings: true);

            Parameter articleParameter = DataDictionary.GetTypeParameter(ladderType, "productCode");

            return (articleParameter != null);
        }

        private string GetPathOfDefinitionFile(Document doc, string defFileName)
        {
            // An unsaved document has no path, so the definition file goes to the temp folder.
            if (string.IsNullOrEmpty(doc.PathName)) return Path.Combine(Path.GetTempPath(), defFileName);
            string[] fileNameStrings = doc.PathName.Split('\\');
            string fileName = fileNameStrings[fileNameStrings.Length - 1];
            // Cutting off the last backslash segment keeps the folder with its trailing backslash,
            // so C:\Projects\a.rvt gives C:\Projects\GALNEREL_SharedParameters.txt.
            string path = doc.PathName.Remove(doc.PathName.Length - fileName.Length, fileName.Length);

            return path + defFileName;
        }

        /// <summary>
        /// Walks every category of the document and keeps those whose built-in category is Cable
        /// Trays, giving the list the import attaches parameters to.
        /// </summary>
        private ICollection<Category> ChooseCategories(Document doc)
        {

            CategoryNameMap catNameMap = doc.Settings.Categories;
            ICollection<Category> cats = new List<Category>();

            foreach (Category cat in catNameMap)
            {
                if (cat.BuiltInCategory == BuiltInCategory.OST_CableTray)
                {
                    cats.Add(cat);
                }
            }

            return cats;
        }

        private static void CreateNewDefaultCableTrayType(Document doc)
        {
            CableTrayType defaultType = RevitUtils.GetCableTrayType(doc, CableTrayShape.Basket, isWithFittings:true);
            CableTrayType ladderType = RevitUtils.GetCableTrayType(doc, CableTrayShape.Ladder, isWithFittings: true);
            // Nothing is loaded when both types already exist; a single missing type is enough to
            // trigger the copy.
            if (defaultType != null && ladderType != null)
                return;

            string backupFamilySource = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), PathReferences.BACKUP_LADDER);
            // Without the backup family file the method returns silently and the types stay
            // missing.
            if (!File.Exists(backupFamilySource))
                return;

            try
            {
                ICollection<ElementId> elementIdList = RevitUtils.CopyElementsFromSourceFile(doc, backupFamilySource, BuiltInCategory.OST_CableTray);
                if (elementIdList.Count == 0)
                    return;
                // The copied ids are deleted again straight after the copy; an empty result skips
                // the delete.
                RevitUtils.DeleteElements(doc, elementIdList);
            }
            catch (Exception)
            {
                // Any failure in the copy or delete is replaced by this message naming the backup
                // path; the original exception is not attached.
                throw new Exception("Could not load cable tray type template from source file.\n\nDoes following file exist?:\n\n" + backupFamilySource);
            }
        }
    }
}
