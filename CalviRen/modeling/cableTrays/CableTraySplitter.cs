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
            List<CableTray> cableTraysHealthy = new List<CableTray>(cableTrays);
            Queue<CableTray> queue = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            while (queue.Count > 0)
            {
                cableTraysHealthy.RemoveAll(cableTray => !cableTray.IsValidObject);
                CableTray c1 = queue.Dequeue();

                if (!c1.IsValidObject)
                    continue;

                Dictionary<XYZ, CableTray> points = FittingUtils.GetPerpendicularCableTray(_doc, c1);

                foreach (KeyValuePair<XYZ, CableTray> tmp in points)
                {
                    cableTraysHealthy.Remove(tmp.Value);

                    // cut fitting
                    List<CableTray> cutC1 = RevitUtils.SplitCableTray(_doc, tmp.Value, tmp.Key);
                    cutC1.ForEach(piece => queue.Enqueue(piece));
                    cutC1.ForEach(piece => cableTraysHealthy.Add(piece));
                }
            }

            List<CableTray> result = new List<CableTray>(cableTraysHealthy);
            return result;
        }

        public List<CableTray> SplitCrossingCableTrays(List<CableTray> cableTrays)
        {
            List<CableTray> cableTraysHealthy = new List<CableTray>(cableTrays);
            Queue<CableTray> queue = FittingUtils.AddValidCableTrayObjectsToQueue(cableTrays);

            while (queue.Count > 0)
            {
                cableTraysHealthy.RemoveAll(cableTray => !cableTray.IsValidObject);
                CableTray c1 = queue.Dequeue();

                if(!c1.IsValidObject)
                    continue;

                // For each iteration the cabale tray can only have one crossing point.
                // returning the first element in collection
                Dictionary<XYZ, CableTray> points = FittingUtils.GetIntersectingPerpendicularCableTrays(_doc, c1);

                foreach (KeyValuePair<XYZ, CableTray> tmp in points)
                {
                    cableTraysHealthy.Remove(c1);

                    // cut fitting
                    List<CableTray> cutC1 = RevitUtils.SplitCableTray(_doc, c1, tmp.Key);
                    cutC1.ForEach(piece => queue.Enqueue(piece));
                    cutC1.ForEach(piece => cableTraysHealthy.Add(piece));

                    cableTraysHealthy.Remove(tmp.Value);

                    // cut fitting
                    List<CableTray> cutPerpendicularCableTray = RevitUtils.SplitCableTray(_doc, tmp.Value, tmp.Key);
                    cutPerpendicularCableTray.ForEach(piece => queue.Enqueue(piece));
                    cutPerpendicularCableTray.ForEach(piece => cableTraysHealthy.Add(piece));

                    break;
                }
            }

            List<CableTray> result = new List<CableTray>(cableTraysHealthy);
            return result;
        }
    }
}
