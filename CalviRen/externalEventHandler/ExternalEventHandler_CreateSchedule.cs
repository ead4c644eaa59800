/*
 * Revit external event handler that copies the schedule elements of a template project file into
 * the active document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.utils;
using System;
using System.IO;
using System.Reflection;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_CreateSchedule : IExternalEventHandler
    {
        public void Execute(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            // The template is resolved against the folder of the executing assembly, so the result
            // does not depend on the current working directory.
            string scheduleTemplate = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PathReferences.SCHEDULE_TEMPLATE);
            try
            {
                RevitUtils.CopyElementsFromSourceFile(doc, scheduleTemplate, BuiltInCategory.OST_Schedules);
            }
            catch (Exception)
            {
                // Any failure during the copy, whatever its cause, surfaces as one message that
                // names the resolved template path, so the user can check that the file exists.
                throw new Exception("Could not load the schedule from the template file.\n\nDoes following file exist?:\n\n" + scheduleTemplate);
            }
        }

        public string GetName()
        {
            return "ExternalEventHandler_CreateSchedule";
        }
    }
}
