// Stand-in for the CAD host's API (RhinoCommon): reading .3dm files, handed on to the Rhino3dm
// library; the meshes read are turned into the stand-in's meshes.
extern alias R3dm;

using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    /// <summary>The objects of a .3dm file that the stand-in can hold (its meshes).</summary>
    public class File3dm : IDisposable
    {
        private readonly List<File3dmObject> _objects = new List<File3dmObject>();

        private File3dm()
        {
        }

        public IReadOnlyList<File3dmObject> Objects => _objects;

        /// <summary>Lets go of the objects read.</summary>
        public void Dispose() => _objects.Clear();

        /// <summary>Reads the file; null when it cannot be read.</summary>
        public static File3dm Read(string path)
        {
            try
            {
                using (var source = R3dm::Rhino.FileIO.File3dm.Read(path))
                {
                    if (source == null) return null;
                    var file = new File3dm();
                    foreach (var obj in source.Objects)
                    {
                        if (obj.Geometry is R3dm::Rhino.Geometry.Mesh mesh)
                            file._objects.Add(new File3dmObject(ToMesh(mesh)));
                    }
                    return file;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The mesh's vertices and faces (quads split in two), welded where they coincide.</summary>
        private static Mesh ToMesh(R3dm::Rhino.Geometry.Mesh source)
        {
            var t = new Triangles();
            for (int i = 0; i < source.Vertices.Count; i++)
            {
                var p = source.Vertices.Point3dAt(i);
                t.AddVertex(new Point3d(p.X, p.Y, p.Z));
            }
            for (int i = 0; i < source.Faces.Count; i++)
            {
                var f = source.Faces[i];
                t.AddFace(f.A, f.B, f.C);
                if (f.IsQuad) t.AddFace(f.A, f.C, f.D);
            }
            t.Weld(1e-7);
            t.Orient();
            return new Mesh(t);
        }
    }

    public class File3dmObject
    {
        internal File3dmObject(GeometryBase geometry)
        {
            Geometry = geometry;
        }

        public GeometryBase Geometry { get; }
    }
}
