/*
 * Runs the add-in's external event handlers and commands against a test Revit Project, then checks
 * what they leave in the document and on disk. SetUpProject copies in default tray types with
 * shared parameters. UpdateProducts writes product data into an article's type and trays and
 * selects the trays it changed. Other tests cover loading fitting families, copying a schedule
 * template, reacting to document changes, and binding shared parameters. The static
 * Config.ProductModel and the files added beside the add-in's data are put back in finally blocks,
 * so a failing assertion does not leave them changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using CalviRen.auth;
using CalviRen.commands;
using CalviRen.externalEventHandler;
using CalviRen.garsatroProductModel;
using CalviRen.internationalization;
using CalviRen.modeling.fittings;
using CalviRen.sharedParameter;
using Xunit;

namespace CalviRen.Tests
{
    public class RevitTests
    {
        static List<T> All<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        static CableTrayType Type(Document doc, string name) => All<CableTrayType>(doc).Single(t => t.Name == name);

        /// <summary>
        /// Backslashes become slashes before the directory is taken, so a Windows-style PathName
        /// still yields its folder where only / separates paths.
        /// </summary>
        static string Folder(Document doc) => Path.GetDirectoryName(doc.PathName.Replace('\\', '/'));

        /// <summary>
        /// Reads a value by data dictionary key, in internal units: a type through its type
        /// parameter, anything else cast to a CableTray and read through its instance parameter.
        /// </summary>
        static double Value(Element e, string key) => e is CableTrayType t ? DataDictionary.GetTypeParameter(t, key).AsDouble() : DataDictionary.GetInstanceParameter((CableTray)e, key).AsDouble();

        /// <summary>
        /// A new project with the set-up handler already run, so the default types and their shared
        /// parameters exist.
        /// </summary>
        static Project SetUpProject(LanguageType language = LanguageType.English_USA)
        {
            var project = new Project(language);
            new ExternalEventHandler_SetUpProject().Execute(project.UiApp);
            return project;
        }

        [Fact]
        public void SetUpProject_CopiesTheDefaultTypes_AndGivesThemTheSharedParameters()
        {
            Project project = new Project();
            Document doc = project.Doc;
            // The user's own shared parameter file is set first, so the test can check that the
            // handler puts it back.
            string userFile = Path.Combine(Folder(doc), "user.txt");
            File.WriteAllText(userFile, "");
            project.App.SharedParametersFilename = userFile;
            new ExternalEventHandler_SetUpProject().Execute(project.UiApp);

            // Three default types, sorted by name for the comparison, and no trays come with them.
            Assert.Equal(new[] { "Basket", "Ladder", "Trough" }, All<CableTrayType>(doc).Select(t => t.Name).OrderBy(n => n));
            Assert.Empty(All<CableTray>(doc));
            foreach (CableTrayType type in All<CableTrayType>(doc))
            {
                // Each type has 20 shared parameters, matching the 20 keys checked in the last
                // test.
                Assert.Equal(20, type.Parameters.Cast<Parameter>().Count(p => p.IsShared));
                foreach (string key in new[] { "productCode", "productManufacturer", "crossSectionArea", "width", "assemblingInstructionsURL" })
                    Assert.True(type.LookupParameter(DataDictionary.GetValue(key))?.IsShared, key);
            }
            Assert.Equal(Guid.Parse("fa44781c-2f95-48f5-b4e1-772a532598f2"), Type(doc, "Ladder").LookupParameter("Width").GUID);
            string lastSync = doc.ProjectInformation.LookupParameter("LastDataSync").AsString();
            Assert.False(string.IsNullOrEmpty(lastSync));
            // The handler's definition file is gone and the user's file is set again.
            Assert.False(File.Exists(Path.Combine(Folder(doc), "GALNEREL_SharedParameters.txt")));
            Assert.Equal(userFile, project.App.SharedParametersFilename);

            // A second run adds no types and leaves LastDataSync unchanged.
            new ExternalEventHandler_SetUpProject().Execute(project.UiApp);
            Assert.Equal(3, All<CableTrayType>(doc).Count);
            Assert.Equal(lastSync, doc.ProjectInformation.LookupParameter("LastDataSync").AsString());

            // a project not saved yet: no definition file lands in the working directory
            File.Delete("ProjectInfo.txt");
            // An unsaved document has no folder, so a file written beside it would land in the
            // working directory. ProjectInfo.txt is deleted first so that its absence afterwards
            // means something.
            Document unsaved = project.App.NewProjectDocument(UnitSystem.Metric);
            project.UiApp.ActiveUIDocument = new UIDocument(unsaved);
            new ExternalEventHandler_SetUpProject().Execute(project.UiApp);
            Assert.NotNull(unsaved.ProjectInformation.LookupParameter("LastDataSync"));
            Assert.False(File.Exists("ProjectInfo.txt"));
        }

        [Theory]
        [InlineData(LanguageType.English_USA)]
        [InlineData(LanguageType.French)] // category names in another language than English or German
        public void UpdateProducts_WritesTheProductDataInInternalUnits_AndAdjustsAndSelectsDeviatingTrays(LanguageType language)
        {
            Project project = SetUpProject(language);
            Document doc = project.Doc;
            CableTrayType article;
            CableTray tray, other;
            // One tray of the article type RL 60-100 and one of plain Ladder.
            using (var t = new Transaction(doc, "prepare"))
            {
                t.Start();
                article = (CableTrayType)Type(doc, "Ladder").Duplicate("RL 60-100");
                ElementId level = All<Level>(doc)[0].Id;
                tray = CableTray.Create(doc, article.Id, new XYZ(0, 0, 0), new XYZ(10, 0, 0), level);
                other = CableTray.Create(doc, Type(doc, "Ladder").Id, new XYZ(0, 5, 0), new XYZ(10, 5, 0), level);
                t.Commit();
            }
            // Set to "old" so that a changed value shows the update ran.
            ProjectInfoService.SetDocumentMetadata(doc, "LastDataSync", "old", ParameterIO.ParameterValueType.STRING);

            // The model is swapped for a single product and restored in finally, since
            // Config.ProductModel is static.
            ICableTrayProductModel saved = Config.ProductModel;
            Config.ProductModel = new CableTrayProductModel
            {
                Collection = new CableTrayProductCollection { Products = { new CableTrayProduct { article = "RL 60-100", manufacturer = "GARSATRO", width = 100, height = 60, weight = 2.5, crossSectionArea = 50, thickness = 1.5 } } },
            };
            try { new ExternalEventHandler_UpdateProducts().Execute(project.UiApp); }
            finally { Config.ProductModel = saved; }

            // Product data is given in mm: width 100 becomes 100/304.8 feet and thickness 1.5
            // becomes 1.5/304.8. The area 50 is divided by 30.48 squared, which is cm² to ft².
            // Weight stays 2.5.
            Assert.Equal(100 / 304.8, Value(article, "width"), 9);
            Assert.Equal(1.5 / 304.8, Value(article, "materialThickness"), 9);
            Assert.Equal(2.5, Value(article, "weight"), 9);
            Assert.Equal(50 / (30.48 * 30.48), Value(article, "crossSectionArea"), 9);
            Assert.Equal("GARSATRO", DataDictionary.GetTypeParameter(article, "productManufacturer").AsString());
            // The article's tray takes the product width. The Ladder tray keeps 200 mm, and only
            // the tray that was changed ends up selected.
            Assert.Equal(100 / 304.8, Value(tray, "width"), 9);
            Assert.Equal(200 / 304.8, Value(other, "width"), 9);
            Assert.Equal(new[] { tray.Id }, project.UiApp.ActiveUIDocument.Selection.GetElementIds());
            Assert.NotEqual("old", doc.ProjectInformation.LookupParameter("LastDataSync").AsString());
        }

        [Fact]
        public void ImportFamilies_LoadsTheGarsatroFittingsOnce_SoTheTypeGetsItsFittings()
        {
            // The family files go into the add-in's data folder, one of them in a sub folder. They
            // are removed in finally, and the folder itself only if it did not exist before.
            string dir = AddIn.DataPath("GARSATRO");
            bool existed = Directory.Exists(dir);
            var files = new[] { "RB 60-XXF_S", "RGV 60F_S", "RR 60-XXF_S", "RK 60-XXF_S", "sub/RA 60-XXF_S" }.Select(f => Path.Combine(dir, f + ".rfa")).ToList();
            Project project = new Project();
            Document doc = project.Doc;
            var handler = new ExternalEventHandler_ImportFamiliesFromRFA();
            var relations = new CableTrayFittingRelations(doc);
            CableTrayType type;
            using (var t = new Transaction(doc, "type"))
            {
                t.Start();
                type = CableTrayType.Create(doc, "Ladder", CableTrayShape.Ladder, true);
                // Before any family is loaded, SetStaticFittingReferences returns false.
                Assert.False(relations.SetStaticFittingReferences(type));
                t.Commit();
            }
            try
            {
                foreach (string f in files)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(f));
                    // Text naming the Cable Tray Fittings category and a Standard symbol.
                    File.WriteAllText(f, "category: Cable Tray Fittings\nsymbol: Standard\n");
                }
                handler.Execute(project.UiApp);
                // Five families after the first run, so the one in sub was found too. Still five
                // after the second run, so families already loaded are not added again.
                Assert.Equal(5, All<Family>(doc).Count);
                handler.Execute(project.UiApp);
                Assert.Equal(5, All<Family>(doc).Count);
            }
            finally
            {
                files.ForEach(File.Delete);
                Directory.Delete(Path.Combine(dir, "sub"));
                if (!existed) Directory.Delete(dir);
            }

            using (var t = new Transaction(doc, "fittings"))
            {
                t.Start();
                // Now the type finds each of its fittings by family name.
                Assert.True(relations.SetStaticFittingReferences(type));
                t.Commit();
            }
            Assert.Equal(new[] { "RB 60-XXF_S", "RGV 60F_S", "RR 60-XXF_S", "RK 60-XXF_S", "RA 60-XXF_S" },
                new[] { type.Elbow, type.Union, type.Transition, type.Cross, type.Tee }.Select(s => s?.FamilyName));
        }

        [Fact]
        public void CreateSchedule_CopiesTheTemplateSchedule_OrNamesTheMissingFile()
        {
            Project project = new Project();
            string template = AddIn.DataPath("ScheduleTemplate.rvt");
            var handler = new ExternalEventHandler_CreateSchedule();

            // The template is moved aside to check that the error names the missing file. It is
            // moved back in finally, before the real run.
            File.Move(template, template + ".aside");
            try { Assert.Contains("ScheduleTemplate.rvt", Assert.Throws<Exception>(() => handler.Execute(project.UiApp)).Message); }
            finally { File.Move(template + ".aside", template); }
            handler.Execute(project.UiApp);
            Assert.Equal(new[] { "GARSATRO Schedule" }, All<ViewSchedule>(project.Doc).Select(s => s.Name));
        }

        [Fact]
        public void DocHasChanged_GivesChangedTraysTheWidthOfTheirType_AndTheLoopEnds()
        {
            Project project = new Project();
            string path = Path.Combine(AddIn.NewFolder(), "Model.rvt");
            // The type's Width of 0.328 differs from the tray's 0.5, and that difference is what
            // the handler corrects.
            File.WriteAllText(path, "{\"cableTrayTypes\":[{\"name\":\"RL 60-100\",\"parameters\":{\"Width\":0.328}}]," +
                "\"cableTrays\":[{\"type\":\"RL 60-100\",\"start\":[0,0,0],\"end\":[10,0,0],\"parameters\":{\"Width\":0.5}}]}");
            Document doc = project.UiApp.OpenAndActivateDocument(AddIn.WindowsPath(path)).Document;
            CableTray tray = All<CableTray>(doc).Single();
            int changes = 0;

            var handler = new ExternalEventHandler_DocHasChanged();
            ExternalEvent changed = ExternalEvent.Create(handler);
            // Each change re-queues the modified trays and raises the event again, so the test can
            // check that a second pass changes nothing.
            project.App.DocumentChanged += (s, e) =>
            {
                changes++;
                handler.AddedCableTrays(e.GetModifiedElementIds().Select(doc.GetElement).OfType<CableTray>().ToList());
                changed.Raise();
            };
            handler.AddedCableTrays(new List<CableTray> { tray });
            changed.Raise();

            // Two runs in all: the first sets Width and fires one DocumentChanged, and the second
            // changes nothing, so no further event follows.
            Assert.Equal(2, ExternalEvent.RunPending(project.UiApp));
            Assert.Equal(0.328, tray.LookupParameter("Width").AsDouble());
            Assert.Equal(1, changes);
        }

        static CableTrayType RunCmdAddParameters(Project project)
        {
            CableTrayType type;
            using (var t = new Transaction(project.Doc, "type"))
            {
                t.Start();
                type = CableTrayType.Create(project.Doc, "Ladder", CableTrayShape.Ladder, true);
                t.Commit();
            }
            string message = "";
            // Called with an empty message and an empty element set, and the command is expected
            // to report success.
            Assert.Equal(Result.Succeeded, new CmdAddParametersToCableTrays().Execute(new ExternalCommandData(project.UiApp), ref message, new ElementSet()));
            return type;
        }

        [Fact]
        public void CmdAddParametersToCableTrays_BindsItsParameters_RemovesItsFile_RestoresTheUsersFile()
        {
            Project project = new Project();
            string userFile = Path.Combine(Folder(project.Doc), "user.txt");
            File.WriteAllText(userFile, "");
            project.App.SharedParametersFilename = userFile;

            CableTrayType type = RunCmdAddParameters(project);
            foreach (string name in new[] { "Article", "Cross section area", "Width", "Assembling instructions URL" })
                Assert.True(type.LookupParameter(name)?.IsShared, name);
            // Cross section area is bound with the area data type.
            Assert.Equal(SpecTypeId.Area, type.LookupParameter("Cross section area").Definition.GetDataType());
            // The command's own definition file is removed and the user's file is set again.
            Assert.False(File.Exists(Path.Combine(Folder(project.Doc), "KTS_SharedParameters.txt")));
            Assert.Equal(userFile, project.App.SharedParametersFilename);
        }

        [Fact]
        public void CmdAddParametersToCableTrays_BindsTheNamesTheProductDataIsWrittenUnder()
        {
            CableTrayType type = RunCmdAddParameters(new Project());
            string[] keys = { "productCode", "crossSectionArea", "distributedLoadControlCable", "distributedLoadPowerCable", "productManufacturer", "materialThickness", "maximumLength",
                "maximumLoad", "productCategory", "productDescription", "productMaterial", "productMaterialDescription", "productNote", "productType", "weight", "height", "width",
                "imageURL", "dataSheetURL", "assemblingInstructionsURL" };
            // Collects the keys with no bound parameter, so a failure names them. An empty result
            // means every key resolves.
            Assert.Equal(new string[0], keys.Where(k => DataDictionary.GetTypeParameter(type, k) == null).ToArray());
        }
    }
}
