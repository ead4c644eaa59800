/*
 * Gives short static names for the length, area, mass and force unit identifiers used elsewhere,
 * each one copied straight from the matching UnitTypeId value.
 */
using Autodesk.Revit.DB;

namespace CalviRen.math
{
    public class CommonUnits
    {
        public static ForgeTypeId Millimeters = UnitTypeId.Millimeters;
        public static ForgeTypeId Centimeters = UnitTypeId.Centimeters;
        public static ForgeTypeId Decimeters = UnitTypeId.Decimeters;
        public static ForgeTypeId Meters = UnitTypeId.Meters;

        public static ForgeTypeId SquareMillimeters = UnitTypeId.SquareMillimeters;
        public static ForgeTypeId SquareCentimeters = UnitTypeId.SquareCentimeters;
        public static ForgeTypeId SquareMeters = UnitTypeId.SquareMeters;

        public static ForgeTypeId Kilograms = UnitTypeId.Kilograms;

        public static ForgeTypeId Newtons = UnitTypeId.Newtons;
        public static ForgeTypeId Kilonewtons = UnitTypeId.Kilonewtons;
        /// <summary>
        /// A linear-force unit, matching the LinearForce spec in CommonTypes.
        /// </summary>
        public static ForgeTypeId KilonewtonsPerMeter = UnitTypeId.KilonewtonsPerMeter;
    }
}
