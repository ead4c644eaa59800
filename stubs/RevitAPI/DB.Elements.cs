// Stand-in for the Revit API (not Revit): geometry, element classes, connectors, copying, model paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    // No Equals/GetHashCode override: Revit compares XYZ by reference.
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? new XYZ(0, 0, 0) : Divide(l); }
        public bool IsZeroLength() => GetLength() == 0;
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) =>
            Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };
        public bool IsIdentity => Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
        public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        internal static Transform Frame(XYZ origin, XYZ z)
        {
            XYZ x = XYZ.BasisZ.CrossProduct(z);
            if (x.GetLength() < 1e-9) x = z.CrossProduct(XYZ.BasisX);
            x = x.Normalize();
            return new Transform { Origin = origin, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
        }
    }

    public abstract class Curve
    {
        internal XYZ _p0, _p1;
        /// <summary>
        /// Always true in this stub, where every curve is a bound line; Revit gives false for an
        /// unbound curve.
        /// </summary>
        public bool IsBound => true;
        public double Length => _p0.DistanceTo(_p1);
        public XYZ GetEndPoint(int index) => index == 0 ? _p0 : index == 1 ? _p1 : throw new Rx.ArgumentOutOfRangeException("index");
        /// <summary>
        /// This stub always returns a Line between the moved endpoints, whereas Revit returns a
        /// curve of the same kind as the original, such as an arc for an arc.
        /// </summary>
        public Curve CreateTransformed(Transform transform) => Line.CreateBound(transform.OfPoint(_p0), transform.OfPoint(_p1));
    }

    public class Line : Curve
    {
        public XYZ Origin => _p0;
        public XYZ Direction => (_p1 - _p0).Normalize();

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null) throw new Rx.ArgumentNullException("endpoint");
            if (endpoint1.DistanceTo(endpoint2) < Autodesk.Revit.ApplicationServices.Application.ShortCurveToleranceValue)
                throw new Rx.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            return new Line { _p0 = endpoint1, _p1 = endpoint2 };
        }
    }

    /// <summary>
    /// Empty in this stub; Revit's Location also offers Move and Rotate.
    /// </summary>
    public class Location { }

    public class LocationCurve : Location
    {
        readonly Element _owner;
        Curve _curve;
        internal LocationCurve(Element owner, Curve curve) { _owner = owner; _curve = curve; }
        public Curve Curve
        {
            get => _curve;
            set { Curve old = _curve; _owner.Document?.Change(_owner, () => _curve = old); _curve = value; }
        }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
        /// <summary>
        /// Always 0 in this stub; Revit reports the instance's actual rotation about its point.
        /// </summary>
        public double Rotation => 0;
    }

    public class Family : Element
    {
        internal BuiltInCategory _famCat;
        public Category FamilyCategory => _doc?.Settings.Categories.get_Item(_famCat);
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(_doc._elements.Values.OfType<FamilySymbol>().Where(s => s._family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        internal Family _family;
        public Family Family => _family;
        public override string FamilyName => _family?.Name ?? "";
        /// <summary>
        /// IsActive is always true and Activate does nothing in this stub; in Revit a symbol can be
        /// inactive and must be activated before instances of it are placed.
        /// </summary>
        public bool IsActive => true;
        public void Activate() { }
    }

    public class FamilyInstance : Element
    {
        internal XYZ _point;
        internal List<Connector> _connectors = new List<Connector>();
        public FamilySymbol Symbol => _doc?.GetElement(_typeId) as FamilySymbol;
        public override string Name { get => Symbol?.Name ?? ""; set => throw new Rx.InvalidOperationException("The name of an instance cannot be set."); }
        public override Location Location => new LocationPoint(_point);
        internal override IEnumerable<Connector> AllConnectors => _connectors;
    }

    public class Level : Element
    {
        public double Elevation { get; set; }

        public static Level Create(Document document, double elevation)
        {
            int n = document._elements.Values.OfType<Level>().Count() + 1;
            return document.Add(new Level { Elevation = elevation, _name = "Level " + n, _cat = BuiltInCategory.OST_Levels });
        }
    }

    public class ProjectInfo : Element { }

    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6,
        ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11, EngineeringPlan = 115, AreaPlan = 116, Section = 117, Detail = 118,
    }

    public class View : Element
    {
        internal ViewType _viewType;
        SketchPlane _sketchPlane;
        public ViewType ViewType => _viewType;
        /// <summary>
        /// Always false in this stub; Revit returns true for view templates.
        /// </summary>
        public bool IsTemplate => false;

        // Defaults to a work plane on the document's first level.
        public SketchPlane SketchPlane
        {
            get
            {
                if (_sketchPlane == null && _doc?._elements.Values.OfType<Level>().FirstOrDefault() is Level level)
                    _sketchPlane = new SketchPlane { _doc = _doc, _levelId = level.Id, _name = level.Name };
                return _sketchPlane;
            }
            set => _sketchPlane = value;
        }
    }

    public class ViewSchedule : View
    {
        public ViewSchedule() { _viewType = ViewType.Schedule; _cat = BuiltInCategory.OST_Schedules; }
    }

    public class SketchPlane : Element
    {
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            Element level = document.GetElement(levelId) as Level ?? throw new Rx.ArgumentException("levelId is not a level.");
            return document.Add(new SketchPlane { _levelId = levelId, _name = level.Name });
        }
    }

    public abstract class CurveElement : Element
    {
        internal Curve _curve;
        public SketchPlane SketchPlane { get; internal set; }
        public Curve GeometryCurve
        {
            get => _curve;
            set { Curve old = _curve; _doc?.Change(this, () => _curve = old); _curve = value; }
        }
        public override Location Location => new LocationCurve(this, _curve);
    }

    public class ModelCurve : CurveElement { }

    public class ModelLine : ModelCurve { }

    public class MEPCurveType : ElementType { }

    public class MEPCurve : Element
    {
        internal LocationCurve _location;
        internal Connector[] _ends;

        internal MEPCurve(Curve curve)
        {
            _location = new LocationCurve(this, curve);
            _ends = new[] { new Connector(this, 0), new Connector(this, 1) };
        }

        public override Location Location => _location;
        public ConnectorManager ConnectorManager => new ConnectorManager(this, _ends);
        public override string Name { get => _doc?.GetElement(_typeId)?.Name ?? ""; set => throw new Rx.InvalidOperationException("The name of an instance cannot be set."); }
        internal override IEnumerable<Connector> AllConnectors => _ends;
    }

    public class Connector
    {
        readonly int _end = -1;
        readonly XYZ _point, _direction;
        internal readonly List<Connector> _refs = new List<Connector>();

        internal Connector(MEPCurve owner, int end) { Owner = owner; Id = end; _end = end; }
        internal Connector(Element owner, int id, XYZ point, XYZ direction) { Owner = owner; Id = id; _point = point; _direction = direction; }

        public Element Owner { get; }
        public int Id { get; }
        public bool IsConnected => _refs.Count > 0;
        public ConnectorSet AllRefs => new ConnectorSet(_refs);
        public bool IsConnectedTo(Connector connector) => _refs.Contains(connector);

        public XYZ Origin => _end < 0 ? _point : ((MEPCurve)Owner)._location.Curve.GetEndPoint(_end);

        // BasisZ points out of the element: along the tray, away from its other end.
        public Transform CoordinateSystem
        {
            get
            {
                if (_end < 0) return Transform.Frame(_point, _direction);
                Curve c = ((MEPCurve)Owner)._location.Curve;
                return Transform.Frame(Origin, (c.GetEndPoint(_end) - c.GetEndPoint(1 - _end)).Normalize());
            }
        }

        public void ConnectTo(Connector connector)
        {
            if (connector == null) throw new Rx.ArgumentNullException("connector");
            if (IsConnectedTo(connector) || connector == this) return;
            Owner.Document.Change(Owner, () => _refs.Remove(connector));
            Owner.Document.Change(connector.Owner, () => connector._refs.Remove(this));
            _refs.Add(connector);
            connector._refs.Add(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            if (!IsConnectedTo(connector)) return;
            Owner.Document.Change(Owner, () => _refs.Add(connector));
            Owner.Document.Change(connector.Owner, () => connector._refs.Add(this));
            _refs.Remove(connector);
            connector._refs.Remove(this);
        }
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        readonly List<Connector> _items;
        internal ConnectorSet(IEnumerable<Connector> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(Connector item) => _items.Contains(item);
        public IEnumerator<Connector> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConnectorManager
    {
        readonly Connector[] _connectors;
        internal ConnectorManager(Element owner, Connector[] connectors) { Owner = owner; _connectors = connectors; }
        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(_connectors);
        public Connector Lookup(int index) => _connectors.FirstOrDefault(c => c.Id == index);
    }

    public class CopyPasteOptions { }

    public class OpenOptions { }

    public class ModelPath
    {
        internal readonly string _path;
        internal ModelPath(string path) { _path = path; }
        public bool Empty => string.IsNullOrEmpty(_path);
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new ModelPath(strPath);
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path._path;
    }

    public static class ElementTransformUtils
    {
        // Copies elements with what they depend on (types, fitting families, levels); types and families of the same name are reused.
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            destinationDocument.CheckModifiable();
            var map = new Dictionary<Element, Element>();
            return elementsToCopy.Select(id => Copy(sourceDocument.GetElement(id) ?? throw new Rx.ArgumentException("The element " + id + " does not exist."), destinationDocument, transform ?? Transform.Identity, map).Id).ToList();
        }

        static Element Copy(Element e, Document dest, Transform t, Dictionary<Element, Element> map)
        {
            if (e == null) return null;
            if (map.TryGetValue(e, out Element done)) return done;
            Element existing = null;
            if (e is Family f)
                existing = dest._elements.Values.OfType<Family>().FirstOrDefault(x => x.Name == f.Name);
            else if (e is FamilySymbol s)
                existing = dest._elements.Values.OfType<FamilySymbol>().FirstOrDefault(x => x.FamilyName == s.FamilyName && x.Name == s.Name);
            else if (e is ElementType || e is Level)
                existing = dest._elements.Values.FirstOrDefault(x => x.GetType() == e.GetType() && x._cat == e._cat && x.Name == e.Name);
            if (existing != null) return map[e] = existing;
            if (e is ProjectInfo || (e is View && !(e is ViewSchedule))) throw new Rx.ArgumentException("The element cannot be copied.");

            Element c;
            if (e is MEPCurve tray)
            {
                c = new CableTray(tray._location.Curve.CreateTransformed(t));
                c._params = tray._params.Select(p => p.CloneFor(c)).ToList();
                c._cat = e._cat;
            }
            else c = e.CloneRaw();
            if (c is FamilyInstance fi) { fi._point = t.OfPoint(fi._point); fi._connectors = new List<Connector>(); }
            if (c is CurveElement ce) ce._curve = ce._curve.CreateTransformed(t);
            if (c is FamilySymbol cs) cs._family = (Family)Copy(cs._family, dest, t, map);
            if (c is CableTrayType ct)
            {
                ElementId MapId(ElementId id) => Copy(e._doc.GetElement(id), dest, t, map)?.Id ?? ElementId.InvalidElementId;
                ct._elbow = MapId(ct._elbow); ct._tee = MapId(ct._tee); ct._cross = MapId(ct._cross);
                ct._transition = MapId(ct._transition); ct._union = MapId(ct._union);
            }
            if (c is ViewSchedule)
                while (dest._elements.Values.OfType<ViewSchedule>().Any(v => v.Name == c._name)) c._name += " Copy 1";
            c._typeId = Copy(e._doc.GetElement(e._typeId), dest, t, map)?.Id ?? ElementId.InvalidElementId;
            if (e._doc.GetElement(e._levelId) is Level level)
                c._levelId = (dest._elements.Values.OfType<Level>().FirstOrDefault(l => l.Name == level.Name)
                    ?? dest._elements.Values.OfType<Level>().FirstOrDefault() ?? Copy(level, dest, t, map)).Id;
            map[e] = c;
            return dest.Add(c);
        }
    }
}
