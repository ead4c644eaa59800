using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using System;
using System.Windows;
using CalviRen.modeling.cableTrays.interfaces;
using CalviRen.modeling.fittings;
using CalviRen.utils;

namespace CalviRen.modeling.cableTrays
{
    /// <summary>
    /// Draws a chain of trays from picked points. The end point of each tray becomes the start
    /// point of the next.
    /// </summary>
    public class BehaviourPickPoints : ICableTrayDesignBehaviour
    {
        private XYZ[] _endPoints;
        private UIApplication _uiApp;
        private UIDocument _uidoc;
        private Document _doc;
        private CableTrayType _type;
        private CableTrayFittingCreator _fittingCreator;

        public BehaviourPickPoints(UIApplication uiApp, CableTrayType type)
        {
            _uiApp = uiApp;
            _doc = uiApp.ActiveUIDocument.Document;
            _uidoc = uiApp.ActiveUIDocument;
            _type = type;
            _fittingCreator = new CableTrayFittingCreator(_doc);
            // Index 0 is the start and index 1 the end. Null means that point has not been picked
            // yet.
            _endPoints = new XYZ[2];    //start- and end-point
        }

        /// <summary>
        /// Create cable-arrangement element by picking 2 points
        /// </summary>
        public void DesignCableTrays()
        {
            // Only 3D and floor plan views are supported. Other views return without any message.
            if (_uiApp.ActiveUIDocument.ActiveView.ViewType != ViewType.ThreeD && _uiApp.ActiveUIDocument.ActiveView.ViewType != ViewType.FloorPlan) return;

            StartDrawingProcess();
        }

        /// <summary>
        /// Draw a cable tray by picking two points on the screen
        /// and commit a transaction whenever pressing ESC
        /// </summary>
        public void StartDrawingProcess()
        {
            // One transaction covers the whole chain. All trays drawn in this call are committed
            // together once picking ends.
            using (Transaction tx = new Transaction(_doc))
            {
                tx.Start("create cable tray element by selecting a model line");

                CableTray cableTray;
                // The loop ends when a pick is cancelled or a tray cannot be created. Trays placed
                // before that are still committed.
                while ((cableTray = DrawCableTray()) is not null)
                {
                    CableTrayFittingRelations cableTrayFittingRelations = new CableTrayFittingRelations(_doc);

                    // Set references before the new instance can be pushed into the queue for updates fittings
                    cableTrayFittingRelations.SetStaticFittingReferences(_type);
                    
                    // Push new cable-tray type instance
                    _fittingCreator.CableTraysToBeConnected.Add(cableTray);

                    // Commit the update process to process new elements in queue
                    _fittingCreator.CreateFittings();
                }

                tx.Commit();
            }

            // Clearing the start makes the next call ask for a new start point instead of
            // continuing the old chain.
            _endPoints[0] = null;
        }
        
    /// <summary>
    /// Draw a cable tray by picking two points on the screen
    /// </summary>
    /// <returns>Newly create cable tray</returns>
    private CableTray DrawCableTray()
    {
        try
        {
            if (!PickEndPoints()) return null;

            // create model line
            Line line = Line.CreateBound(_endPoints[0], _endPoints[1]);
            // The temporary model line only supplies a level id for the tray. It needs a sketch
            // plane on the active view and is deleted after the tray is placed.
            ModelLine modelLine = _doc.Create.NewModelCurve(line, _uidoc.ActiveView.SketchPlane) as ModelLine;

            // Place Cable Tray
            CableTray cableTray = CableTray.Create(_doc, _type.Id, _endPoints[0], _endPoints[1], modelLine.LevelId);

            // assign user definded values
            RevitUtils.AdjustInvalidInstanceParameterValues(_doc, cableTray, _type);

            // delete helping model line
            _doc.Delete(modelLine.Id);

            // update start point of the next cable tray serving as the end point of the previous cable tray
            _endPoints[0] = _endPoints[1];
            // The start already holds the previous end. Clearing the end forces a fresh end pick
            // for the next tray.
            _endPoints[1] = null;
                
            return cableTray;
        }
        catch (Exception ex)
        {
            // Any failure, including in the helper line or the parameter adjustment, shows this
            // warning and ends the drawing loop.
            MessageBox.Show(ex.Message, "Error: Placing cable tray fitting failed:", MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
    }

    /// <summary>
    /// Pick a start and end point for cable tray placement
    /// </summary>
    /// <returns></returns>
    private bool PickEndPoints()
    {
        // pick endpoints
        if (_endPoints[0] == null)
        {
            // Asked only when no start point is kept, that is, for the first tray of a chain.
            _endPoints[0] = RevitUISelection.PickAPoint(_uidoc, "Pick start point:");

            if (_endPoints[0] == null) return false;
        }

        _endPoints[1] = RevitUISelection.PickAPoint(_uidoc, "Pick end point:");

        // Cancelling the end pick returns false, which ends the loop in StartDrawingProcess.
        if (_endPoints[1] == null) return false;

        return true;
    }
    }
}
