// Stand-in for the Revit API (not Revit): the stand-in's JSON project file (see README.md), read by OpenDocumentFile, written by Save/SaveAs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rx = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    internal static class ProjectFile
    {
        static IEnumerable<JObject> Items(JObject root, string key) => (root[key] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        static XYZ Point(JToken t) => new XYZ((double)t[0], (double)t[1], (double)t[2]);
        static JArray Point(XYZ p) => new JArray(p.X, p.Y, p.Z);

        internal static void Read(Document doc, string path)
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            var all = doc._elements.Values;

            foreach (JObject j in Items(root, "levels"))
                Level.Create(doc, (double?)j["elevation"] ?? 0).Name = (string)j["name"];
            if (!all.OfType<Level>().Any()) Level.Create(doc, 0);
            Level LevelOf(JObject j) => all.OfType<Level>().FirstOrDefault(l => l.Name == (string)j["level"]) ?? all.OfType<Level>().First();

            foreach (JObject j in Items(root, "families"))
                doc.AddFamily((string)j["name"], Category.Parse((string)j["category"]), ((JArray)j["symbols"])?.Select(s => (string)s).ToList() ?? new List<string> { (string)j["name"] });

            foreach (JObject j in Items(root, "parameterBindings"))
            {
                // Revit's ExternalDefinition has no public constructor and its GUID is read-only;
                // there a definition comes from a shared parameter file, while here one is built
                // directly from the JSON entry.
                var def = new ExternalDefinition { Name = (string)j["name"], _spec = Specs.Parse((string)j["type"]), GUID = j["guid"] != null ? Guid.Parse((string)j["guid"]) : Guid.Empty };
                var cats = new CategorySet();
                foreach (JToken c in (JArray)j["categories"]) cats.Insert(doc.Settings.Categories.get_Item(Category.Parse((string)c)));
                doc.ParameterBindings.Insert(def, (string)j["binding"] == "Instance" ? new InstanceBinding(cats) : (Binding)new TypeBinding(cats));
            }

            if (root["projectInformation"] is JObject info) SetParameters(doc.ProjectInformation, info);

            FamilySymbol Symbol(JToken t)
            {
                if (t == null || t.Type == JTokenType.Null) return null;
                string[] parts = ((string)t).Split(new[] { ':' }, 2);
                return all.OfType<FamilySymbol>().FirstOrDefault(s => s.FamilyName == parts[0] && (parts.Length == 1 || s.Name == parts[1]))
                    ?? throw new Rx.ArgumentException("Unknown family symbol: " + t);
            }

            foreach (JObject j in Items(root, "cableTrayTypes"))
            {
                var type = CableTrayType.Create(doc, (string)j["name"], (CableTrayShape)Enum.Parse(typeof(CableTrayShape), (string)j["shape"] ?? "Ladder", true), (bool?)j["withFittings"] ?? true);
                type.Elbow = Symbol(j["elbow"]); type.Tee = Symbol(j["tee"]); type.Cross = Symbol(j["cross"]);
                type.Transition = Symbol(j["transition"]); type.Union = Symbol(j["union"]);
                SetParameters(type, j["parameters"] as JObject);
            }

            foreach (JObject j in Items(root, "cableTrays"))
            {
                CableTrayType type = all.OfType<CableTrayType>().FirstOrDefault(t => t.Name == (string)j["type"]) ?? throw new Rx.ArgumentException("Unknown cable tray type: " + j["type"]);
                SetParameters(CableTray.Create(doc, type.Id, Point(j["start"]), Point(j["end"]), LevelOf(j).Id), j["parameters"] as JObject);
            }

            foreach (JObject j in Items(root, "fittings"))
            {
                FamilySymbol s = Symbol(j["symbol"]);
                doc.Add(new FamilyInstance { _typeId = s.Id, _cat = s._cat, _levelId = LevelOf(j).Id, _point = Point(j["point"]) });
            }

            foreach (JObject j in Items(root, "modelLines"))
            {
                Level level = LevelOf(j);
                doc.Add(new ModelLine { _curve = Line.CreateBound(Point(j["start"]), Point(j["end"])), _levelId = level.Id, _cat = BuiltInCategory.OST_Lines, _name = "Model Lines" });
            }

            foreach (JObject j in Items(root, "schedules"))
                doc.Add(new ViewSchedule { _name = (string)j["name"] });
        }

        // Values in internal units. An element's existing parameter takes the value; otherwise a text (string) or length (number) parameter is added.
        static void SetParameters(Element e, JObject values)
        {
            if (values == null) return;
            foreach (JProperty prop in values.Properties())
            {
                Parameter p = e.LookupParameter(prop.Name);
                if (p == null)
                    e._params.Add(p = new Parameter(e, new InternalDefinition(prop.Name, prop.Value.Type == JTokenType.String ? SpecTypeId.String.Text : SpecTypeId.Length), null));
                p._value = p.StorageType == StorageType.String ? (string)prop.Value : p.StorageType == StorageType.Integer ? (int)prop.Value : (object)(double)prop.Value;
            }
        }

        static JObject Parameters(Element e)
        {
            var o = new JObject();
            foreach (Parameter p in e._params.Where(p => p.StorageType != StorageType.ElementId))
                o[p.Definition.Name] = JToken.FromObject(p._value);
            return o;
        }

        internal static void Write(Document doc, string path)
        {
            var all = doc._elements.Values.ToList();
            string Sym(FamilySymbol s) => s == null ? null : s.FamilyName + ":" + s.Name;
            JObject Leveled(Element e, JObject o) { o["level"] = doc.GetElement(e.LevelId)?.Name; return o; }
            var root = new JObject
            {
                ["projectInformation"] = Parameters(doc.ProjectInformation),
                ["levels"] = new JArray(all.OfType<Level>().Select(l => new JObject { ["name"] = l.Name, ["elevation"] = l.Elevation })),
                ["families"] = new JArray(all.OfType<Family>().Select(f => new JObject
                {
                    ["name"] = f.Name, ["category"] = Category.EnglishName(f._famCat),
                    ["symbols"] = new JArray(all.OfType<FamilySymbol>().Where(s => s._family == f).Select(s => s.Name)),
                })),
                ["parameterBindings"] = new JArray(doc.ParameterBindings._entries.Select(b => new JObject
                {
                    ["name"] = b.Definition.Name, ["type"] = Specs.Of(b.Definition.GetDataType()).Name, ["guid"] = b.Guid.ToString(),
                    ["binding"] = b.IsType ? "Type" : "Instance", ["categories"] = new JArray(b.Categories.Select(Category.EnglishName)),
                })),
                ["cableTrayTypes"] = new JArray(all.OfType<CableTrayType>().Select(t => new JObject
                {
                    ["name"] = t.Name, ["shape"] = t.ShapeType.ToString(), ["withFittings"] = t.IsWithFitting,
                    ["elbow"] = Sym(t.Elbow), ["tee"] = Sym(t.Tee), ["cross"] = Sym(t.Cross), ["transition"] = Sym(t.Transition), ["union"] = Sym(t.Union),
                    ["parameters"] = Parameters(t),
                })),
                ["cableTrays"] = new JArray(all.OfType<CableTray>().Select(c => Leveled(c, new JObject
                {
                    ["type"] = c.Name, ["start"] = Point(c._location.Curve.GetEndPoint(0)), ["end"] = Point(c._location.Curve.GetEndPoint(1)), ["parameters"] = Parameters(c),
                }))),
                ["fittings"] = new JArray(all.OfType<FamilyInstance>().Select(f => Leveled(f, new JObject { ["symbol"] = Sym(f.Symbol), ["point"] = Point(f._point) }))),
                ["modelLines"] = new JArray(all.OfType<ModelLine>().Select(m => Leveled(m, new JObject { ["start"] = Point(m._curve.GetEndPoint(0)), ["end"] = Point(m._curve.GetEndPoint(1)) }))),
                ["schedules"] = new JArray(all.OfType<ViewSchedule>().Select(s => new JObject { ["name"] = s.Name })),
            };
            File.WriteAllText(path, root.ToString(Formatting.Indented));
        }
    }
}
