/*
 * Places fittings for a collected list of cable trays in three fixed stages: crossings, then tees,
 * then one-to-one fittings. The first two stages each split the trays through CableTraySplitter
 * and replace the stored list with the splitter's result, so each later stage works on the pieces
 * the earlier one produced. All created fitting instances are gathered into one returned list.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;

using CalviRen.modeling.cableTrays;
using CalviRen.modeling.fittings.interfaces;
using CalviRen.utils;

using System.Windows;

namespace CalviRen.modeling.fittings
{
    public class CableTrayFittingCreator : IFitting
    {
        Document _doc;
        List<CableTray> _cableTraysToBeConnected;
        /// <summary>
        /// Callers fill this list before CreateFittings; the crossing and tee stages overwrite it
        /// with their split results.
        /// </summary>
        public List<CableTray> CableTraysToBeConnected { get => _cableTraysToBeConnected; set => _cableTraysToBeConnected = value; }

        public CableTrayFittingCreator(Document doc)
        {
            _doc = doc;
            _cableTraysToBeConnected = new List<CableTray>();
        }

        public List<FamilyInstance> CreateFittings()
        {
            List<FamilyInstance> fittings = new List<FamilyInstance>();
            try
            {
                fittings.AddRange(CreateCrossings());
                fittings.AddRange(CreateTees());
                fittings.AddRange(Create1To1Fittings());
                return fittings;
            }
            catch (System.Exception ex)
            {
                // Any exception in a stage shows a warning and returns null, so fittings collected
                // earlier in this call are not returned even though they were created in the
                // document.
                MessageBox.Show(ex.Message, "Error: Placing cable tray fitting failed:",
                  MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
        }

        private List<FamilyInstance> CreateCrossings()
        {
            CableTraySplitter splitter = new CableTraySplitter(_doc);
            // The reassignment keeps the tee and one-to-one stages working on the split trays
            // rather than the original list.
            _cableTraysToBeConnected = splitter.SplitCrossingCableTrays(_cableTraysToBeConnected);
            IFittingCreation crossFittingCreator = new CrossFittingCreator(_doc);
            return crossFittingCreator.CreateFittings(_cableTraysToBeConnected);
        }

        private List<FamilyInstance> CreateTees()
        {
            CableTraySplitter splitter = new CableTraySplitter(_doc);
            _cableTraysToBeConnected = splitter.SplitPerpendicularCableTrays(_cableTraysToBeConnected);
            IFittingCreation teeFittingCreator = new TeeFittingCreator(_doc);
            return teeFittingCreator.CreateFittings(_cableTraysToBeConnected);
        }

        private List<FamilyInstance> Create1To1Fittings()
        {
            // No splitting happens here; union, transition or elbow is chosen per shared end by
            // EndToEndFittingCreator.
            IFittingCreation unionFittingCreator = new EndToEndFittingCreator(_doc);
            return unionFittingCreator.CreateFittings(_cableTraysToBeConnected);
        }
    }
}
