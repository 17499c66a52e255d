// Stand-in for the CAD host's API (RhinoCommon): object kinds and the object-list filter.
using System;

namespace Rhino.DocObjects
{
    /// <summary>Kinds of document object, combined as flags in filters.</summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        TextDot = 0x2000,
        AnyObject = 0xFFFFFFFF,
    }

    /// <summary>Which objects ObjectTable.GetObjectList returns.</summary>
    public class ObjectEnumeratorSettings
    {
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;

        /// <summary>Include deleted objects.</summary>
        public bool DeletedObjects { get; set; }

        /// <summary>Include objects that are in the document (not deleted).</summary>
        public bool ActiveObjects { get; set; } = true;
    }
}
