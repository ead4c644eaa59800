/*
 * Places cross fittings where four cable trays meet at one end point. Valid trays are queued, and
 * each tray in turn is checked for an end where exactly three other trays also end. The four
 * matching connectors are then passed to Revit's NewCrossFitting. A failure yields no fitting
 * rather than an exception.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using CalviRen.modeling.fittings.interfaces;

namespace CalviRen.modeling.fittings
{
    public class CrossFittingCreator : IFittingCreation
    {
        Document _doc;
        public CrossFittingCreator(Document doc)
        {
            _doc = doc;
        }
        public List<FamilyInstance> CreateFittings(List<CableTray> cableTrays)
        {
            List<FamilyInstance> crossFittings = new List<FamilyInstance>();
            Queue<CableTray> activeCableTrays = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            while (activeCableTrays.Count > 0)
            {
                CableTray ct = activeCableTrays.Dequeue();
                // A tray queued earlier may no longer be valid when it is reached, so it is
                // skipped.
                if (!ct.IsValidObject) continue;

                FamilyInstance cross = CreateCrossing(ct);
                if (cross != null)
                    crossFittings.Add(cross);
            }
            return crossFittings;
        }

        private FamilyInstance CreateCrossing(CableTray cableTray)
        {
            Dictionary<XYZ, List<CableTray>> endToEndCableTrays = FittingUtils.GetEndToEndCableTrays(_doc, cableTray);
            foreach (var item in endToEndCableTrays)
            {
                // Three neighbours plus the tray itself give the four connectors a cross needs;
                // ends with any other count are passed over.
                if (item.Value.Count != 3) continue;

                List<CableTray> collectedCableTrays = new List<CableTray>();
                collectedCableTrays.Add(cableTray);
                collectedCableTrays.Add(item.Value[0]);
                collectedCableTrays.Add(item.Value[1]);
                collectedCableTrays.Add(item.Value[2]);

                List<Connector> connectors = FittingUtils.GetConnectors(collectedCableTrays, item.Key);
                // Returns at the first four-way end found, so at most one cross is made per tray
                // in a call, even if the attempt fails.
                return TryCreateCrossFitting(_doc, connectors);
            }
            return null;
        }

        private FamilyInstance TryCreateCrossFitting(Document doc, List<Connector> connectors)
        {
            try
            {
                // Connector order follows the collected list: this tray first, then the three
                // neighbours in the order they were found.
                return doc.Create.NewCrossFitting(connectors[0], connectors[1], connectors[2], connectors[3]);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
