/*
 * Groups an external event, the handler it runs and a name, so they can be stored and passed
 * around as one object.
 */
using Autodesk.Revit.UI;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventWrapper
    {
        public IExternalEventHandler EventHandler { get; set; }
        public ExternalEvent ExternalEvent { get; set; }

        public string EventName { get; set; }

        public ExternalEventWrapper(string eventName, ExternalEvent externalEvent, IExternalEventHandler eventHandler)
        {
            this.EventName = eventName;
            this.EventHandler = eventHandler;
            this.ExternalEvent = externalEvent;
        }
    }
}
