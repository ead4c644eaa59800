/*
 * Assigns fixed fitting family types to a cable tray type by searching the document's cable tray
 * fitting symbols for family names that contain set name fragments.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace CalviRen.modeling.fittings
{
    public class CableTrayFittingRelations
    {
        Document _doc;
        public CableTrayFittingRelations(Document doc)
        {
            _doc = doc;
        }

        public bool SetStaticFittingReferences(CableTrayType cableTrayType)
        {
            try
            {
                // This is a deferred query, so each First call below runs the collector again over
                // all cable tray fitting family symbols.
                var families = new FilteredElementCollector(_doc).OfCategory(BuiltInCategory.OST_CableTrayFitting).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>();

                // First throws when no family name matches, and the catch turns that into a false
                // result.
                FamilySymbol elbow = families.First(f => f.FamilyName.Contains("RB 60-XXF_S"));
                FamilySymbol union = families.First(f => f.FamilyName.Contains("RGV 60F_S"));
                FamilySymbol transition = families.First(f => f.FamilyName.Contains("RR 60-XXF_S"));
                FamilySymbol cross = families.First(f => f.FamilyName.Contains("RK 60-XXF_S"));
                FamilySymbol tee = families.First(f => f.FamilyName.Contains("RA 60-XXF_S"));

                // All five lookups finish before any assignment, so one missing family leaves the
                // type unchanged.
                cableTrayType.Elbow = elbow;
                cableTrayType.Union = union;
                cableTrayType.Transition = transition;
                cableTrayType.Cross = cross;
                cableTrayType.Tee = tee;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
