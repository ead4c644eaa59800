/*
 * Builds the management window: when product data is present it prepares the external event
 * wrapper, puts a Main view into the given window, sets its minimum size and shows it, then raises
 * an external event to set up the project.
 */
using System.IO;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using CalviRen;
using CalviRen.auth;
using CalviRen.externalEventHandler;
using CalviRen_UI.externalEvents;

namespace CalviRen_UI.apps
{
  public class GALNERELManagementUI
  {
    private Main main;

    public GALNERELManagementUI(Window window)
    {
      // Without a product model the window is left empty and never shown.
      if (Config.ProductModel != null)
      {
        ExternalEvents.SetupExternalEventHandlerWrapper();

        main = new Main(Config.ProductModel, window);
        window.Content = main;

        window.MinHeight = 700;
        window.MinWidth = 800;
        window.Show();

        SetUpProject();
      }
    }

    private void SetUpProject()
    {
      ExternalEventHandler_SetUpProject evhSetUpProject = new ExternalEventHandler_SetUpProject();
      // Raising defers project setup until Revit calls the handler in an API context.
      ExternalEvent extEvent = ExternalEvent.Create(evhSetUpProject);
      extEvent.Raise();
    }
  }
}
