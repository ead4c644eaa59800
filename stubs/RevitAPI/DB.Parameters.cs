// Stand-in for the Revit API (not Revit): units, specs, parameters, shared parameter files, bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Force { get; } = new ForgeTypeId("autodesk.spec.aec.structural:force-2.0.0");
        public static ForgeTypeId LinearForce { get; } = new ForgeTypeId("autodesk.spec.aec.structural:linearForce-2.0.0");
        public static ForgeTypeId Mass { get; } = new ForgeTypeId("autodesk.spec.aec.structural:mass-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec.aec:number-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
            public static ForgeTypeId Url { get; } = new ForgeTypeId("autodesk.spec.string:url-2.0.0");
        }

        public static class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");
        }

        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Decimeters { get; } = new ForgeTypeId("autodesk.unit.unit:decimeters-1.0.1");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId SquareMillimeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMillimeters-1.0.1");
        public static ForgeTypeId SquareCentimeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareCentimeters-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId Kilograms { get; } = new ForgeTypeId("autodesk.unit.unit:kilograms-1.0.0");
        public static ForgeTypeId Newtons { get; } = new ForgeTypeId("autodesk.unit.unit:newtons-1.0.1");
        public static ForgeTypeId Kilonewtons { get; } = new ForgeTypeId("autodesk.unit.unit:kilonewtons-1.0.1");
        public static ForgeTypeId NewtonsPerMeter { get; } = new ForgeTypeId("autodesk.unit.unit:newtonsPerMeter-1.0.1");
        public static ForgeTypeId KilonewtonsPerMeter { get; } = new ForgeTypeId("autodesk.unit.unit:kilonewtonsPerMeter-1.0.1");
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data-1.0.0");
    }

    // Internal units: length ft, area ft², force kg·ft/s², linear force kg/s², mass kg.
    public static class UnitUtils
    {
        static readonly Dictionary<ForgeTypeId, double> _perUnit = new Dictionary<ForgeTypeId, double>
        {
            [UnitTypeId.Feet] = 1, [UnitTypeId.Millimeters] = 1 / 304.8, [UnitTypeId.Centimeters] = 1 / 30.48,
            [UnitTypeId.Decimeters] = 1 / 3.048, [UnitTypeId.Meters] = 1 / 0.3048,
            [UnitTypeId.SquareFeet] = 1, [UnitTypeId.SquareMillimeters] = 1 / (304.8 * 304.8),
            [UnitTypeId.SquareCentimeters] = 1 / (30.48 * 30.48), [UnitTypeId.SquareMeters] = 1 / (0.3048 * 0.3048),
            [UnitTypeId.Kilograms] = 1, [UnitTypeId.Newtons] = 1 / 0.3048, [UnitTypeId.Kilonewtons] = 1000 / 0.3048,
            [UnitTypeId.NewtonsPerMeter] = 1, [UnitTypeId.KilonewtonsPerMeter] = 1000,
        };

        static double Factor(ForgeTypeId unit) =>
            unit != null && _perUnit.TryGetValue(unit, out double f) ? f : throw new Rx.ArgumentException("unitTypeId is not a measurable unit.");

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
    }

    // Spec table: short name (project file), shared parameter file token, storage, display unit.
    internal static class Specs
    {
        internal static readonly (ForgeTypeId Id, string Name, string Token, StorageType Storage, ForgeTypeId Unit, string Symbol)[] All =
        {
            (SpecTypeId.String.Text, "Text", "TEXT", StorageType.String, null, null),
            (SpecTypeId.String.Url, "Url", "URL", StorageType.String, null, null),
            (SpecTypeId.Length, "Length", "LENGTH", StorageType.Double, UnitTypeId.Millimeters, "mm"),
            (SpecTypeId.Area, "Area", "AREA", StorageType.Double, UnitTypeId.SquareMeters, "m²"),
            (SpecTypeId.Force, "Force", "FORCE", StorageType.Double, UnitTypeId.Kilonewtons, "kN"),
            (SpecTypeId.LinearForce, "LinearForce", "LINEAR_FORCE", StorageType.Double, UnitTypeId.KilonewtonsPerMeter, "kN/m"),
            (SpecTypeId.Mass, "Mass", "MASS", StorageType.Double, UnitTypeId.Kilograms, "kg"),
            (SpecTypeId.Number, "Number", "NUMBER", StorageType.Double, null, null),
            (SpecTypeId.Int.Integer, "Integer", "INTEGER", StorageType.Integer, null, null),
            (SpecTypeId.Boolean.YesNo, "YesNo", "YESNO", StorageType.Integer, null, null),
        };

        internal static ForgeTypeId Parse(string s)
        {
            foreach (var e in All)
                if (string.Equals(s, e.Name, StringComparison.OrdinalIgnoreCase) || s == e.Token || s == e.Id.TypeId) return e.Id;
            throw new Rx.ArgumentException("Unknown parameter data type: " + s);
        }

        internal static (ForgeTypeId Id, string Name, string Token, StorageType Storage, ForgeTypeId Unit, string Symbol) Of(ForgeTypeId spec) =>
            All.FirstOrDefault(e => e.Id == spec) is var e && e.Id != null ? e : All[7];
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public abstract class Definition
    {
        internal ForgeTypeId _spec;
        public string Name { get; internal set; }
        public ForgeTypeId GetDataType() => _spec;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId spec) { Name = name; _spec = spec; }
    }

    public class ExternalDefinition : Definition
    {
        public Guid GUID { get; internal set; }
        public DefinitionGroup OwnerGroup { get; internal set; }
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
        public string Description { get; internal set; } = "";
    }

    public class ExternalDefinitionCreationOptions
    {
        ForgeTypeId _spec;
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; _spec = dataType; }
        public string Name { get; set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public bool UserModifiable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
        public ForgeTypeId GetDataType() => _spec;
        public void SetDataType(ForgeTypeId dataType) { _spec = dataType; }
    }

    public class Parameter
    {
        internal readonly Element _owner;
        internal object _value;
        readonly Guid _guid;

        // value null gives the empty value: "" / 0 / InvalidElementId.
        internal Parameter(Element owner, Definition definition, object value, Guid guid = default, StorageType storage = StorageType.None, bool readOnly = false)
        {
            _owner = owner;
            Definition = definition;
            StorageType = storage != StorageType.None ? storage : Specs.Of(definition.GetDataType()).Storage;
            _guid = guid;
            IsReadOnly = readOnly;
            _value = value ?? (StorageType == StorageType.String ? "" : StorageType == StorageType.Double ? 0.0 : StorageType == StorageType.Integer ? (object)0 : ElementId.InvalidElementId);
        }

        internal Parameter CloneFor(Element owner) => new Parameter(owner, Definition, _value, _guid, StorageType, IsReadOnly);

        public Definition Definition { get; }
        public Element Element => _owner;
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool IsShared => _guid != Guid.Empty;
        public Guid GUID => IsShared ? _guid : throw new Rx.InvalidOperationException("The parameter is not a shared parameter.");
        public bool HasValue => true;

        public double AsDouble() => _value is double d ? d : _value is int i ? i : 0;
        public int AsInteger() => _value is int i ? i : 0;
        public string AsString() => _value as string;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    var spec = Specs.Of(Definition.GetDataType());
                    double v = spec.Unit == null ? AsDouble() : UnitUtils.ConvertFromInternalUnits(AsDouble(), spec.Unit);
                    return v.ToString("0.###", CultureInfo.InvariantCulture) + (spec.Symbol == null ? "" : " " + spec.Symbol);
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId: return _owner.Document?.GetElement(AsElementId())?.Name ?? "";
                default: return AsString();
            }
        }

        public bool Set(double value) => Put(StorageType.Double, value);
        public bool Set(int value) => Put(StorageType.Integer, value);
        public bool Set(string value) => Put(StorageType.String, value ?? "");
        public bool Set(ElementId value) => Put(StorageType.ElementId, value ?? ElementId.InvalidElementId);

        bool Put(StorageType storage, object value)
        {
            if (IsReadOnly) throw new Rx.InvalidOperationException("The parameter is read-only.");
            _owner.Document?.CheckModifiable();
            if (storage != StorageType) return false;
            if (Equals(_value, value)) return true;
            object old = _value;
            _owner.Document?.Change(_owner, () => _value = old);
            _value = value;
            return true;
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        readonly List<Parameter> _items;
        internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Written and read in Revit's tab-separated shared parameter file format (GROUP and PARAM lines).
    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; Groups = new DefinitionGroups(this); }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var file = new DefinitionFile(path);
            var lines = File.ReadAllLines(path).Select(l => l.Split('\t')).ToList();
            foreach (string[] f in lines.Where(f => f[0] == "GROUP" && f.Length >= 3))
                file.Groups._items.Add(new DefinitionGroup(file, int.Parse(f[1], CultureInfo.InvariantCulture), f[2]));
            foreach (string[] f in lines.Where(f => f[0] == "PARAM" && f.Length >= 6))
            {
                DefinitionGroup g = file.Groups._items.First(x => x._id.ToString(CultureInfo.InvariantCulture) == f[5]);
                g.Definitions._items.Add(new ExternalDefinition
                {
                    GUID = Guid.Parse(f[1]), Name = f[2], _spec = Specs.Parse(f[3]), OwnerGroup = g,
                    Visible = f.Length <= 6 || f[6] != "0", Description = f.Length > 7 ? f[7] : "", UserModifiable = f.Length <= 8 || f[8] != "0",
                });
            }
            return file;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            sb.Append("# This is a Revit shared parameter file.\r\n# Do not edit manually.\r\n*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\n");
            foreach (DefinitionGroup g in Groups) sb.Append("GROUP\t" + g._id + "\t" + g.Name + "\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n");
            foreach (DefinitionGroup g in Groups)
                foreach (ExternalDefinition d in g.Definitions)
                    sb.Append(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, Specs.Of(d.GetDataType()).Token, "", g._id.ToString(CultureInfo.InvariantCulture),
                        d.Visible ? "1" : "0", d.Description, d.UserModifiable ? "1" : "0", "0") + "\r\n");
            File.WriteAllText(Filename, sb.ToString());
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly DefinitionFile _file;
        internal readonly List<DefinitionGroup> _items = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { _file = file; }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public DefinitionGroup get_Item(string name) => _items.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || get_Item(name) != null) throw new Rx.ArgumentException("A group named \"" + name + "\" already exists.");
            var g = new DefinitionGroup(_file, _items.Count == 0 ? 1 : _items.Max(x => x._id) + 1, name);
            _items.Add(g);
            _file.Save();
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal readonly int _id;
        internal DefinitionGroup(DefinitionFile file, int id, string name) { _id = id; Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionFile _file;
        readonly DefinitionGroup _group;
        internal readonly List<Definition> _items = new List<Definition>();
        internal Definitions(DefinitionFile file, DefinitionGroup group) { _file = file; _group = group; }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        public bool Contains(Definition definition) => _items.Contains(definition);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (string.IsNullOrEmpty(options.Name) || get_Item(options.Name) != null)
                throw new Rx.ArgumentException("A definition named \"" + options.Name + "\" already exists in the group.");
            Guid guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
            if (_file.Groups.SelectMany(g => g.Definitions).Cast<ExternalDefinition>().Any(d => d.GUID == guid))
                throw new Rx.ArgumentException("The GUID " + guid + " is already used in the shared parameter file.");
            var def = new ExternalDefinition
            {
                Name = options.Name, _spec = options.GetDataType(), GUID = guid, OwnerGroup = _group,
                Visible = options.Visible, UserModifiable = options.UserModifiable, Description = options.Description ?? "",
            };
            _items.Add(def);
            _file.Save();
            return def;
        }

        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null) { }
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public class BindingMap
    {
        internal class Entry
        {
            internal Definition Definition;
            internal Guid Guid;
            internal bool IsType;
            internal List<BuiltInCategory> Categories;
            internal ElementBinding Binding;
        }

        readonly Document _doc;
        internal readonly List<Entry> _entries = new List<Entry>();
        internal BindingMap(Document doc) { _doc = doc; }

        public int Size => _entries.Count;
        public bool IsEmpty => _entries.Count == 0;
        public bool Contains(Definition key) => key != null && _entries.Any(e => e.Definition.Name == key.Name);
        public Binding get_Item(Definition key) => _entries.FirstOrDefault(e => e.Definition.Name == key?.Name)?.Binding;

        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);

        // Afterwards the instances (InstanceBinding) or types (TypeBinding) of the categories carry the parameter.
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            if (key == null || item == null) throw new Rx.ArgumentNullException(key == null ? "key" : "item");
            _doc.CheckModifiable();
            if (Contains(key) || !(item is ElementBinding eb) || eb.Categories.IsEmpty) return false;
            var entry = new Entry
            {
                Definition = new InternalDefinition(key.Name, key.GetDataType()),
                Guid = (key as ExternalDefinition)?.GUID ?? Guid.Empty,
                IsType = item is TypeBinding,
                Categories = eb.Categories.Select(c => c.BuiltInCategory).ToList(),
                Binding = eb,
            };
            _doc.Change(null, () => _entries.Remove(entry));
            _entries.Add(entry);
            foreach (Element e in _doc._elements.Values) _doc.ApplyBinding(entry, e, true);
            return true;
        }
    }
}
