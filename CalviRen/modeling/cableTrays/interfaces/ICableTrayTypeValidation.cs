/*
 * Contract that yields a CableTrayType and deletes backed-up type ids.
 */
using Autodesk.Revit.DB.Electrical;

namespace CalviRen.modeling.cableTrays.interfaces
{
    public interface ICableTrayTypeValidation
    {
        CableTrayType GetCableTrayType();
        void DeleteBackUpTypeIDs();
    }
}
