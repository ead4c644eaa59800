// Stand-in for the Revit API (not Revit): the application, its events, and the event argument classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5, Chinese_Simplified = 6,
        Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11, Polish = 12, Hungarian = 13, Brazilian_Portuguese = 14, English_GB = 15,
    }

    public class Application
    {
        internal const double ShortCurveToleranceValue = 0.00256026455729167;
        internal readonly List<Document> _docs = new List<Document>();
        internal UIDocument _activeUIDoc;

        // Stand-in only: Revit creates the application itself.
        public Application() { }

        public LanguageType Language { get; set; } = LanguageType.English_USA;
        /// <summary>
        /// This is a fixed value in this stub; Revit reports the version that is actually running.
        /// </summary>
        public string VersionNumber => "2024";
        public double ShortCurveTolerance => ShortCurveToleranceValue;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string SharedParametersFilename { get; set; } = "";

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

        /// <summary>
        /// The unitSystem argument is ignored in this stub, whereas Revit creates an imperial or
        /// metric project from it.
        /// </summary>
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            var doc = new Document(this, "");
            doc.Load(() => Level.Create(doc, 0));
            _docs.Add(doc);
            return doc;
        }

        /// <summary>
        /// openOptions is ignored in this stub; Revit applies the options when it opens the file.
        /// </summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions) => OpenDocumentFile(modelPath._path);

        // Reads the stand-in project format (see ProjectFile); PathName keeps the path exactly as given. Raises DocumentOpened.
        public Document OpenDocumentFile(string fileName)
        {
            Document open = _docs.FirstOrDefault(d => string.Equals(d.PathName, fileName, StringComparison.OrdinalIgnoreCase));
            if (open != null) return open;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) throw new Rx.FileArgumentNotFoundException("The file does not exist: " + fileName);
            var doc = new Document(this, fileName);
            doc.Load(() => ProjectFile.Read(doc, fileName));
            _docs.Add(doc);
            RaiseDocumentOpened(doc);
            return doc;
        }

        // Stand-in only: raise the events as Revit does when a document is opened or about to close.
        public void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        public void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
    }

    // Shares the events and settings of the Application it wraps.
    public class ControlledApplication
    {
        readonly Application _app;
        internal ControlledApplication(Application app) { _app = app; }

        public LanguageType Language => _app.Language;
        public string VersionNumber => _app.VersionNumber;
        public Autodesk.Revit.Creation.Application Create => _app.Create;
        public string SharedParametersFilename { get => _app.SharedParametersFilename; set => _app.SharedParametersFilename = value; }
        public DefinitionFile OpenSharedParameterFile() => _app.OpenSharedParameterFile();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => _app.DocumentChanged += value; remove => _app.DocumentChanged -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => _app.DocumentOpened += value; remove => _app.DocumentOpened -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => _app.DocumentClosing += value; remove => _app.DocumentClosing -= value; }

        // Stand-in only.
        public void RaiseDocumentOpened(Document document) => _app.RaiseDocumentOpened(document);
        public void RaiseDocumentClosing(Document document) => _app.RaiseDocumentClosing(document);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        readonly Document _doc;
        readonly List<ElementId> _added, _modified, _deleted;
        readonly string _transaction;

        internal DocumentChangedEventArgs(Document doc, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted, string transaction)
        {
            _doc = doc; _added = added; _modified = modified; _deleted = deleted; _transaction = transaction;
        }

        public Document GetDocument() => _doc;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) => _added.Where(id => filter.Passes(_doc.GetElement(id))).ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) => _modified.Where(id => filter.Passes(_doc.GetElement(id))).ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
        public IList<string> GetTransactionNames() => new List<string> { _transaction };
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
