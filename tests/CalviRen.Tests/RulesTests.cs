/*
 * Xunit tests for the add-in's geometry predicates, line intersection, language dictionary, cable
 * tray splitting and sorting, and file listing. Each test builds its own data through `Project`,
 * the `Trays` helper or a fresh temporary folder. The language test resets the shared dictionary
 * in a `finally` block so that later tests see English again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using CalviRen.dtos;
using CalviRen.internationalization;
using CalviRen.math;
using CalviRen.predicates;
using CalviRen.utils;
using Xunit;
using P = CalviRen.predicates.Predicates3D;

namespace CalviRen.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// The z coordinate defaults to 0, so two-argument points all lie in the z = 0 plane.
        /// </summary>
        static XYZ Pt(double x, double y, double z = 0) => new XYZ(x, y, z);

        /// <summary>
        /// Takes the points as start/end pairs and returns one tray per pair, in input order; an
        /// odd count makes `ends[i + 1]` run past the array and throw.
        /// </summary>
        static List<CableTray> Trays(Document doc, params XYZ[] ends)
        {
            var trays = new List<CableTray>();
            using (var t = new Transaction(doc, "trays"))
            {
                t.Start();
                var type = CableTrayType.Create(doc, "Ladder", CableTrayShape.Ladder, true);
                // Every tray goes on the document's first level.
                ElementId level = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId();
                for (int i = 0; i < ends.Length; i += 2) trays.Add(CableTray.Create(doc, type.Id, ends[i], ends[i + 1], level));
                t.Commit();
            }
            return trays;
        }

        [Fact]
        public void Predicates3D_PerpendicularCollinearOnSegmentAndInBox()
        {
            XYZ a = Pt(0, 0), b = Pt(10, 0);
            // Direction (0,-2)->(0,8) is vertical against the horizontal a->b, so the result is
            // perpendicular; (0,0)->(10,1) tilts off by a slope of 0.1 and is not.
            Assert.Equal(P.Perpendicularity.PERPENDICULAR, a.CheckPerpendicularity(b, Pt(3, -2), Pt(3, 8)));
            Assert.Equal(P.Perpendicularity.NOT_PERPENDICULAR, a.CheckPerpendicularity(b, Pt(0, 0), Pt(10, 1)));
            Assert.Equal(P.Collinearity.COLLINEAR, P.CheckCollinearity(Pt(0, 0, 0), Pt(1, 1, 1), Pt(3, 3, 3)));
            Assert.Equal(P.Collinearity.NOT_COLLINEAR, P.CheckCollinearity(a, Pt(5, 0), Pt(5, 5)));

            // Only interior points count as on the segment: the endpoint (0,0) is rejected, as is
            // (12,0), which is on the line but past b.
            Assert.Equal(P.PointOnLineSegment.ON_LINE, Pt(4, 0).XYZonCurve(a, b));
            Assert.Equal(P.PointOnLineSegment.NOT_ON_LINE, Pt(0, 0).XYZonCurve(a, b));
            // The `Line` overload follows the same endpoint rule as the two-point form.
            Assert.Equal(P.PointOnLineSegment.NOT_ON_LINE, Pt(10, 0).XYZonCurve(Line.CreateBound(a, b)));
            Assert.Equal(P.PointOnLineSegment.NOT_ON_LINE, Pt(4, 1).XYZonCurve(a, b));
            Assert.Equal(P.PointOnLineSegment.NOT_ON_LINE, Pt(12, 0).XYZonCurve(a, b));

            // The box check allows a small margin, so (10.005, 0.005) is inside while (10.5, 0)
            // and a point raised to z = 1 are outside.
            Assert.Equal(P.InBoundingBox.INSIDE, P.IsWithinBoundingBoxOfLineSegment(Pt(10.005, 0.005), a, b));
            Assert.Equal(P.InBoundingBox.OUTSIDE, P.IsWithinBoundingBoxOfLineSegment(Pt(10.5, 0), a, b));
            Assert.Equal(P.InBoundingBox.OUTSIDE, P.IsWithinBoundingBoxOfLineSegment(Pt(5, 0, 1), a, b));
        }

        [Fact]
        public void LineLineIntersection_CrossingGivesThePoint_ParallelGivesNull()
        {
            Curve c = Line.CreateBound(Pt(0, 0), Pt(10, 0));
            Assert.True(c.LineLineIntersection(Line.CreateBound(Pt(3, -2), Pt(3, 8))).IsAlmostEqualTo(Pt(3, 0)));
            // The diagonals of the 10 by 10 square cross at their midpoint (5,5).
            Assert.True(Line.CreateBound(Pt(0, 0), Pt(10, 10)).LineLineIntersection(Line.CreateBound(Pt(0, 10), Pt(10, 0))).IsAlmostEqualTo(Pt(5, 5)));
            Assert.Null(c.LineLineIntersection(Line.CreateBound(Pt(0, 3), Pt(10, 3))));
            // A collinear but disjoint segment also gives null, not just a parallel offset one.
            Assert.Null(c.LineLineIntersection(Line.CreateBound(Pt(12, 0), Pt(20, 0))));
        }

        [Fact]
        public void DataDictionary_ValuesByLanguage_UnknownKeyThrows_GermanTypeParameterFound()
        {
            // The constructor switches the static dictionary to German, so `GetValue` without a
            // language returns German.
            var project = new Project(LanguageType.German);
            try
            {
                Assert.Equal("Breite", DataDictionary.GetValue("width"));
                Assert.Equal("Width", DataDictionary.GetValue("width", LanguageType.English_USA));
                Assert.Contains("noSuchKey", Assert.Throws<Exception>(() => DataDictionary.GetValue("noSuchKey")).Message);

                string path = Path.Combine(AddIn.NewFolder(), "German.rvt");
                // The project file holds one cable tray type whose parameter is named "Breite",
                // the German value for "width".
                File.WriteAllText(path, "{\"cableTrayTypes\":[{\"name\":\"RL 60-300\",\"parameters\":{\"Breite\":0.5}}]}");
                Document doc = project.App.OpenDocumentFile(AddIn.WindowsPath(path));
                var type = new FilteredElementCollector(doc).OfClass(typeof(CableTrayType)).Cast<CableTrayType>().Single();
                // `GetTypeParameter` finds the parameter through the localized name of the key.
                Assert.Equal(0.5, DataDictionary.GetTypeParameter(type, "width").AsDouble());
                Assert.Null(DataDictionary.GetTypeParameter(type, "height"));
            }
            finally { DataDictionary.InitializeLanguageDictionary(LanguageType.English_USA); }
            // Confirms the reset in `finally` took effect.
            Assert.Equal("Width", DataDictionary.GetValue("width"));
        }

        [Fact]
        public void SplitCableTray_OnlyAtAPointInsideTheTray()
        {
            Document doc = new Project().Doc;
            CableTray tray = Trays(doc, Pt(0, 0), Pt(10, 0))[0];
            using (var t = new Transaction(doc, "split"))
            {
                t.Start();
                // A point off the tray and a point at its end both throw, and the tray stays valid
                // afterwards.
                Assert.Throws<Exception>(() => RevitUtils.SplitCableTray(doc, tray, Pt(4, 1)));
                Assert.Throws<Exception>(() => RevitUtils.SplitCableTray(doc, tray, Pt(10, 0)));
                Assert.True(tray.IsValidObject);

                List<CableTray> parts = RevitUtils.SplitCableTray(doc, tray, Pt(4, 0));
                t.Commit();
                Assert.False(tray.IsValidObject);
                // Splitting at x = 4 on a 10-long tray yields lengths 4 and 6; rounding to 9
                // places drops floating-point noise before comparing.
                Assert.Equal(new[] { 4.0, 6.0 }, parts.Select(p => Math.Round(RevitUtils.GetCableTrayCurve(p).Length, 9)).OrderBy(l => l));
                Assert.All(parts, p => Assert.NotNull(p.GetConnectorOfEndPoint(Pt(4, 0))));
                // Only the two parts remain, so the original tray is gone.
                Assert.Equal(2, RevitUtils.GetCableTrays(doc).Count);
            }
        }

        [Fact]
        public void SortCableTrayPositionsForFitting_CollinearPairFirst_BranchLast()
        {
            Document doc = new Project().Doc;
            // All four trays meet at (5,0): a and b run along the x axis from either side, branch
            // goes along +y, and up rises along +z.
            List<CableTray> t = Trays(doc, Pt(0, 0), Pt(5, 0), Pt(10, 0), Pt(5, 0), Pt(5, 0), Pt(5, 5), Pt(5, 0), Pt(5, 0, 5));
            CableTray a = t[0], b = t[1], branch = t[2], up = t[3];
            // Four input orders check that the result does not depend on the order given.
            foreach (var order in new[] { new[] { a, b, branch }, new[] { a, branch, b }, new[] { branch, a, b }, new[] { branch, b, a } })
            {
                List<CableTray> sorted = RevitUtils.SortCableTrayPositionsForFitting(order.ToList());
                Assert.Same(branch, sorted[2]);
                // The order within the collinear pair is not fixed, so the ids are sorted before
                // comparing.
                Assert.Equal(new[] { a.Id, b.Id }, sorted.Take(2).Select(x => x.Id).OrderBy(id => id));
            }
            // No two of these trays are collinear, so no fitting order exists and the result is
            // null.
            Assert.Null(RevitUtils.SortCableTrayPositionsForFitting(new List<CableTray> { a, branch, up }));
        }

        [Fact]
        public void FileMetaData_NamesBeginWithTheFolder_OnlyGivenExtensions_NullWhenMissing()
        {
            string root = Path.Combine(AddIn.NewFolder(), "GARSATRO");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            foreach (string f in new[] { "sub/a.rfa", "B.CSV", "c.txt" }) File.WriteAllText(Path.Combine(root, f), "x");

            // The folder is passed with a trailing slash; ".csv" still matches "B.CSV", and c.txt
            // is left out.
            FileMetaData[] files = FileMetaData.GetFileMetaDataOfDirectory(root + "/", new[] { ".rfa", ".csv" });
            // Names start with the root folder's own name and use forward slashes; the ordinal
            // sort removes any dependence on the listing order.
            Assert.Equal(new[] { "GARSATRO/B.CSV", "GARSATRO/sub/a.rfa" }, files.Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Null(FileMetaData.GetFileMetaDataOfDirectory(Path.Combine(root, "missing"), new[] { ".rfa" }));
        }
    }
}
