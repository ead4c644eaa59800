using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;


namespace CalviRen.utils
{
    /// <summary>
    /// Wrappers around UIDocument.Selection prompts. They block until the user picks or cancels.
    /// </summary>
    public abstract class RevitUISelection
    {
        /// <summary>
        /// Selects an element in the Revit document using a UI selection.
        /// </summary>
        /// <param name="uidoc">The UI document where the selection takes place.</param>
        /// <param name="doc">The Revit document containing the element.</param>
        /// <param name="selectionFilter">Optional filter for object selection.</param>
        /// <param name="prompt">Optional prompt message for the user.</param>
        /// <returns>The selected Revit element, or null if selection is canceled.</returns>
        public static Element SelectElement(UIDocument uidoc, Document doc, ISelectionFilter selectionFilter = null, string prompt = null)
        {
            // select an element, both hover and select capable
            Reference r = uidoc.Selection.PickObject(ObjectType.Element, selectionFilter, prompt);
            // The reference is resolved in doc, so doc must be the document shown by uidoc.
            return doc.GetElement(r);
        }

        /// <summary>
        /// Selects multiple elements in the Revit document using a rectangular UI selection.
        /// </summary>
        /// <param name="uidoc">The UI document where the selection takes place.</param>
        /// <param name="selectionFilter">Optional filter for object selection.</param>
        /// <param name="prompt">Optional prompt message for the user.</param>
        /// <returns>A collection of selected Revit elements, or an empty collection if selection is canceled.</returns>
        public static ICollection<Element> SelectElements(UIDocument uidoc, ISelectionFilter selectionFilter = null, string prompt = null)
        {
            // multi select elements from a view with a rectangle
            return uidoc.Selection.PickElementsByRectangle(selectionFilter, prompt);
        }

        /// <summary>
        /// Allows the user to pick a point in the Revit model.
        /// </summary>
        /// <param name="uidoc">The UI document where the point is picked.</param>
        /// <param name="prompt">Prompt message for the user.</param>
        /// <returns>The picked point as an XYZ object, or null if selection is canceled.</returns>
        public static XYZ PickAPoint(UIDocument uidoc, string prompt)
        {
            // Stays null when the user cancels, so callers must check for null.
            XYZ point = null;
            // Only cancellation is caught; any other exception from PickPoint reaches the caller.
            try { point = uidoc.Selection.PickPoint(prompt); }
            catch (OperationCanceledException) { }
            return point;
        }
    }
}
