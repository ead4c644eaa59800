// Stand-in for the Revit API (not Revit): cable trays, their types, and the creation factories (doc.Create, app.Create).
using System;
using Autodesk.Revit.DB;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB.Electrical
{
    public enum CableTrayShape { Undefined = -1, Ladder = 0, SolidBottom = 1, Trough = 2, Channel = 3, Basket = 4 }

    public class CableTrayType : MEPCurveType
    {
        internal CableTrayShape _shape;
        internal bool _withFitting;
        internal ElementId _elbow = ElementId.InvalidElementId, _tee = ElementId.InvalidElementId, _cross = ElementId.InvalidElementId,
            _transition = ElementId.InvalidElementId, _union = ElementId.InvalidElementId;

        public CableTrayShape ShapeType => _shape;
        public bool IsWithFitting => _withFitting;
        public override string FamilyName => _withFitting ? "Cable Tray with Fittings" : "Cable Tray without Fittings";

        public FamilySymbol Elbow { get => Get(_elbow); set => Set(_elbow, value, v => _elbow = v); }
        public FamilySymbol Tee { get => Get(_tee); set => Set(_tee, value, v => _tee = v); }
        public FamilySymbol Cross { get => Get(_cross); set => Set(_cross, value, v => _cross = v); }
        public FamilySymbol Transition { get => Get(_transition); set => Set(_transition, value, v => _transition = v); }
        public FamilySymbol Union { get => Get(_union); set => Set(_union, value, v => _union = v); }

        FamilySymbol Get(ElementId id) => _doc?.GetElement(id) as FamilySymbol;

        void Set(ElementId old, FamilySymbol symbol, Action<ElementId> assign)
        {
            ElementId id = symbol?.Id ?? ElementId.InvalidElementId;
            if (id == old) return;
            _doc?.Change(this, () => assign(old));
            assign(id);
        }

        // Stand-in only: Revit has no factory for cable tray types (they come from templates or are duplicated).
        public static CableTrayType Create(Document doc, string name, CableTrayShape shape, bool isWithFitting) =>
            doc.Add(new CableTrayType { _name = name, _shape = shape, _withFitting = isWithFitting, _cat = BuiltInCategory.OST_CableTray });
    }

    public class CableTray : MEPCurve
    {
        internal const double DefaultWidth = 200 / 304.8, DefaultHeight = 60 / 304.8;

        internal CableTray(Curve curve) : base(curve) { }

        // Width and Height come from the type's "Width"/"Height" parameters when it has them (> 0), else 200 mm x 60 mm.
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            document.CheckModifiable();
            if (!(document.GetElement(cableTrayType) is CableTrayType type)) throw new Rx.ArgumentException("cableTrayType is not a cable tray type.");
            if (!(document.GetElement(levelId) is Level)) throw new Rx.ArgumentException("levelId is not a level.");
            var tray = new CableTray(Line.CreateBound(startPoint, endPoint)) { _typeId = type.Id, _levelId = levelId, _cat = BuiltInCategory.OST_CableTray };
            tray._params.Add(new Parameter(tray, new InternalDefinition("Width", SpecTypeId.Length), FromType(type, "Width", DefaultWidth)));
            tray._params.Add(new Parameter(tray, new InternalDefinition("Height", SpecTypeId.Length), FromType(type, "Height", DefaultHeight)));
            return document.Add(tray);
        }

        static double FromType(CableTrayType type, string name, double fallback)
        {
            Parameter p = type.LookupParameter(name);
            return p != null && p.StorageType == StorageType.Double && p.AsDouble() > 0 ? p.AsDouble() : fallback;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB.Electrical;

    public class Document
    {
        readonly Autodesk.Revit.DB.Document _doc;
        internal Document(Autodesk.Revit.DB.Document doc) { _doc = doc; }

        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) => _doc.NewFitting(t => t.Elbow, "elbow", connector1, connector2);
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) => _doc.NewFitting(t => t.Union, "union", connector1, connector2);
        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) => _doc.NewFitting(t => t.Transition, "transition", connector1, connector2);
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) => _doc.NewFitting(t => t.Tee, "tee", connector1, connector2, connector3);
        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            _doc.NewFitting(t => t.Cross, "cross", connector1, connector2, connector3, connector4);

        /// <summary>
        /// This stub checks neither for an open transaction nor that the curve lies in the sketch
        /// plane, both of which Revit enforces by throwing. It also always creates a ModelLine,
        /// whereas Revit creates the model curve class that matches the curve kind.
        /// </summary>
        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            if (geometryCurve == null || sketchPlane == null) throw new Rx.ArgumentNullException(geometryCurve == null ? "geometryCurve" : "sketchPlane");
            return _doc.Add(new ModelLine { _curve = geometryCurve, SketchPlane = sketchPlane, _levelId = sketchPlane.LevelId, _cat = BuiltInCategory.OST_Lines, _name = "Model Lines" });
        }
    }

    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding() => new InstanceBinding();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding() => new TypeBinding();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
