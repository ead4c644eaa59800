/*
 * Revit external event handler that repairs invalid instance parameter values of cable trays
 * queued since its last run. Callers queue trays through AddedCableTrays and raise the event.
 * Execute handles the whole queue in one transaction and then empties it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using CalviRen.utils;
using System.Collections.Generic;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_DocHasChanged : IExternalEventHandler
    {
        private readonly List<CableTray> _cableTrays = new List<CableTray>();

        public void AddedCableTrays(ICollection<CableTray> cableTrays)
        {
            _cableTrays.AddRange(cableTrays);
        }

        public void Execute(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            using (Transaction t = new Transaction(doc))
            {
                t.Start("adjust the parameter values of changed cable trays");
                foreach (CableTray cableTray in _cableTrays)
                {
                    // A tray deleted between queuing and execution is no longer valid and is
                    // skipped rather than touched.
                    if (!cableTray.IsValidObject) continue;
                    // Each tray is checked against its own type, looked up from its type id.
                    RevitUtils.AdjustInvalidInstanceParameterValues(doc, cableTray, (CableTrayType)doc.GetElement(cableTray.GetTypeId()));
                }
                t.Commit();
            }
            // The queue is cleared only after Commit, so each queued entry is handled once. If the
            // transaction throws, the queue is kept.
            _cableTrays.Clear();
        }

        public string GetName()
        {
            return "ExternalEventHandler_DocHasChanged";
        }
    }
}
