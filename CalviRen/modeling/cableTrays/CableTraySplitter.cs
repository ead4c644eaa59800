/*
 * Splits cable trays at the points where other trays meet or cross them. Each method works through
 * a queue seeded from the input, splits trays at the intersection points that FittingUtils finds,
 * and puts the new pieces back in the queue so they are checked again. A running result list is
 * kept in step, with split trays removed and pieces added, and that list is returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using CalviRen.utils;
using System.Collections.Generic;
using CalviRen.modeling.fittings;

namespace CalviRen.modeling.cableTrays
{
    public class CableTraySplitter
    {
        private Document _doc;

        public CableTraySplitter(Document doc)
        {
            _doc = doc;
        }

        public List<CableTray> SplitPerpendicularCableTrays(List<CableTray> cableTrays)
        {
            // Starts as a copy of the input so the caller's list is left unchanged while pieces
            // are added and removed.
            List<CableTray> cableTraysHealthy = new List<CableTray>(cableTrays);
            Queue<CableTray> queue = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            while (queue.Count > 0)
            {
                // Drops trays whose elements are no longer valid in the document, so stale
                // references left over from earlier splits are removed from the result as the loop
                // goes on.
                cableTraysHealthy.RemoveAll(cableTray => !cableTray.IsValidObject);
                CableTray currentCableTray = queue.Dequeue();

                if (!currentCableTray.IsValidObject)
                    continue;

                Dictionary<XYZ, CableTray> points = FittingUtils.GetPerpendicularCableTray(_doc, currentCableTray);

                foreach (KeyValuePair<XYZ, CableTray> intersection in points)
                {
                    // Only the other tray that meets the current one is split here; the current
                    // tray itself stays whole.
                    cableTraysHealthy.Remove(intersection.Value);

                    // cut fitting
                    List<CableTray> cutCableTrays = RevitUtils.SplitCableTray(_doc, intersection.Value, intersection.Key);
                    // The pieces are queued again so that any further meeting trays along them are
                    // found on later passes.
                    cutCableTrays.ForEach(piece => queue.Enqueue(piece));
                    cutCableTrays.ForEach(piece => cableTraysHealthy.Add(piece));
                }
            }

            return new List<CableTray>(cableTraysHealthy);
        }

        public List<CableTray> SplitCrossingCableTrays(List<CableTray> cableTrays)
        {
            List<CableTray> cableTraysHealthy = new List<CableTray>(cableTrays);
            Queue<CableTray> queue = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            while (queue.Count > 0)
            {
                cableTraysHealthy.RemoveAll(cableTray => !cableTray.IsValidObject);
                CableTray currentCableTray = queue.Dequeue();

                if(!currentCableTray.IsValidObject)
                    continue;

                // For each iteration the cabale tray can only have one crossing point.
                // returning the first element in collection
                Dictionary<XYZ, CableTray> points = FittingUtils.GetIntersectingPerpendicularCableTrays(_doc, currentCableTray);

                foreach (KeyValuePair<XYZ, CableTray> intersection in points)
                {
                    // A crossing cuts both trays at the same point, so the current tray and the
                    // crossing tray are each split and all pieces are queued.
                    cableTraysHealthy.Remove(currentCableTray);

                    // cut fitting
                    List<CableTray> cutCableTrays = RevitUtils.SplitCableTray(_doc, currentCableTray, intersection.Key);
                    cutCableTrays.ForEach(piece => queue.Enqueue(piece));
                    cutCableTrays.ForEach(piece => cableTraysHealthy.Add(piece));

                    cableTraysHealthy.Remove(intersection.Value);

                    // cut fitting
                    List<CableTray> cutPerpendicularCableTray = RevitUtils.SplitCableTray(_doc, intersection.Value, intersection.Key);
                    cutPerpendicularCableTray.ForEach(piece => queue.Enqueue(piece));
                    cutPerpendicularCableTray.ForEach(piece => cableTraysHealthy.Add(piece));

                    // After the current tray is split, its other intersection points refer to a
                    // tray that has been replaced, so the loop stops here and its queued pieces
                    // carry the remaining crossings.
                    break;
                }
            }

            return new List<CableTray>(cableTraysHealthy);
        }
    }
}
