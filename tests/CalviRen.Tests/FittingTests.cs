/*
 * Builds small Revit models from JSON, runs the cable tray splitter and fitting creators over
 * them, and checks which fitting families get placed and how many trays remain. Open writes the
 * shared type and family definitions plus the test's trays into a Model.rvt file and opens it. It
 * keeps the Project in a static field that TrayCount and the later tests read. Fit runs the steps
 * in a fixed order inside one transaction: split crossings, place crosses, split trays that end on
 * another, then place tees and end-to-end fittings. The last tests cover changing the type of
 * picked trays and making a type for a product article.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using CalviRen.garsatroProductModel;
using CalviRen.modeling;
using CalviRen.modeling.cableTrays;
using CalviRen.modeling.fittings;
using CalviRen.utils;
using Xunit;

namespace CalviRen.Tests
{
    public class FittingTests
    {
        /// <summary>
        /// The 60-series fitting families, keyed by fitting kind. Ladder and Ladder B share them,
        /// so trays of those two types differ in type but not in fittings.
        /// </summary>
        const string Fittings = "\"elbow\":\"RB 60-XXF_S\",\"union\":\"RGV 60F_S\",\"transition\":\"RR 60-XXF_S\",\"cross\":\"RK 60-XXF_S\",\"tee\":\"RA 60-XXF_S\"";

        /// <summary>
        /// Turns family names into JSON family entries, all in the Cable Tray Fittings category.
        /// </summary>
        static string Families(params string[] names) =>
            "\"families\":[" + string.Join(",", names.Select(n => "{\"name\":\"" + n + "\",\"category\":\"Cable Tray Fittings\"}")) + "]";

        /// <summary>
        /// JSON without its closing brace and its cableTrays list, which Open appends. Ladder has
        /// Article and a zero Width, Ladder B has only fittings, Bare has none, and RL 60-200 has
        /// only a 100-series elbow and a Width of 0.2.
        /// </summary>
        static readonly string Model = "{" + Families("RB 60-XXF_S", "RGV 60F_S", "RR 60-XXF_S", "RK 60-XXF_S", "RA 60-XXF_S", "RB 100-XXF_S") +
            ",\"cableTrayTypes\":[{\"name\":\"Ladder\"," + Fittings + ",\"parameters\":{\"Article\":\"\",\"Width\":0.0,\"Weight\":0.0}}," +
            "{\"name\":\"Ladder B\"," + Fittings + "},{\"name\":\"Bare\"},{\"name\":\"RL 60-200\",\"elbow\":\"RB 100-XXF_S\",\"parameters\":{\"Width\":0.2}}]";

        /// <summary>
        /// Replaced by each Open. TrayCount reads the active document through it, so it always
        /// refers to the model opened last.
        /// </summary>
        static Project project;

        static Document Open(string trays)
        {
            project = new Project();
            string path = Path.Combine(AddIn.NewFolder(), "Model.rvt");
            // The .rvt path gets JSON text: the fixed types and families, followed by the trays
            // passed in.
            File.WriteAllText(path, Model + ",\"cableTrays\":[" + trays + "]}");
            return project.UiApp.OpenAndActivateDocument(AddIn.WindowsPath(path)).Document;
        }

        /// <summary>
        /// A straight tray at height 0 from (x0, y0) to (x1, y1).
        /// </summary>
        static string Tray(string type, double x0, double y0, double x1, double y1) => $"{{\"type\":\"{type}\",\"start\":[{x0},{y0},0],\"end\":[{x1},{y1},0]}}";

        static List<T> All<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        /// <summary>
        /// Returns the family name of every family instance after fitting, in collector order.
        /// </summary>
        static List<string> Fit(params string[] trays)
        {
            Document doc = Open(string.Join(",", trays));
            var splitter = new CableTraySplitter(doc);
            using (var t = new Transaction(doc, "fittings"))
            {
                t.Start();
                // Crossings are split first, so the cross creator finds four tray ends at one
                // point. The split list, not the original trays, is passed on.
                List<CableTray> connect = splitter.SplitCrossingCableTrays(All<CableTray>(doc));
                new CrossFittingCreator(doc).CreateFittings(connect);
                // The perpendicular split's result replaces connect, so tees and end-to-end
                // fittings work on the pieces it made.
                connect = splitter.SplitPerpendicularCableTrays(connect);
                new TeeFittingCreator(doc).CreateFittings(connect);
                new EndToEndFittingCreator(doc).CreateFittings(connect);
                t.Commit();
            }
            return All<FamilyInstance>(doc).Select(f => f.Symbol.FamilyName).ToList();
        }

        static int TrayCount() => All<CableTray>(project.UiApp.ActiveUIDocument.Document).Count;

        [Fact]
        public void CrossingTrays_AreSplitIntoFour_AndGetACross()
        {
            // The trays cross at (3, 0). Both are cut there, which gives four trays around one
            // cross.
            Assert.Equal(new[] { "RK 60-XXF_S" }, Fit(Tray("Ladder", 0, 0, 10, 0), Tray("Ladder", 3, -4, 3, 6)));
            Assert.Equal(4, TrayCount());
        }

        [Fact]
        public void TrayEndingOnAnother_SplitsIt_AndGetsATee()
        {
            // The second tray starts on the first at (3, 0), so only the first is cut. That leaves
            // three trays and one tee.
            Assert.Equal(new[] { "RA 60-XXF_S" }, Fit(Tray("Ladder", 0, 0, 10, 0), Tray("Ladder", 3, 0, 3, 6)));
            Assert.Equal(3, TrayCount());
        }

        [Theory]
        [InlineData("Ladder", "Ladder", 20, 0, "RGV 60F_S")]
        [InlineData("Ladder", "Ladder B", 20, 0, "RR 60-XXF_S")]
        [InlineData("Ladder", "Ladder", 10, 10, "RB 60-XXF_S")]
        [InlineData("Bare", "Bare", 20, 0, null)]
        public void TraysMeetingEndToEnd_GetUnionTransitionOrElbow_WhereTheirTypeHasOne(string first, string second, double x, double y, string family)
        {
            // The second tray starts where the first ends, at (10, 0). Going on to (20, 0) it runs
            // straight: the same type gets a union and Ladder B a transition. Going to (10, 10) it
            // turns and gets an elbow. Bare has no fittings, so nothing is placed.
            Assert.Equal(family == null ? new string[0] : new[] { family }, Fit(Tray(first, 0, 0, 10, 0), Tray(second, 10, 0, x, y)));
            Assert.Equal(2, TrayCount());
        }

        [Fact]
        public void ChangeType_GivesPickedTraysTheNewType_AndItTheOldFittingsItLacks()
        {
            // Three parallel, separate trays, all of type Ladder.
            Document doc = Open(Tray("Ladder", 0, 0, 10, 0) + "," + Tray("Ladder", 0, 5, 10, 5) + "," + Tray("Ladder", 0, 9, 10, 9));
            List<CableTray> trays = All<CableTray>(doc);
            CableTrayType ladder = All<CableTrayType>(doc).Single(t => t.Name == "Ladder"), target = All<CableTrayType>(doc).Single(t => t.Name == "RL 60-200");

            // The queued picks mix a level in with two of the trays. Only the picked trays change,
            // and the third tray keeps Ladder.
            project.UiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Element[] { trays[0], All<Level>(doc)[0], trays[1] });
            new BehaviourChangeCableTrayType(project.UiApp, target).DesignCableTrays();

            Assert.Equal(new[] { target.Id, target.Id, ladder.Id }, trays.Select(t => t.GetTypeId()));
            // Changed trays read the target type's Width of 0.2. The unpicked tray still reads
            // 200/304.8, which is 200 mm in feet.
            Assert.Equal(new[] { 0.2, 0.2, 200 / 304.8 }, trays.Select(t => t.LookupParameter("Width").AsDouble()));
            Assert.Equal("RB 100-XXF_S", target.Elbow.FamilyName);
            // The target brought only its own elbow. It keeps that elbow and takes the tee, cross,
            // transition and union from the trays' old type.
            Assert.Equal(new[] { ladder.Tee.Id, ladder.Cross.Id, ladder.Transition.Id, ladder.Union.Id }, new[] { target.Tee.Id, target.Cross.Id, target.Transition.Id, target.Union.Id });
        }

        [Fact]
        public void TypeValidator_MakesTheArticleTypeFromATypeOfItsShape_AndFindsItAgain()
        {
            Document doc = Open("");
            // The width is given in mm.
            var product = new CableTrayProduct { article = "RL 60-300", revitType = "Ladder", width = 300, weight = 2.5 };

            // No type is named after the article, so one is made from a Ladder-shaped type and
            // given the article's name, Article value and width.
            CableTrayType type = new CableTrayTypeValidator(doc, product).GetCableTrayType();
            Assert.Equal("RL 60-300", type.Name);
            Assert.Equal(CableTrayShape.Ladder, type.ShapeType);
            // 300 mm is stored as 300/304.8 feet, about 0.984.
            Assert.Equal(300 / 304.8, type.LookupParameter("Width").AsDouble(), 9);
            Assert.Equal("RL 60-300", type.LookupParameter("Article").AsString());
            int types = All<CableTrayType>(doc).Count;

            // A second validator finds the existing type by name, and the unchanged count shows
            // that nothing new was made.
            Assert.Equal(type.Id, new CableTrayTypeValidator(doc, product).GetCableTrayType().Id);
            Assert.Equal(types, All<CableTrayType>(doc).Count);

            // the types made again, with one more product: the existing type is taken, the new one is added
            var wider = new CableTrayProduct { article = "RL 60-400", revitType = "Ladder", width = 400 };
            CableTrayTypeCreation.CreateNewCableTrayTypes(doc, new CableTrayProductCollection { Products = { product, wider } }, CableTrayShape.Ladder, true);
            Assert.Equal(types + 1, All<CableTrayType>(doc).Count);
            Assert.Equal(400 / 304.8, All<CableTrayType>(doc).Single(t => t.Name == "RL 60-400").LookupParameter("Width").AsDouble(), 9);

            // no type of the product's shape: the types of the shipped BackUpLadder.rvt are copied in, and deleted after
            Document empty = new Project().Doc;
            var validator = new CableTrayTypeValidator(empty, new CableTrayProduct { article = "RC 60-300", revitType = "Trough" });
            Assert.Equal(CableTrayShape.Trough, validator.GetCableTrayType().ShapeType);
            // After DeleteBackUpTypeIDs only the article's type is left, and no trays came along
            // with the copied types.
            validator.DeleteBackUpTypeIDs();
            Assert.Equal(new[] { "RC 60-300" }, All<CableTrayType>(empty).Select(t => t.Name));
            Assert.Empty(All<CableTray>(empty));
        }
    }
}
