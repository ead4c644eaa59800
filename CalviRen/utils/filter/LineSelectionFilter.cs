/*
 * Selection filter limiting picks to model line elements; AllowReference accepts every reference,
 * so only AllowElement restricts the choice.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace CalviRen.utils.filter
{
    public class LineSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            ModelLine line = elem as ModelLine;
            return (line != null);
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
