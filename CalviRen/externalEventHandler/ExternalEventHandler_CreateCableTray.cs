/*
 * Revit external event handler that builds a cable tray from the product and design behaviour set
 * on it in advance. Main.CreateCableTray fills both properties and then raises the event, and
 * Revit calls Execute later in an API context.
 */
using Autodesk.Revit.UI;
using CalviRen.garsatroProductModel;
using CalviRen.modeling.cableTrays;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_CreateCableTray : IExternalEventHandler
    {
        public CableTrayProduct Product { get; set; }
        public CableTrayCreator.CableTrayDesignBehaviour Behaviour { get; set; }

        public void Execute(UIApplication uiApp)
        {
            // A new creator is built on each run, so no creator state carries over between events;
            // Product and Behaviour keep their values until they are next assigned.
            CableTrayCreator cableTrayCreator = new CableTrayCreator(uiApp, Product);
            if (cableTrayCreator.SetBehaviour(Behaviour))
                cableTrayCreator.CreateCableTray();
        }

        public string GetName()
        {
            return "ExternalEventHandler_CreateCableTray";
        }
    }
}
