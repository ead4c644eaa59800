/*
 * Gathers the spec type identifiers used elsewhere into one set of static fields, for text, URL
 * and physical quantities.
 */
using Autodesk.Revit.DB;

namespace CalviRen.math
{
    public class CommonTypes
    {
        public static ForgeTypeId Text = SpecTypeId.String.Text;
        
        public static ForgeTypeId Area = SpecTypeId.Area;
        public static ForgeTypeId LinearForce = SpecTypeId.LinearForce;
        public static ForgeTypeId Length = SpecTypeId.Length;
        public static ForgeTypeId Force = SpecTypeId.Force;
        public static ForgeTypeId Mass = SpecTypeId.Mass;

        public static ForgeTypeId URL = SpecTypeId.String.Url;
    }
}
