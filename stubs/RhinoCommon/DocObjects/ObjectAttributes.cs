// Stand-in for the CAD host's API (RhinoCommon): an object's attributes (layer, name, colour, user strings).
using System.Collections.Generic;
using System.Drawing;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
        ColorFromMaterial = 2,
        ColorFromParent = 3,
    }

    public class ObjectAttributes
    {
        private Dictionary<string, string> _userStrings = new Dictionary<string, string>();

        /// <summary>Index into the document's layer table; 0 is the default layer.</summary>
        public int LayerIndex { get; set; }

        public string Name { get; set; }

        public Color ObjectColor { get; set; } = Color.Black;

        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        /// <summary>The value stored under the key, or null.</summary>
        public string GetUserString(string key) =>
            key != null && _userStrings.TryGetValue(key, out var value) ? value : null;

        /// <summary>Stores the value under the key; a null value removes the key.</summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (value == null) _userStrings.Remove(key);
            else _userStrings[key] = value;
            return true;
        }

        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy._userStrings = new Dictionary<string, string>(_userStrings);
            return copy;
        }
    }
}
