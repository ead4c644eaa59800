using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen_UI.apps;
using TalteNex.Basics.logger;

namespace CalviRen_UI.commands {
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so any change to the model
    /// must run in a transaction started elsewhere.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdOpenProductView : IExternalCommand {
        public virtual Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            try {
                AppProductView.thisApp.ShowForm(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception e) {
                message = e.Message;
                return Result.Failed;
            }
        }
    }
}
