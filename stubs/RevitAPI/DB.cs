// Stand-in for the Revit API (not Revit): elements, categories, the in-memory document, transactions, collectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Selection;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_CableTray = -2008130,
        OST_CableTrayFitting = -2008126,
        OST_ProjectInformation = -2003101,
        OST_Schedules = -2000573,
        OST_Lines = -2000051,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_GenericModel = -2000151,
    }

    public enum UnitSystem { Imperial, Metric }

    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId { get; } = new ElementId(-1L);
        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    public class Element
    {
        internal Document _doc;
        internal bool _valid = true;
        internal string _name = "";
        internal BuiltInCategory _cat = BuiltInCategory.INVALID;
        internal ElementId _typeId = ElementId.InvalidElementId;
        internal ElementId _levelId = ElementId.InvalidElementId;
        internal List<Parameter> _params = new List<Parameter>();

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document => _doc;
        public bool IsValidObject => _valid && _doc != null && !_doc._closed;
        public Category Category => _cat == BuiltInCategory.INVALID || _doc == null ? null : _doc.Settings.Categories.get_Item(_cat);
        public ElementId LevelId => _levelId;
        public virtual Location Location => null;
        public ParameterSet Parameters => new ParameterSet(_params);
        public ElementId GetTypeId() => _typeId;

        public virtual string Name
        {
            get => _name;
            set
            {
                string old = _name;
                if (old == value) return;
                _doc?.Change(this, () => _name = old);
                _name = value;
            }
        }

        public Parameter LookupParameter(string name) => _params.FirstOrDefault(p => p.Definition.Name == name);

        public ElementId ChangeTypeId(ElementId typeId)
        {
            Element type = _doc.GetElement(typeId);
            if (!(type is ElementType) || type.GetType() != _doc.GetElement(_typeId)?.GetType())
                throw new Rx.ArgumentException("The type is not valid for this element.");
            ElementId old = _typeId;
            if (old == typeId) return Id;
            _doc.Change(this, () => _typeId = old);
            _typeId = typeId;
            return Id;
        }

        internal Element CloneRaw()
        {
            Element c = (Element)MemberwiseClone();
            c.Id = ElementId.InvalidElementId;
            c._valid = true;
            c._params = _params.Select(p => p.CloneFor(c)).ToList();
            return c;
        }

        internal virtual IEnumerable<Connector> AllConnectors => Enumerable.Empty<Connector>();
    }

    public class ElementType : Element
    {
        public virtual string FamilyName => "";

        public ElementType Duplicate(string name)
        {
            _doc.CheckModifiable();
            if (string.IsNullOrEmpty(name) || _doc._elements.Values.Any(e => e.GetType() == GetType() && e._cat == _cat && e.Name == name))
                throw new Rx.ArgumentException("The name \"" + name + "\" is already in use for this element type.");
            ElementType copy = (ElementType)CloneRaw();
            copy._name = name;
            return _doc.Add(copy);
        }
    }

    public class Category
    {
        // Names in English, German and French; Revit in any other language is given the English names here.
        internal static readonly (BuiltInCategory Bic, string En, string De, string Fr)[] All =
        {
            (BuiltInCategory.OST_CableTray, "Cable Trays", "Kabeltrassen", "Chemins de câbles"),
            (BuiltInCategory.OST_CableTrayFitting, "Cable Tray Fittings", "Kabeltrassen-Formteile", "Raccords de chemin de câbles"),
            (BuiltInCategory.OST_ProjectInformation, "Project Information", "Projektinformationen", "Informations sur le projet"),
            (BuiltInCategory.OST_Schedules, "Schedules", "Bauteillisten", "Nomenclatures"),
            (BuiltInCategory.OST_Lines, "Lines", "Linien", "Lignes"),
            (BuiltInCategory.OST_Levels, "Levels", "Ebenen", "Niveaux"),
            (BuiltInCategory.OST_Views, "Views", "Ansichten", "Vues"),
            (BuiltInCategory.OST_GenericModel, "Generic Models", "Allgemeines Modell", "Modèles génériques"),
        };

        readonly Document _doc;
        internal Category(Document doc, BuiltInCategory bic) { _doc = doc; BuiltInCategory = bic; }

        public BuiltInCategory BuiltInCategory { get; }
        public ElementId Id => new ElementId(BuiltInCategory);
        public string Name
        {
            get
            {
                var c = All.First(a => a.Bic == BuiltInCategory);
                return _doc.Application.Language switch { LanguageType.German => c.De, LanguageType.French => c.Fr, _ => c.En };
            }
        }
        public bool AllowsBoundParameters => true;
        public Category Parent => null;

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);

        // Accepts "OST_CableTray", "Cable Trays" or "Kabeltrassen".
        internal static BuiltInCategory Parse(string name)
        {
            foreach (var c in All)
                if (string.Equals(name, c.Bic.ToString(), StringComparison.OrdinalIgnoreCase) || string.Equals(name, c.En, StringComparison.OrdinalIgnoreCase) || string.Equals(name, c.De, StringComparison.OrdinalIgnoreCase))
                    return c.Bic;
            throw new Rx.ArgumentException("Unknown category: " + name);
        }

        internal static string EnglishName(BuiltInCategory bic) => All.First(a => a.Bic == bic).En;
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        readonly List<Category> _cats;
        internal CategoryNameMap(Document doc) { _cats = Category.All.Select(c => new Category(doc, c.Bic)).ToList(); }
        public int Size => _cats.Count;
        public Category get_Item(BuiltInCategory category) => _cats.FirstOrDefault(c => c.BuiltInCategory == category);
        public Category get_Item(string name) => _cats.FirstOrDefault(c => c.Name == name);
        public bool Contains(string name) => get_Item(name) != null;
        public IEnumerator<Category> GetEnumerator() => _cats.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CategorySet : IEnumerable<Category>
    {
        internal readonly List<Category> _cats = new List<Category>();
        public int Size => _cats.Count;
        public bool IsEmpty => _cats.Count == 0;
        public bool Contains(Category category) => category != null && _cats.Any(c => c.BuiltInCategory == category.BuiltInCategory);
        public bool Insert(Category category)
        {
            if (category == null || Contains(category)) return false;
            _cats.Add(category);
            return true;
        }
        public IEnumerator<Category> GetEnumerator() => _cats.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new CategoryNameMap(doc); }
        public CategoryNameMap Categories { get; }
    }

    public class ElementSet : IEnumerable<Element>
    {
        readonly List<Element> _items = new List<Element>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Element element) { if (_items.Contains(element)) return false; _items.Add(element); return true; }
        public bool Contains(Element element) => _items.Contains(element);
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
        /// <summary>
        /// Always InvalidElementId in this stub, even for references into linked models. Revit
        /// gives the id of the element inside the link for such references.
        /// </summary>
        public ElementId LinkedElementId => ElementId.InvalidElementId;
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory _cat;
        readonly bool _inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { _cat = category; _inverted = inverted; }
        internal override bool Passes(Element e) => (e._cat == _cat) != _inverted;
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        internal override bool Passes(Element e) => _type.IsInstanceOfType(e);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document _doc;
        readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _doc = document; }

        FilteredElementCollector Where(Func<Element, bool> f) { _filters.Add(f); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e._cat == category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => (long)e._cat == categoryId.Value);
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => this.Count();

        public IEnumerator<Element> GetEnumerator()
        {
            if (_filters.Count == 0)
                throw new Rx.InvalidOperationException("The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            return _doc._elements.Values.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        readonly Document _doc;
        string _name;
        TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, null) { }
        public Transaction(Document document, string name) { _doc = document ?? throw new Rx.ArgumentNullException("document"); _name = name; }

        /// <summary>
        /// Always true in this stub, even after Dispose, unlike Revit, where a disposed transaction
        /// object reports false.
        /// </summary>
        public bool IsValidObject => true;
        public string GetName() => _name;
        public void SetName(string name) { _name = name; }
        public TransactionStatus GetStatus() => _status;
        public bool HasStarted() => _status == TransactionStatus.Started;
        public bool HasEnded() => _status == TransactionStatus.Committed || _status == TransactionStatus.RolledBack;

        public TransactionStatus Start() => Start(_name);
        public TransactionStatus Start(string transactionName)
        {
            if (_status == TransactionStatus.Started) throw new Rx.InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(transactionName)) throw new Rx.InvalidOperationException("The transaction does not have a valid name assigned yet.");
            if (_doc._tx != null || _doc._closed || _doc._readOnlyEvent)
                throw new Rx.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet, or the document is in a state in which it cannot start a new transaction.");
            _name = transactionName;
            _doc._tx = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(true);
        public TransactionStatus RollBack() => End(false);

        TransactionStatus End(bool commit)
        {
            if (_status != TransactionStatus.Started) throw new Rx.InvalidOperationException("The transaction has not been started yet.");
            _status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
            _doc.EndTransaction(commit, _name);
            return _status;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class Document
    {
        internal readonly Application _app;
        internal readonly SortedDictionary<long, Element> _elements = new SortedDictionary<long, Element>();
        internal Transaction _tx;
        internal bool _loading, _closed, _readOnlyEvent, _dirty;
        internal string _path;
        internal readonly Selection _selection;
        internal View _activeView;
        long _nextId = 100;
        readonly List<Action> _undo = new List<Action>();
        readonly List<ElementId> _added = new List<ElementId>(), _modified = new List<ElementId>(), _deleted = new List<ElementId>();

        internal Document(Application app, string path)
        {
            _app = app;
            _path = path ?? "";
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            Create = new Autodesk.Revit.Creation.Document(this);
            _selection = new Selection();
            Load(() =>
            {
                ProjectInformation = Add(new ProjectInfo { _name = "Project Information", _cat = BuiltInCategory.OST_ProjectInformation });
                Add(new View { _name = "{3D}", _cat = BuiltInCategory.OST_Views, _viewType = ViewType.ThreeD });
            });
        }

        public Application Application => _app;
        public Autodesk.Revit.Creation.Document Create { get; }
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; private set; }
        public string PathName => _path;
        public string Title => Path.GetFileNameWithoutExtension(_path.Split('\\', '/').Last());
        /// <summary>
        /// Always false in this stub, unlike Revit, which reports true for family documents.
        /// </summary>
        public bool IsFamilyDocument => false;
        /// <summary>
        /// Always false in this stub, unlike Revit, which reports true for documents opened
        /// read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsModifiable => _tx != null;
        public bool IsModified => _dirty;
        public bool IsValidObject => !_closed;
        /// <summary>
        /// When no valid active view is set, this stub falls back to the first 3D view in the
        /// document. Revit instead gives the view that is actually active, which may be null.
        /// </summary>
        public View ActiveView => _activeView != null && _activeView.IsValidObject ? _activeView : _elements.Values.OfType<View>().FirstOrDefault(v => v.ViewType == ViewType.ThreeD);

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out Element e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            foreach (ElementId id in elementIds)
            {
                if (deleted.Contains(id)) continue;
                Element e = GetElement(id) ?? throw new Rx.ArgumentException("The element " + id + " does not exist in the document.");
                if (e is ProjectInfo) throw new Rx.ArgumentException("The element cannot be deleted.");
                Remove(e, deleted);
            }
            return deleted;
        }

        void Remove(Element e, List<ElementId> deleted)
        {
            if (!_elements.ContainsKey(e.Id.Value)) return;
            foreach (Connector c in e.AllConnectors)
                foreach (Connector r in c._refs.ToList()) c.DisconnectFrom(r);
            _elements.Remove(e.Id.Value);
            e._valid = false;
            deleted.Add(e.Id);
            if (!_loading)
            {
                _deleted.Add(e.Id);
                _undo.Add(() => { _elements[e.Id.Value] = e; e._valid = true; });
            }
            foreach (Element d in _elements.Values.ToList())
                if (d.GetTypeId() == e.Id || d.LevelId == e.Id || (d is FamilySymbol fs && fs._family == e))
                    Remove(d, deleted);
        }

        public bool LoadFamily(string filename) => LoadFamily(filename, out _);

        // Stand-in family file: lines "category: Cable Tray Fittings" and "symbol: <name>" (repeatable); '#' starts a comment.
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            CheckModifiable();
            if (!File.Exists(filename)) return false;
            string name = Path.GetFileNameWithoutExtension(filename.Split('\\', '/').Last());
            if (_elements.Values.OfType<Family>().Any(f => f.Name == name)) return false;
            var cat = BuiltInCategory.OST_GenericModel;
            var symbols = new List<string>();
            foreach (string raw in File.ReadAllLines(filename))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                if (line.StartsWith("#") || colon < 0) continue;
                string key = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                if (key == "category") cat = Category.Parse(value);
                else if (key == "symbol") symbols.Add(value);
            }
            if (symbols.Count == 0) symbols.Add(name);
            family = AddFamily(name, cat, symbols);
            return true;
        }

        internal Family AddFamily(string name, BuiltInCategory cat, IEnumerable<string> symbols)
        {
            Family family = Add(new Family { _name = name, _famCat = cat });
            foreach (string s in symbols)
                Add(new FamilySymbol { _name = s, _family = family, _cat = cat });
            return family;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(_path)) throw new Rx.InvalidOperationException("The document has not been saved yet; use SaveAs.");
            SaveAs(_path);
        }

        public void SaveAs(string filepath)
        {
            if (_tx != null) throw new Rx.InvalidOperationException("The document cannot be saved while a transaction is open.");
            ProjectFile.Write(this, filepath);
            _path = filepath;
            _dirty = false;
        }

        public bool Close() => Close(true);

        public bool Close(bool saveModified)
        {
            if (_tx != null) throw new Rx.InvalidOperationException("The document cannot be closed while a transaction is open.");
            _app.RaiseDocumentClosing(this);
            if (saveModified && _dirty && _path != "") Save();
            _closed = true;
            _app._docs.Remove(this);
            if (_app._activeUIDoc?.Document == this) _app._activeUIDoc = null;
            return true;
        }

        // ---- stand-in internals ----

        internal void Load(Action action)
        {
            _loading = true;
            try { action(); }
            finally { _loading = false; }
        }

        internal void CheckModifiable()
        {
            if (_closed) throw new Rx.InvalidOperationException("The document is closed.");
            if (_tx == null && !_loading)
                throw new Rx.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        // Records a modification of e (may be null) with the action that undoes it.
        internal void Change(Element e, Action undo)
        {
            if (e != null && e.Id == ElementId.InvalidElementId) return;
            CheckModifiable();
            if (_loading) return;
            _undo.Add(undo);
            if (e != null && !_added.Contains(e.Id) && !_modified.Contains(e.Id)) _modified.Add(e.Id);
        }

        internal T Add<T>(T e) where T : Element
        {
            CheckModifiable();
            e._doc = this;
            e._valid = true;
            e.Id = new ElementId(_nextId++);
            _elements[e.Id.Value] = e;
            foreach (BindingMap.Entry b in ParameterBindings._entries) ApplyBinding(b, e, false);
            if (!_loading)
            {
                _added.Add(e.Id);
                _undo.Add(() => { _elements.Remove(e.Id.Value); e._valid = false; });
            }
            return e;
        }

        internal void ApplyBinding(BindingMap.Entry b, Element e, bool track)
        {
            if (!b.Categories.Contains(e._cat) || (e is ElementType) != b.IsType || e.LookupParameter(b.Definition.Name) != null) return;
            var p = new Parameter(e, b.Definition, null, b.Guid);
            if (track) Change(e, () => e._params.Remove(p));
            e._params.Add(p);
        }

        internal void EndTransaction(bool commit, string name)
        {
            var added = _added.Where(id => !_deleted.Contains(id)).ToList();
            var modified = _modified.Where(id => !_deleted.Contains(id)).ToList();
            var deleted = _deleted.Where(id => !_added.Contains(id)).ToList();
            if (!commit)
                for (int i = _undo.Count - 1; i >= 0; i--) _undo[i]();
            _undo.Clear(); _added.Clear(); _modified.Clear(); _deleted.Clear();
            _tx = null;
            if (!commit || added.Count + modified.Count + deleted.Count == 0) return;
            _dirty = true;
            _readOnlyEvent = true;
            try { _app.RaiseDocumentChanged(new DocumentChangedEventArgs(this, added, modified, deleted, name)); }
            finally { _readOnlyEvent = false; }
        }

        internal FamilyInstance NewFitting(Func<CableTrayType, FamilySymbol> pick, string kind, params Connector[] cons)
        {
            CheckModifiable();
            if (cons.Any(c => c == null)) throw new Rx.ArgumentNullException("connector");
            Element tray = cons[0].Owner;
            FamilySymbol symbol = GetElement(tray.GetTypeId()) is CableTrayType type ? pick(type) : null;
            if (symbol == null)
                throw new Rx.InvalidOperationException("Failed to insert " + kind + ": no " + kind + " fitting is defined for the cable tray type.");
            XYZ origin = cons[0].Origin;
            if (cons.Any(c => !c.Origin.IsAlmostEqualTo(origin, 1e-6)))
                throw new Rx.InvalidOperationException("Failed to insert " + kind + ": the connectors are not at the same location.");
            if (kind == "tee" && !cons[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(cons[1].CoordinateSystem.BasisZ.Negate(), 1e-6))
                throw new Rx.InvalidOperationException("Failed to insert tee: the first two connectors must be on the main run.");

            // A fitting that already joins exactly these connectors is kept; other fittings at these connectors are replaced.
            var existing = cons.SelectMany(c => c._refs).Select(r => r.Owner).OfType<FamilyInstance>().Distinct().ToList();
            if (existing.Count == 1 && existing[0].GetTypeId() == symbol.Id && existing[0]._connectors.Count == cons.Length
                && cons.All(c => c._refs.Any(r => r.Owner == existing[0])))
                return existing[0];
            if (existing.Count > 0) Delete(existing.Select(f => f.Id).ToList());
            foreach (Connector a in cons)
                foreach (Connector b in cons)
                    if (a.IsConnectedTo(b)) a.DisconnectFrom(b);

            var fitting = new FamilyInstance { _typeId = symbol.Id, _cat = symbol._cat, _levelId = tray.LevelId, _point = origin };
            Add(fitting);
            foreach (Connector c in cons)
            {
                var fc = new Connector(fitting, fitting._connectors.Count, origin, c.CoordinateSystem.BasisZ.Negate());
                fitting._connectors.Add(fc);
                fc.ConnectTo(c);
            }
            return fitting;
        }
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    // Only imported by the add-in; extensible storage itself is not stood in for.
    public class Schema
    {
        Schema() { }
    }
}
