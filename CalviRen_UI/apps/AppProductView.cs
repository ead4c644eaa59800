/*
 * Revit add-in entry point: on startup it loads the language dictionary, builds a ribbon button,
 * subscribes to document events and, on a background task, loads product data and synchronizes
 * family files, logging failures instead of failing startup. The ribbon command path ends in
 * ShowForm, which creates one Window hosting GALNERELManagementUI or restores the existing one.
 * Closing the window, closing a document or shutting down all route through GalnerelUIClose, which
 * clears the window and UI fields so the next ShowForm builds a fresh window. Document changes are
 * narrowed to cable trays and handed to an external event handler, which is raised so the work
 * runs in a Revit API context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

using CalviRen.externalEventHandler;
using CalviRen.internationalization;
using CalviRen_UI.commands;
using CalviRen_UI.externalEvents;
using CalviRen_UI.utils;
using TalteNex.Basics.logger;
using CalviRen.http;
using auth = CalviRen.auth;

namespace CalviRen_UI.apps
{
  public class AppProductView : IExternalApplication
  {
    /// <summary>
    /// necessary to open the GARSATRO-GALNEREL ui
    /// </summary>
    public Window window;

    /// <summary>
    /// necessary to open the GARSATRO-GALNEREL ui
    /// </summary>
    private GALNERELManagementUI galnerelUI;

    /// <summary>
    /// Executing assembly path
    /// </summary>
    private static string executingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

    /// <summary>
    /// Current application instance
    /// </summary>
    public static AppProductView thisApp = null;

    /// <summary>
    /// Created lazily on the first DocumentChanged notification and reused afterwards; the handler
    /// receives the trays before each Raise.
    /// </summary>
    private ExternalEvent extEvent_DocChanged;
    private ExternalEventHandler_DocHasChanged externalEventHandler_DocChanged;

    /// <summary>
    /// Revit shutdown event
    /// </summary>
    /// <param name="uiControlledApp"></param>
    /// <returns></returns>
    public Result OnShutdown(UIControlledApplication uiControlledApp)
    {
      // galnerelUI is set together with window in ShowForm, so nothing is closed when no window
      // was opened.
      if (galnerelUI != null)
      {
        GalnerelUIClose();
      }
      return Result.Succeeded;
    }

    /// <summary>
    /// Revit start event
    /// </summary>
    /// <param name="uiControlledApp"></param>
    /// <returns></returns>
    public Result OnStartup(UIControlledApplication uiControlledApp)
    {
      // The dictionary must be ready before CreateRibbonMenu, which reads the panel and button
      // titles from it.
      DataDictionary.InitializeLanguageDictionary(uiControlledApp.ControlledApplication.Language);

      CreateRibbonMenu(uiControlledApp);

      // The static reference lets code outside this class reach the running instance.
      thisApp = this;

      //Register Doc Changed Event
      uiControlledApp.ControlledApplication.DocumentChanged += cableTrayElementsHaveChanged;
      uiControlledApp.ControlledApplication.DocumentClosing += CloseGALNEREL;
      uiControlledApp.ControlledApplication.DocumentOpened += UpdateGARSATROProducts;

      // Config setup runs before the background task, and Task.Run keeps the loads from blocking
      // Revit startup.
      auth.Config.Setup();
      Task.Run(async () =>
      {
        // Each load has its own try, so a failed product data load still lets the family sync run.
        try
        {
          // load user-selected product data
          await DataService.LoadDataFromTableStorage();
        }
        catch (Exception e)
        {
          LogHelper.LogError(nameof(AppProductView), nameof(OnStartup), "Failed to load GARSATRO product data. " + e.Message);
        }

        try
        {
          // donwload new garsatro revit families
          await GalnerelService.SyncGARSATROFiles();
        }
        catch (Exception e)
        {
          LogHelper.LogError(nameof(AppProductView), nameof(OnStartup), "Failed to synchronize GARSATRO Revit families. " + e.Message);
        }
      });
      return Result.Succeeded;
    }

    /// <summary>
    /// Open the window for the active document
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    public void ShowForm(UIApplication uiApp)
    {
      // An unsaved document has an empty PathName; the exception stops the UI from opening.
      if (string.IsNullOrEmpty(uiApp.ActiveUIDocument.Document.PathName))
        throw new Exception("Please save the document before using the GARSATRO - GALNEREL management addin!");

      // A null ProductModel means no product data is available, so an error box is shown and no
      // window is created.
      if (auth.Config.ProductModel == null)
      {
        MessageBox.Show("Daten konnten nicht geladen werden. Bitte wenden Sie sich an TalteNex Digital (support@vendor.example).",
          "Fehler beim Laden der Daten:", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      // Only one window exists at a time; a later call restores and focuses it instead of building
      // another.
      if (window == null)
      {
        window = new Window();
        window.Closed += Window_Closed;
        // The constructor sets the window content and shows it.
        galnerelUI = new GALNERELManagementUI(window);
      }
      else
      {
        window.WindowState = WindowState.Normal;
        window.Focus();
      }
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      GalnerelUIClose();
    }

    /// <summary>
    /// Close GALNEREL UI
    /// </summary>
    public void GalnerelUIClose()
    {
      if (window != null)
      {
        window.Close();
        // Clearing both fields lets ShowForm build a new window next time.
        window = null;
        galnerelUI = null;
      }
    }

    private void CloseGALNEREL(object sender, DocumentClosingEventArgs e)
    {
      GalnerelUIClose();
    }

    private void UpdateGARSATROProducts(object sender, DocumentOpenedEventArgs e)
    {
      // The opened document is stored in Config, then the outdated-data check runs in the
      // background without being awaited.
      auth.Config.Document = e.Document;

      Task.Run(async () =>
      {
        await GalnerelService.CheckWhetherLocalDataIsOutdated();
      });
    }

    /// <summary>
    /// Create Ribbon Menu form UIControlledApplication
    /// </summary>
    /// <param name="uiApp">UIControlledApplication</param>
    public void CreateRibbonMenu(UIControlledApplication uiApp)
    {
      // Creates the tab and a panel in it whose title comes from the language dictionary.
      uiApp.CreateRibbonTab("Taltenex");
      RibbonPanel ribbonPanel = uiApp.CreateRibbonPanel("Taltenex", DataDictionary.GetValue("cableManagementSystems"));

      // GARSATRO Admin Button
      PushButtonData pbdGARSATROAdmin = new PushButtonData("ProductManager", DataDictionary.GetValue("productManager"), executingAssemblyPath,
        typeof(CmdOpenProductView).FullName)
      {
        Image = ExternalApplicationUtils.GetEmbeddedImage("CalviRen_UI.resources.TalteNex_x32.png"),
        LargeImage = ExternalApplicationUtils.GetEmbeddedImage("CalviRen_UI.resources.TalteNex_x32.png")
      };
      // The button runs CmdOpenProductView from this assembly's file; both icons use the same
      // embedded resource.
      ribbonPanel.AddItem(pbdGARSATROAdmin);
    }

    private void cableTrayElementsHaveChanged(object sender, DocumentChangedEventArgs args)
    {
      // Handler and event are created once and reused for every later change.
      if (extEvent_DocChanged == null)
      {
        externalEventHandler_DocChanged = new ExternalEventHandler_DocHasChanged();
        extEvent_DocChanged = ExternalEvent.Create(externalEventHandler_DocChanged);
      }

      ICollection<ElementId> updated = args.GetModifiedElementIds();
      // Modified ids are unfiltered while added ids are already limited to cable trays; both lists
      // are checked again in PassCableTrayElementsToEventHandler.
      ICollection<ElementId> added = args.GetAddedElementIds(new ElementCategoryFilter(BuiltInCategory.OST_CableTray));

      foreach (ElementId id in updated)
        System.Diagnostics.Debug.WriteLine($"Modified: {id.IntegerValue}");

      foreach (ElementId id in added)
        System.Diagnostics.Debug.WriteLine($"Added: {id.IntegerValue}");

      // Each list is handled separately, so one change can call Raise twice, once for modified and
      // once for added trays.
      CallDocChangedEvent(updated, args);
      CallDocChangedEvent(added, args);
    }

    private void CallDocChangedEvent(ICollection<ElementId> elements, DocumentChangedEventArgs args)
    {
      // Empty lists are skipped, and the event is raised only when at least one cable tray was
      // found.
      if (elements.Count > 0)
      {
        ICollection<CableTray> addedTrays = PassCableTrayElementsToEventHandler(elements, args);
        if (addedTrays.Count > 0)
        {
          externalEventHandler_DocChanged.AddedCableTrays(addedTrays);
          extEvent_DocChanged.Raise();
        }
      }
    }

    private ICollection<CableTray> PassCableTrayElementsToEventHandler(ICollection<ElementId> added, DocumentChangedEventArgs args)
    {
      ICollection<CableTray> cableTrays = new List<CableTray>();

      foreach (ElementId elementId in added)
      {
        // An element is kept only when its category is set, that category is cable tray and the
        // element is a CableTray instance.
        Element element = args.GetDocument().GetElement(elementId);

        if (element.Category != null)
        {
          if (element.Category.BuiltInCategory == BuiltInCategory.OST_CableTray)
          {
            if (element is CableTray)
            {
              cableTrays.Add(element as CableTray);
            }
          }
        }
      }

      return cableTrays;
    }
  }
}
