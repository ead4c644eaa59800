/*
 * Contract for a fitting that holds the cable trays it joins and creates fitting instances for
 * them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;

namespace CalviRen.modeling.fittings.interfaces
{
    public interface IFitting
    {
        List<CableTray> CableTraysToBeConnected { get; set; }
        List<FamilyInstance> CreateFittings();
    }
}
