/*
 * Builds the shared list of wrapped Revit external events that the UI uses to run work inside a
 * valid Revit API context. SetupExternalEventHandlerWrapper creates five handlers in turn. For
 * each one it creates an ExternalEvent and stores a wrapper that holds the handler's name, the
 * event and the handler. Each handler is set up in its own try block, so one failure is only
 * logged and the others are still added.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using CalviRen.externalEventHandler;
using TalteNex.Basics.logger;

namespace CalviRen_UI.externalEvents
{
    /// <summary>
    /// ExternalEvents delivers helper methods for specific Autodesk.Revit.UI.IExternalEventHandler derived classes.
    /// </summary>
    public abstract class ExternalEvents
    {
        // Cached wrapped external events
        public static List<ExternalEventWrapper> ExternalEventWrappers;

        /// <summary>
        /// Every call replaces ExternalEventWrappers with a new list, so wrappers from an earlier
        /// call are dropped. ExternalEvent.Create must be called from a valid Revit API context, so
        /// this has to run during startup or inside a command. If one step throws, the list holds
        /// fewer than five entries, and callers must not assume that a given handler is present.
        /// </summary>
        public static void SetupExternalEventHandlerWrapper() {
            // Create list with all wrapped external events
            ExternalEventWrappers = new List<ExternalEventWrapper>();
            // Wrapper that include ExternalEventHandler_ImportFamiliesFromRFA
            try {
                var importFamiliesHandler = new ExternalEventHandler_ImportFamiliesFromRFA();
                var importFamiliesEvent = ExternalEvent.Create(importFamiliesHandler);
                // The handler's own GetName value becomes the wrapper's name, and that name stays
                // stored with the event and the handler.
                var importFamiliesWrapper = new ExternalEventWrapper(importFamiliesHandler.GetName(), importFamiliesEvent, importFamiliesHandler);
                ExternalEventWrappers.Add(importFamiliesWrapper);
            }
            catch (Exception exc) {
                // A failure is logged and then swallowed, so setup carries on with the next
                // handler.
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Fittings", exc.Message);
            }

            // Wrapper that include ExternalEventHandler_CreateSchedule
            try {
                var createScheduleHandler = new ExternalEventHandler_CreateSchedule();
                var createScheduleEvent = ExternalEvent.Create(createScheduleHandler);
                var createScheduleWrapper = new ExternalEventWrapper(createScheduleHandler.GetName(), createScheduleEvent, createScheduleHandler);
                ExternalEventWrappers.Add(createScheduleWrapper);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Schedule", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_UpdateProducts
            try {
                var updateProductsHandler = new ExternalEventHandler_UpdateProducts();
                var updateProductsEvent = ExternalEvent.Create(updateProductsHandler);
                var updateProductsWrapper = new ExternalEventWrapper(updateProductsHandler.GetName(), updateProductsEvent, updateProductsHandler);
                ExternalEventWrappers.Add(updateProductsWrapper);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Update products", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_ShowTimestamps
            try {
                var showTimestampsHandler = new ExternalEventHandler_ShowTimestamps();
                var showTimestampsEvent = ExternalEvent.Create(showTimestampsHandler);
                var showTimestampsWrapper = new ExternalEventWrapper(showTimestampsHandler.GetName(), showTimestampsEvent, showTimestampsHandler);
                ExternalEventWrappers.Add(showTimestampsWrapper);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Show timestamps", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_CreateCableTray
            try {
                var createCableTrayHandler = new ExternalEventHandler_CreateCableTray();
                var createCableTrayEvent = ExternalEvent.Create(createCableTrayHandler);
                var createCableTrayWrapper = new ExternalEventWrapper(createCableTrayHandler.GetName(), createCableTrayEvent, createCableTrayHandler);
                ExternalEventWrappers.Add(createCableTrayWrapper);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Behaviour", exc.Message);
            }
        }
    }
}
