/*
 * Selection filter that lets the user pick only cable tray elements; AllowReference returns true
 * for every reference, so the element test alone decides.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;

namespace CalviRen.utils.filter
{
    public class CableTraySelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            CableTray ct = element as CableTray;
            return (ct != null);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
