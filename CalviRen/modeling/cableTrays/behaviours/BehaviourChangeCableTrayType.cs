/*
 * Lets the user pick cable trays over and over and switches each picked tray to one chosen cable
 * tray type, using one transaction per pick round. DesignCableTrays only enters
 * StartPickingProcess, which loops until the user cancels the selection. In each round it changes
 * each tray's type, fills the target type's empty fitting slots from that tray's old type, and
 * then adjusts instance parameters against the new type.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using CalviRen.modeling.cableTrays.interfaces;
using CalviRen.utils;
using CalviRen.utils.filter;

namespace CalviRen.modeling.cableTrays
{
    public class BehaviourChangeCableTrayType : ICableTrayDesignBehaviour
    {
        UIDocument _uidoc;
        Document _doc;
        /// <summary>
        /// Target type that every picked tray is switched to; it also receives fitting references
        /// copied from the trays' previous types.
        /// </summary>
        CableTrayType _type;

        public BehaviourChangeCableTrayType(UIApplication uiApp, CableTrayType type)
        {
            _doc = uiApp.ActiveUIDocument.Document;
            _uidoc = uiApp.ActiveUIDocument;
            _type = type;
        }

        public void DesignCableTrays()
        {
            StartPickingProcess();
        }

        public void StartPickingProcess()
        {
            // The loop has no other exit than cancelling the pick, since Revit throws
            // OperationCanceledException when the user escapes selection.
            while (true)
            {
                ICollection<Element> pickedObjects;
                try
                {
                    pickedObjects = RevitUISelection.SelectElements(_uidoc, new CableTraySelectionFilter(), "Pick Cable trays");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return;
                }

                List<Element> cableTrays = new List<Element>(pickedObjects);
                using (Transaction tx = new Transaction(_doc))
                {
                    tx.Start("change cable tray type");
                    foreach (CableTray cableTray in cableTrays)
                    {
                        // The old type has to be read before ChangeTypeId, because afterwards
                        // GetTypeId returns the new type.
                        CableTrayType previousType = (CableTrayType)_doc.GetElement(cableTray.GetTypeId());
                        cableTray.ChangeTypeId(_type.Id);
                        CopyFittingReferences(_type, previousType);
                        RevitUtils.AdjustInvalidInstanceParameterValues(_doc, cableTray, _type);
                    }
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Fills only slots that are still null on the target, so fittings already set are kept.
        /// With several trays, the first processed tray whose old type has a non-null value for a
        /// slot decides that slot.
        /// </summary>
        private void CopyFittingReferences(CableTrayType target, CableTrayType source)
        {
            if (target.Elbow == null) target.Elbow = source.Elbow;
            if (target.Cross == null) target.Cross = source.Cross;
            if (target.Tee == null) target.Tee = source.Tee;
            if (target.Transition == null) target.Transition = source.Transition;
            if (target.Union == null) target.Union = source.Union;
        }

    }
}
