/*
 * Geometric tests on Revit XYZ points that return two-valued enums instead of booleans. XYZonCurve
 * combines the other tests: it excludes the segment's end points, then requires the point to be
 * collinear with them and inside their padded bounding box. The tolerances differ by test: 1e-6 on
 * the dot product for perpendicularity, 0.01 on the cross product for collinearity, and 0.01 of
 * padding per axis for the box.
 */
using Autodesk.Revit.DB;
using CalviRen.math;
using System;
using System.Numerics;

namespace CalviRen.predicates
{
    public static class Predicates3D
    {
        public enum Collinearity
        {
            COLLINEAR = 0,
            NOT_COLLINEAR = 1
        }

        public enum InBoundingBox
        {
            INSIDE = 0,
            OUTSIDE = 1
        }

        public enum Perpendicularity
        {
            PERPENDICULAR = 0,
            NOT_PERPENDICULAR = 1
        }

        public enum PointOnLineSegment
        {
            ON_LINE = 0,
            NOT_ON_LINE = 1
        }


        /// <summary>
        /// Here we check if the given lines are perpendicular.
        /// </summary>
        public static Perpendicularity CheckPerpendicularity(this XYZ curve1A, XYZ curve1B, XYZ curve2A, XYZ curve2B)
        {
            XYZ vector1 = XYZMath.DirectionalVector(curve1A, curve1B);
            XYZ vector2 = XYZMath.DirectionalVector(curve2A, curve2B);

            // Only the two directions are compared, so lines that never meet, such as skew lines,
            // can still count as perpendicular.
            double dotProduct = vector1.DotProduct(vector2);
            if (Math.Abs(dotProduct) < 1e-6) return Perpendicularity.PERPENDICULAR;
            else return Perpendicularity.NOT_PERPENDICULAR;
        }


        /// <summary>
        /// This predicate checks if the selected XYZ is placed on the curve line segment
        /// </summary>
        public static PointOnLineSegment XYZonCurve(this XYZ point, Curve curve)
        {
            // Only the curve's two end points are used, so for an arc this tests the straight
            // chord between them rather than the arc itself.
            return XYZonCurve(point, curve.GetEndPoint(0), curve.GetEndPoint(1));
        }


        /// <summary>
        /// This predicate checks if the selected XYZ is placed on the curve line segment
        /// </summary>
        public static PointOnLineSegment XYZonCurve(this XYZ point, XYZ curvePointA, XYZ curvePointB)
        {
            // A point matching either end point, within Revit's default tolerance, is reported as
            // NOT_ON_LINE.
            if (point.IsAlmostEqualTo(curvePointA) || point.IsAlmostEqualTo(curvePointB))
            {
                return PointOnLineSegment.NOT_ON_LINE;
            }
            else
            {
                Collinearity collinearity = CheckCollinearity(point, curvePointA, curvePointB);
                if(collinearity == Collinearity.COLLINEAR)
                {
                    // Collinearity alone admits any point on the infinite line, and the box cuts
                    // that down to the segment. For A(0,0,0) and B(10,0,0), the point (5,0,0) is
                    // inside, while (12,0,0) is collinear but outside.
                    if (IsWithinBoundingBoxOfLineSegment(point, curvePointA, curvePointB) == InBoundingBox.INSIDE)
                    {
                        return PointOnLineSegment.ON_LINE;
                    }
                    else
                    {
                        return PointOnLineSegment.NOT_ON_LINE;
                    }
                }
                else
                {
                    return PointOnLineSegment.NOT_ON_LINE;
                }
            }
        }


        /// <summary>
        /// This predicate checks if the given point is placed between the bounding box of the specified line segment
        /// </summary>
        public static InBoundingBox IsWithinBoundingBoxOfLineSegment(XYZ point, XYZ curvePointA, XYZ curvePointB)
        {
            // Padding each side by 0.01 lets points slightly past an end pass. It also gives an
            // axis-aligned segment's box some thickness in the other two axes.
            const double epsilon = 0.01;

            double maxX = Math.Max(curvePointA.X, curvePointB.X) + epsilon;
            double minX = Math.Min(curvePointA.X, curvePointB.X) - epsilon;

            double maxY = Math.Max(curvePointA.Y, curvePointB.Y) + epsilon;
            double minY = Math.Min(curvePointA.Y, curvePointB.Y) - epsilon;

            double maxZ = Math.Max(curvePointA.Z, curvePointB.Z) + epsilon;
            double minZ = Math.Min(curvePointA.Z, curvePointB.Z) - epsilon;

            if (point.X <= maxX && point.X >= minX &&
                point.Y <= maxY && point.Y >= minY &&
                point.Z <= maxZ && point.Z >= minZ)
            {
                return InBoundingBox.INSIDE;
            }
            else
            {
                return InBoundingBox.OUTSIDE;
            }
        }



        /// <summary>
        /// This predicate checks, wether all three given points are on the same line
        /// </summary>
        public static Collinearity CheckCollinearity(XYZ pA, XYZ pB, XYZ pC)
        {
            XYZ v1 = XYZMath.DirectionalVector(pA, pB);
            XYZ v2 = XYZMath.DirectionalVector(pB, pC);

            // For A(0,0,0), B(1,1,0) and C(3,3,0), both directions point along (1,1,0), so their
            // cross product is zero whatever their lengths.
            XYZ crossProduct = v1.CrossProduct(v2);

            if (crossProduct.IsAlmostEqualTo(new XYZ(0, 0, 0), 0.01)) return Collinearity.COLLINEAR;
            else return Collinearity.NOT_COLLINEAR;
        }
    }
}
