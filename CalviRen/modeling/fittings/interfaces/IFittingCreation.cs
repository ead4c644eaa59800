/*
 * Contract that creates fitting family instances for a given list of cable trays.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;

namespace CalviRen.modeling.fittings.interfaces
{
    public interface IFittingCreation
    {
        List<FamilyInstance> CreateFittings(List<CableTray> cableTrays);
    }
}
