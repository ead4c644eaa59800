/*
 * Turns picked model lines into cable trays of one chosen type and then connects the new trays
 * with fittings. Each pick round runs in its own transaction. Every line is replaced by a tray
 * spanning its end points on the line's level, the line is deleted, and fixed fitting references
 * are set on the type. Finally the shared CableTrayFittingCreator splits the trays and places
 * crosses, tees and end-to-end fittings. The loop ends when the user cancels the pick.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using CalviRen.modeling.cableTrays.interfaces;
using CalviRen.modeling.fittings;
using CalviRen.utils;
using CalviRen.utils.filter;

using System.Windows;

namespace CalviRen.modeling.cableTrays
{
    public class BehaviourPickLines : ICableTrayDesignBehaviour
    {
        UIDocument _uidoc;
        Document _doc;
        CableTrayType _type;
        /// <summary>
        /// One creator serves the whole session, and each round appends to its
        /// CableTraysToBeConnected list, so trays from earlier rounds are still in it on later
        /// CreateFittings calls.
        /// </summary>
        CableTrayFittingCreator _fittingCreator;

        public BehaviourPickLines(UIApplication uiApp, CableTrayType type)
        {
            _doc = uiApp.ActiveUIDocument.Document;
            _uidoc = uiApp.ActiveUIDocument;
            _type = type;
            _fittingCreator = new CableTrayFittingCreator(_doc);
        }

        public void DesignCableTrays()
        {
            StartPickingProcess();
        }

        public void StartPickingProcess()
        {
            while (true)
            {
                ICollection<Element> pickedObjects;
                try
                {
                    pickedObjects = RevitUISelection.SelectElements(_uidoc, new LineSelectionFilter(), "Pick Model Lines");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return;
                }

                List<Element> lines = new List<Element>(pickedObjects);
                using (Transaction tx = new Transaction(_doc))
                {
                    tx.Start("create cable tray element by selecting a model line");
                    List<CableTray> createdCableTrays = new List<CableTray>();
                    foreach (ModelLine modelLine in lines)
                    {
                        CableTray cableTray = DrawCableTray(modelLine);
                        // A null result means no tray came back for this line, so nothing from it
                        // reaches the fitting step.
                        if (cableTray == null) continue;

                        RevitUtils.AdjustInvalidInstanceParameterValues(_doc, cableTray, _type);
                        createdCableTrays.Add(cableTray);

                        // Sets the five fitting slots of the chosen type from document families
                        // found by name. The boolean result is not checked, so a failed lookup
                        // leaves the type's fittings as they were.
                        CableTrayFittingRelations cableTrayFittingRelations = new CableTrayFittingRelations(_doc);
                        cableTrayFittingRelations.SetStaticFittingReferences(_type);
                    }

                    // Fittings are searched only after every line of the round is converted,
                    // inside the same transaction, so all trays of the round already exist in the
                    // document.
                    _fittingCreator.CableTraysToBeConnected.AddRange(createdCableTrays);
                    _fittingCreator.CreateFittings();

                    tx.Commit();
                }

            }
        }
        private CableTray DrawCableTray(ModelLine line)
        {
            try
            {
                Curve curve = line.GeometryCurve;
                // The line's start and end become the tray's end points, and the tray is placed on
                // the line's level.
                CableTray cableTray = CableTray.Create(_doc, _type.Id, curve.GetEndPoint(0), curve.GetEndPoint(1), line.LevelId);

                RevitUtils.AdjustInvalidInstanceParameterValues(_doc, cableTray, _type);

                // The model line is deleted only after the tray has been created; an exception
                // before this point keeps the line and returns null after the warning.
                _doc.Delete(line.Id);
                return cableTray;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error: Placing cable tray fitting failed:",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

        }
    }
}
