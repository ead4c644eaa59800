/*
 * Provides vector helpers and a line-line intersection for Revit points and curves. The Curve and
 * XYZ overloads turn their inputs into plain double arrays, solve in the XY plane, and return null
 * when the lines are parallel or the result contains NaN.
 */
using Autodesk.Revit.DB;

namespace CalviRen.math
{
    public static class XYZMath
    {
        public static XYZ DirectionalVector(XYZ pointA, XYZ pointB)
        {
            return pointB.Subtract(pointA);
        }

        public static XYZ LineLineIntersection(XYZ p1, XYZ v1, XYZ p2, XYZ v2)
        {

            double[] p1_xyz = { p1.X, p1.Y, p1.Z };
            double[] v1_xyz = { v1.X, v1.Y, v1.Z };
            double[] p2_xyz = { p2.X, p2.Y, p2.Z };
            double[] v2_xyz = { v2.X, v2.Y, v2.Z };
            double[] intersection = LineLineIntersection(p1_xyz, v1_xyz, p2_xyz, v2_xyz);
            
            // Parallel lines give a zero determinant, so div becomes infinity (handled as null
            // below) or NaN when 0/0; the NaN case is caught here.
            if (intersection is null || ContainsNaN(intersection))
                return null;

            XYZ intersectionPoint = new XYZ(intersection[0], intersection[1], intersection[2]);

            return intersectionPoint;
        }

        public static bool ContainsNaN(double[] array)
        {
            foreach (double value in array)
            {
                if (double.IsNaN(value))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Treats both lines as infinite and solves only in XY, giving back p1's Z. For example,
        /// with p1=(0,0,0), v1=(1,0,0), p2=(2,-1,0) and v2=(0,1,0): v1_v2=-1, div=2, and the result
        /// is (2,0,0).
        /// </summary>
        public static double[] LineLineIntersection(double[] p1, double[] v1, double[] p2, double[] v2)
        {
            double[] p12 = { p2[0] - p1[0], p2[1] - p1[1], p2[2] - p1[2] };

            double[] intersectionPoint = null;

            // Calculate determinant for the denominator
            double v1_v2 = (v2[0] * v1[1])- (v2[1] * v1[0]);
            double div = ((v2[0] * p12[1]) - (v2[1] * p12[0])) / v1_v2;
            
            if (!double.IsInfinity(div))
            {
                // Intersection vector
                double p_x = p1[0] + (div * v1[0]);
                double p_y = p1[1] + (div * v1[1]);
                intersectionPoint = new double[] { p_x, p_y, p1[2] };
            }

            return intersectionPoint;
        }
        /// <summary>
        /// Extension method that uses each curve's endpoints as a point and direction; the result
        /// may lie beyond either segment because the lines are extended.
        /// </summary>
        public static XYZ LineLineIntersection(this Curve c1, Curve c2)
        {
            XYZ p1 = c1.GetEndPoint(0);
            XYZ p2 = c1.GetEndPoint(1);
            XYZ p3 = c2.GetEndPoint(0);
            XYZ p4 = c2.GetEndPoint(1);

            XYZ v1 = p2 - p1;
            XYZ v2 = p4 - p3;

            return LineLineIntersection(p1, v1, p3, v2);
        }
    }
}
