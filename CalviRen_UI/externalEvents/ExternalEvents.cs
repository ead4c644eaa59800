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

        public static void SetupExternalEventHandlerWrapper() {
            // Create list with all wrapped external events
            ExternalEventWrappers = new List<ExternalEventWrapper>();
            // Wrapper that include ExternalEventHandler_ImportFamiliesFromRFA
            try {
                var extEvent1 = new ExternalEventHandler_ImportFamiliesFromRFA();
                var externalEvent1 = ExternalEvent.Create(extEvent1);
                var extEventWrap1 = new ExternalEventWrapper(extEvent1.GetName(), externalEvent1, extEvent1);
                ExternalEventWrappers.Add(extEventWrap1);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Fittings", exc.Message);
            }

            // Wrapper that include ExternalEventHandler_CreateSchedule
            try {
                var extEvent2 = new ExternalEventHandler_CreateSchedule();
                var externalEvent2 = ExternalEvent.Create(extEvent2);
                var extEventWrap2 = new ExternalEventWrapper(extEvent2.GetName(), externalEvent2, extEvent2);
                ExternalEventWrappers.Add(extEventWrap2);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Schedule", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_UpdateProducts
            try {
                var extEvent5 = new ExternalEventHandler_UpdateProducts();
                var externalEvent5 = ExternalEvent.Create(extEvent5);
                var extEventWrap5 = new ExternalEventWrapper(extEvent5.GetName(), externalEvent5, extEvent5);
                ExternalEventWrappers.Add(extEventWrap5);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Update products", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_ShowTimestamps
            try {
                var extEvent6 = new ExternalEventHandler_ShowTimestamps();
                var externalEvent6 = ExternalEvent.Create(extEvent6);
                var extEventWrap6 = new ExternalEventWrapper(extEvent6.GetName(), externalEvent6, extEvent6);
                ExternalEventWrappers.Add(extEventWrap6);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Show timestamps", exc.Message);
            }
            // Wrapper that include ExternalEventHandler_CreateCableTray
            try {
                var extEvent7 = new ExternalEventHandler_CreateCableTray();
                var externalEvent7 = ExternalEvent.Create(extEvent7);
                var extEventWrap7 = new ExternalEventWrapper(extEvent7.GetName(), externalEvent7, extEvent7);
                ExternalEventWrappers.Add(extEventWrap7);
            }
            catch (Exception exc) {
                LogHelper.LogError("GALNERELManagementUI", "CreateGuiExternalEventHandlerWrapper - Behaviour", exc.Message);
            }
        }
    }
}
