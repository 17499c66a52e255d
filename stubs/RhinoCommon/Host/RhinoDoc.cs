// Stand-in for the CAD host's API (RhinoCommon): the document, with its object, layer and view tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>A model in millimetres: objects, layers, undo record numbers and the object events.</summary>
    public class RhinoDoc
    {
        private uint _lastUndoRecord;

        internal RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable();
            Views = new ViewTable(this);
        }

        /// <summary>The document commands and panels work on; set by the stand-in host.</summary>
        public static RhinoDoc ActiveDoc { get; internal set; }

        public ObjectTable Objects { get; }

        public LayerTable Layers { get; }

        public ViewTable Views { get; }

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;

        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public double ModelAngleToleranceRadians { get; set; } = RhinoMath.ToRadians(1.0);

        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;

        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;

#pragma warning disable CS0067 // never raised: the stand-in has no undo
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
#pragma warning restore CS0067

        /// <summary>Opens an undo record; records are numbered 1, 2, 3 … per document.</summary>
        public uint BeginUndoRecord(string description) => ++_lastUndoRecord;

        /// <summary>Closes an undo record; true for a number this document handed out.</summary>
        public bool EndUndoRecord(uint undoRecordSerialNumber) =>
            undoRecordSerialNumber > 0 && undoRecordSerialNumber <= _lastUndoRecord;

        internal void OnAdd(RhinoObject obj) => AddRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));

        internal void OnDelete(RhinoObject obj) => DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    }
}

namespace Rhino.DocObjects.Tables
{
    using Rhino.Geometry;

    /// <summary>The document's objects, in the order added.</summary>
    public class ObjectTable
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _active = new List<RhinoObject>();
        private readonly List<RhinoObject> _deleted = new List<RhinoObject>();
        private int _lastSerial;

        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);

        /// <summary>Adds the circle as an ArcCurve.</summary>
        public Guid AddCircle(Circle circle, ObjectAttributes attributes) =>
            circle.IsValid ? Add(new ArcCurve(circle), attributes) : Guid.Empty;

        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);

        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);

        /// <summary>The object with this id, or null; deleted objects are not found.</summary>
        public RhinoObject FindId(Guid id) => _active.FirstOrDefault(o => o.Id == id);

        /// <summary>The objects on the layer with this full path or name, in the order added; empty when none.</summary>
        public RhinoObject[] FindByLayer(string layerName)
        {
            int index = _doc.Layers.FindByFullPath(layerName, -1);
            return index < 0 ? Array.Empty<RhinoObject>() : _active.Where(o => o.Attributes.LayerIndex == index).ToArray();
        }

        /// <summary>The objects whose kind is among the filter's flags, in the order added.</summary>
        public RhinoObject[] FindByObjectType(ObjectType filter) => _active.Where(o => o.Passes(filter)).ToArray();

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _active.Where(o => o.Selected).ToArray();

        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
        {
            var objects = new List<RhinoObject>();
            if (settings.ActiveObjects) objects.AddRange(_active);
            if (settings.DeletedObjects) objects.AddRange(_deleted);
            return objects.Where(o => o.Passes(settings.ObjectTypeFilter)).ToArray();
        }

        /// <summary>Removes the object from the document; false when it is not in it.</summary>
        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || !_active.Remove(obj)) return false;
            obj.Selected = false;
            obj.IsDeleted = true;
            _deleted.Add(obj);
            _doc.OnDelete(obj);
            return true;
        }

        /// <summary>The objects in the document, in the order added.</summary>
        internal IReadOnlyList<RhinoObject> Active => _active;

        internal void UnselectAll()
        {
            foreach (var o in _active) o.Selected = false;
        }

        /// <summary>
        /// The objects one pick word names: a full id, a short id (#3) or an object name (any case;
        /// every object of that name, in the order added).
        /// </summary>
        internal List<RhinoObject> Lookup(string word)
        {
            if (Guid.TryParse(word, out var id)) return _active.Where(o => o.Id == id).ToList();
            if (word.StartsWith("#") && int.TryParse(word.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out int serial))
                return _active.Where(o => o.Serial == serial).ToList();
            return _active.Where(o => string.Equals(o.Attributes.Name, word, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>Adds a copy of the geometry with a copy of the attributes; Guid.Empty for null or invalid geometry.</summary>
        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var obj = new RhinoObject(_doc, ++_lastSerial, geometry.Duplicate(), attributes?.Duplicate() ?? new ObjectAttributes());
            _active.Add(obj);
            _doc.OnAdd(obj);
            return obj.Id;
        }
    }

    /// <summary>The document's layers; index 0 is "Default".</summary>
    public class LayerTable
    {
        private readonly List<Layer> _layers = new List<Layer>();

        internal LayerTable()
        {
            Add(new Layer { Name = "Default" });
        }

        /// <summary>The layer at the index, or null.</summary>
        public Layer this[int index] => index >= 0 && index < _layers.Count ? _layers[index] : null;

        /// <summary>The index of the layer with this full path (any case), or notFoundReturnValue.</summary>
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            int index = _layers.FindIndex(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : notFoundReturnValue;
        }

        /// <summary>Adds the layer and returns its index; -1 for a missing or taken name.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name) || FindByFullPath(layer.FullPath, -1) >= 0) return -1;
            layer.Index = _layers.Count;
            _layers.Add(layer);
            return layer.Index;
        }
    }

    /// <summary>The viewports' stand-in: a redraw lists the document's objects.</summary>
    public class ViewTable
    {
        private readonly RhinoDoc _doc;

        internal ViewTable(RhinoDoc doc) { _doc = doc; }

        /// <summary>Prints one line per object: short id, layer, name, kind and bounding box.</summary>
        public void Redraw()
        {
            foreach (var o in _doc.Objects.Active)
            {
                var box = o.Geometry.GetBoundingBox(true);
                string layer = _doc.Layers[o.Attributes.LayerIndex]?.FullPath ?? "?";
                string name = string.IsNullOrEmpty(o.Attributes.Name) ? "-" : o.Attributes.Name;
                RhinoApp.WriteLine($"{o.ShortId} | {layer} | {name} | {o.Geometry.GetType().Name} | {Format(box.Min)} .. {Format(box.Max)}");
            }
        }

        private static string Format(Point3d p) => $"{Format(p.X)},{Format(p.Y)},{Format(p.Z)}";

        private static string Format(double x) => (Math.Round(x, 3) + 0.0).ToString("F3", CultureInfo.InvariantCulture);
    }
}
