// Stand-in for the Revit API (not Revit): UI application/document, selection, external commands and events, ribbon, attributes, exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        // Stand-in only: Revit creates the command data itself.
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public class ExternalEvent : IDisposable
    {
        static readonly List<ExternalEvent> _pending = new List<ExternalEvent>();
        readonly IExternalEventHandler _handler;
        ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("handler"));

        public bool IsPending { get { lock (_pending) return _pending.Contains(this); } }

        public ExternalEventRequest Raise()
        {
            lock (_pending)
            {
                if (_pending.Contains(this)) return ExternalEventRequest.Pending;
                _pending.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        public void Dispose() { lock (_pending) _pending.Remove(this); }

        // Stand-in only: runs the raised handlers in order, as Revit does when idle, including ones raised meanwhile
        // (at most maxRuns). Returns how many ran. An exception from a handler propagates; the rest stay pending.
        public static int RunPending(UIApplication uiApp, int maxRuns = 100)
        {
            int ran = 0;
            while (ran < maxRuns)
            {
                ExternalEvent next;
                lock (_pending)
                {
                    if (_pending.Count == 0) break;
                    next = _pending[0];
                    _pending.RemoveAt(0);
                }
                ran++;
                next._handler.Execute(uiApp);
            }
            return ran;
        }
    }

    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }

        // The setter is stand-in only (makes a document the active one); all UIApplications of one Application share it.
        public UIDocument ActiveUIDocument { get => Application._activeUIDoc; set => Application._activeUIDoc = value; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Document doc = Application.OpenDocumentFile(fileName);
            return ActiveUIDocument = new UIDocument(doc);
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection => Document._selection;

        // Defaults to the document's 3D view "{3D}".
        public View ActiveView { get => Document.ActiveView; set => Document._activeView = value; }
    }

    public class UIControlledApplication
    {
        readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        // Stand-in only: Revit creates it itself.
        public UIControlledApplication(Application application) { ControlledApplication = new ControlledApplication(application); }
        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " already exists.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // Unlike Revit, which throws when the named tab has not been created or already holds
            // a panel of that name, this stub creates a missing tab silently and allows duplicate
            // panel names.
            if (!_tabs.ContainsKey(tabName)) _tabs[tabName] = new List<RibbonPanel>();
            var panel = new RibbonPanel(panelName);
            _tabs[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs.TryGetValue(tabName, out var p) ? p.ToList() : new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public IList<RibbonItem> GetItems() => _items.ToList();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Every item data becomes a PushButton here, so data that is not PushButtonData gives
            // a button with null ClassName and AssemblyName. Revit instead creates the item type
            // that matches the data, and rejects a name already used in the panel, which this stub
            // does not check.
            var item = new PushButton(itemData);
            _items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; }
        public string Name { get; }
        public string ItemText { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(RibbonItemData data) : base(data) { ClassName = (data as PushButtonData)?.ClassName; AssemblyName = (data as PushButtonData)?.AssemblyName; }
        public string ClassName { get; }
        public string AssemblyName { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4, LinkedElement = 5, Subelement = 6 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        ICollection<ElementId> _ids = new List<ElementId>();

        // Stand-in only: the user's answers, taken in order: XYZ for PickPoint, Element or Reference for PickObject,
        // IEnumerable<Element> (or one Element) for PickElementsByRectangle. Empty queue = the user pressed Esc.
        public Queue<object> Picks { get; } = new Queue<object>();

        object Next()
        {
            if (Picks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return Picks.Dequeue();
        }

        public XYZ PickPoint() => PickPoint(null);
        public XYZ PickPoint(string statusPrompt) => (XYZ)Next();

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, null);
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);

        // Picks the filter does not allow are skipped, as the user cannot pick them.
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                object pick = Next();
                // The objectType and statusPrompt arguments are ignored, and the filter's
                // AllowReference is never called: a queued Reference is returned unfiltered, and a
                // queued Element always becomes a whole-element reference. Revit uses objectType
                // to decide what the user may pick and consults AllowReference for it.
                if (pick is Reference r) return r;
                var e = (Element)pick;
                if (selectionFilter == null || selectionFilter.AllowElement(e)) return new Reference(e);
            }
        }

        public IList<Element> PickElementsByRectangle() => PickElementsByRectangle(null, null);
        public IList<Element> PickElementsByRectangle(string statusPrompt) => PickElementsByRectangle(null, statusPrompt);
        public IList<Element> PickElementsByRectangle(ISelectionFilter selectionFilter) => PickElementsByRectangle(selectionFilter, null);

        public IList<Element> PickElementsByRectangle(ISelectionFilter selectionFilter, string statusPrompt)
        {
            object pick = Next();
            IEnumerable<Element> elements = pick is Element single ? new[] { single } : (IEnumerable<Element>)pick;
            return elements.Where(e => selectionFilter == null || selectionFilter.AllowElement(e)).ToList();
        }

        public ICollection<ElementId> GetElementIds() => _ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { _ids = elementIds.ToList(); }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException { public ApplicationException(string message) : base(message) { } }
    public class OperationCanceledException : ApplicationException { public OperationCanceledException(string message) : base(message) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException(string message) : base(message) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string message) : base(message) { } }
    public class ArgumentException : ApplicationException { public ArgumentException(string message) : base(message) { } }
    public class ArgumentNullException : ArgumentException { public ArgumentNullException(string paramName) : base("The input argument \"" + paramName + "\" of function is null.") { } }
    public class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException(string paramName) : base("The input argument \"" + paramName + "\" is out of range.") { } }
    public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string message) : base(message) { } }
    public class FileArgumentNotFoundException : ArgumentException { public FileArgumentNotFoundException(string message) : base(message) { } }
}
