// Stand-in for the CAD host's API (RhinoCommon): a document layer (flat: its full path is its name).
namespace Rhino.DocObjects
{
    public class Layer
    {
        public string Name { get; set; }

        /// <summary>Layers have no parents here, so the full path is the name.</summary>
        public string FullPath => Name;

        /// <summary>The index in the layer table; -1 until added.</summary>
        public int Index { get; internal set; } = -1;
    }
}
