// Stand-in for the CAD host's API (RhinoCommon): a document object, a reference to one, and the object event arguments.
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// An object in a document: its geometry and its attributes. The attributes are live, so an
    /// edit shows at once; CommitChanges is kept for the callers' pattern.
    /// </summary>
    public class RhinoObject
    {
        internal RhinoObject(RhinoDoc document, int serial, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = document;
            Id = Guid.NewGuid();
            Serial = serial;
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; }

        /// <summary>The document the object was added to.</summary>
        public RhinoDoc Document { get; }

        public GeometryBase Geometry { get; }

        public ObjectAttributes Attributes { get; }

        public bool IsDeleted { get; internal set; }

        /// <summary>The number behind the short id (#1, #2 …) the listing shows.</summary>
        internal int Serial { get; }

        internal string ShortId => "#" + Serial;

        internal bool Selected { get; set; }

        internal ObjectType ObjectType => Geometry switch
        {
            Curve => ObjectType.Curve,
            Brep => ObjectType.Brep,
            Mesh => ObjectType.Mesh,
            TextDot => ObjectType.TextDot,
            _ => ObjectType.None,
        };

        /// <summary>True when the object's kind is among the filter's flags.</summary>
        internal bool Passes(ObjectType filter) => filter == ObjectType.AnyObject || (filter & ObjectType) != 0;

        /// <summary>Attribute edits are already live; returns true for an object in the document.</summary>
        public bool CommitChanges() => !IsDeleted;

        /// <summary>Selects or unselects the object; returns 1 when it ends selected, else 0.</summary>
        public int Select(bool on)
        {
            Selected = on && !IsDeleted;
            return Selected ? 1 : 0;
        }
    }

    /// <summary>A reference to a picked object.</summary>
    public class ObjRef
    {
        private readonly RhinoObject _object;

        internal ObjRef(RhinoObject obj) { _object = obj; }

        public Guid ObjectId => _object.Id;

        public RhinoObject Object() => _object;

        public Curve Curve() => _object.Geometry as Curve;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }

        public RhinoObject TheObject { get; }
    }
}
