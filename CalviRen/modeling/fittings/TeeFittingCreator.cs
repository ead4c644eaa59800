using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using CalviRen.modeling.fittings.interfaces;
using CalviRen.utils;

namespace CalviRen.modeling.fittings
{
    /// <summary>
    /// Places a tee where exactly two other trays end at one of a tray's end points.
    /// </summary>
    public class TeeFittingCreator : IFittingCreation
    {
        Document _doc;
        public TeeFittingCreator(Document doc)
        {
            _doc = doc;
        }
        public List<FamilyInstance> CreateFittings(List<CableTray> cableTrays)
        {
            List<FamilyInstance> teeFittings = new List<FamilyInstance>();
            Queue<CableTray> activeCableTrays = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            // The queue was filled before any fitting was placed, so trays that have become
            // invalid are skipped when dequeued.
            while (activeCableTrays.Count > 0)
            {
                CableTray cableTray = activeCableTrays.Dequeue();
                if (!cableTray.IsValidObject) continue;


                List<FamilyInstance> tees = CreateTeesOf(cableTray);
                tees.ForEach(delegate (FamilyInstance tee)
                {
                    if (tee != null) teeFittings.Add(tee);
                });
            }
            return teeFittings;
        }

        private List<FamilyInstance> CreateTeesOf(CableTray cableTray)
        {
            List<FamilyInstance> tees = new List<FamilyInstance>();
            Dictionary<XYZ, List<CableTray>> endToEndCableTrays = FittingUtils.GetEndToEndCableTrays(_doc, cableTray);
            foreach (var item in endToEndCableTrays)
            {
                // Three trays meet here in total; other counts are left to the other creators.
                if (item.Value.Count != 2) continue;

                List<CableTray> collectedCableTrays = new List<CableTray>();
                collectedCableTrays.AddRange(item.Value);
                collectedCableTrays.Add(cableTray);

                // NewTeeFitting takes the two run connectors first and the branch last, so the
                // trays are ordered before their connectors are read. Null means no valid order,
                // and the point is skipped.
                List<CableTray> collectedCableTraysSorted = RevitUtils.SortCableTrayPositionsForFitting(collectedCableTrays);
                if (collectedCableTraysSorted == null) continue;

                List<Connector> connectors = FittingUtils.GetConnectors(collectedCableTraysSorted, item.Key);
                tees.Add(TryCreateTeeFitting(_doc, connectors));
            }
            return tees;
        }

        /// <summary>
        /// Any failure is turned into null, and CreateFittings drops it.
        /// </summary>
        private FamilyInstance TryCreateTeeFitting(Document doc, List<Connector> connectors)
        {
            try
            {
                return doc.Create.NewTeeFitting(connectors[0], connectors[1], connectors[2]);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
