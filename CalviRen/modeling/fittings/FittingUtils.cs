/*
 * Static geometry helpers shared by the fitting creators. GetEndToEndCableTrays groups
 * neighbouring trays by the end point of a given tray that they share.
 * GetIntersectingPerpendicularCableTrays and GetPerpendicularCableTray find perpendicular trays
 * that cross the given tray or that the given tray ends on. GetConnectors fetches each tray's
 * connector at one point. In every search, the neighbours come from RevitUtils.GetCableTrays
 * called for the given tray.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using CalviRen.math;
using CalviRen.predicates;
using CalviRen.utils;

namespace CalviRen.modeling.fittings
{
    public abstract class FittingUtils
    {
        public static Dictionary<XYZ, List<CableTray>> GetEndToEndCableTrays(Document doc, CableTray cableTray)
        {
            Dictionary<XYZ, List<CableTray>> endToEndCableTrays = new Dictionary<XYZ, List<CableTray>>();
            List<CableTray> cableTrays = RevitUtils.GetCableTrays(doc, cableTray);
            // Every end point gets a key even when nothing touches it, so callers see an empty
            // list as zero trays at that end.
            foreach (XYZ endPoint in RevitUtils.GetCableTrayEndPoints(cableTray)) endToEndCableTrays.Add(endPoint, new List<CableTray>());
            foreach (CableTray ct in cableTrays)
            {
                // A null result means the two trays share no end point, and that neighbour is
                // ignored.
                XYZ touchingEndPoint = RevitUtils.GetCommonEndpoint(cableTray, ct);
                if (touchingEndPoint != null)
                {
                    // The list is looked up through RevitUtils.GetMatchingXYZKey instead of
                    // indexing with the computed point directly.
                    endToEndCableTrays[RevitUtils.GetMatchingXYZKey(endToEndCableTrays, touchingEndPoint)].Add(ct);
                }
            }
            return endToEndCableTrays;
        }

        public static Queue<CableTray> AddValidCableTrayObjectsToQueue(List<CableTray> cableTrays)
        {
            Queue<CableTray> activeCableTrays = new Queue<CableTray>();
            foreach (CableTray item in cableTrays)
            {
                // Drops null entries and trays that are no longer valid objects, keeping the input
                // order.
                if (item == null || !item.IsValidObject) continue;
                activeCableTrays.Enqueue(item);
            }
            return activeCableTrays;
        }

        public static Dictionary<XYZ, CableTray> GetIntersectingPerpendicularCableTrays(Document doc, CableTray cableTray)
        {
            Dictionary<XYZ, CableTray> intersectingCableTrays = new Dictionary<XYZ, CableTray>();
            List<CableTray> cableTrays = RevitUtils.GetCableTrays(doc, cableTray);
            Curve curve2Fit = RevitUtils.GetCableTrayCurve(cableTray);

            foreach (CableTray ct in cableTrays)
            {
                Curve otherCurve = RevitUtils.GetCableTrayCurve(ct);
                // Only pairs whose segments test as perpendicular go on to the intersection check.
                if (curve2Fit.GetEndPoint(0).CheckPerpendicularity(curve2Fit.GetEndPoint(1), otherCurve.GetEndPoint(0), otherCurve.GetEndPoint(1)) == Predicates3D.Perpendicularity.PERPENDICULAR)
                {
                    XYZ intersectionPoint = curve2Fit.LineLineIntersection(otherCurve);
                    // A null intersection means the two curves have no common point, and the pair
                    // is skipped.
                    if (intersectionPoint == null) continue;
                    // The point must lie on both segments, so a crossing of the extended lines
                    // outside either tray is rejected.
                    if (intersectionPoint.XYZonCurve(curve2Fit) == Predicates3D.PointOnLineSegment.ON_LINE
                        && intersectionPoint.XYZonCurve(otherCurve) == Predicates3D.PointOnLineSegment.ON_LINE)
                    {
                        // The result is keyed by point, and Dictionary.Add throws if an equal key
                        // is already present.
                        intersectingCableTrays.Add(intersectionPoint, ct);
                    }
                }
            }
            return intersectingCableTrays;
        }

        public static Dictionary<XYZ, CableTray> GetPerpendicularCableTray(Document doc, CableTray cableTray)
        {
            Dictionary<XYZ, CableTray> perpendicularCableTrays = new Dictionary<XYZ, CableTray>();
            List<CableTray> cableTrays = RevitUtils.GetCableTrays(doc, cableTray);

            foreach (CableTray ct in cableTrays)
            {
                // The given tray's end points are re-read for each candidate, and indexes 0 and 1
                // are used as its two ends.
                List<XYZ> currentCableTrayPoints = RevitUtils.GetCableTrayEndPoints(cableTray);
                List<XYZ> otherCableTrayPoints = RevitUtils.GetCableTrayEndPoints(ct);
                if (currentCableTrayPoints[0].CheckPerpendicularity(currentCableTrayPoints[1], otherCableTrayPoints[0], otherCableTrayPoints[1]) == Predicates3D.Perpendicularity.PERPENDICULAR)
                {
                    foreach (XYZ point in currentCableTrayPoints)
                    {
                        // An end of the given tray that lies on the other tray's segment marks a
                        // T-shaped contact, with the other tray running through that point.
                        if (point.XYZonCurve(otherCableTrayPoints[0], otherCableTrayPoints[1]) == Predicates3D.PointOnLineSegment.ON_LINE)
                        {
                            perpendicularCableTrays.Add(point, ct);
                        }
                    }
                }
            }
            return perpendicularCableTrays;
        }

        public static List<Connector> GetConnectors(List<CableTray> cableTrays, XYZ intersectionPoint)
        {
            List<Connector> cableTraysConnectors = new List<Connector>();
            // One connector per tray in list order, so connector i belongs to cableTrays[i].
            foreach (CableTray ct in cableTrays) cableTraysConnectors.Add(ct.GetConnectorOfEndPoint(intersectionPoint));
            return cableTraysConnectors;
        }
    }
}
