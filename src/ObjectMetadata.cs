#nullable enable
using System;
using Rhino;
using Rhino.DocObjects;

namespace JewelKit
{
    /// <summary>
    /// UserText metadata keys and type constants for JewelKit objects.
    /// </summary>
    public static class ObjectMetadata
    {
        /// <summary>Metadata key for plugin name.</summary>
        public const string PluginKey = "JK_Plugin";

        /// <summary>Metadata value identifying JewelKit objects.</summary>
        public const string PluginValue = "JewelKit";

        /// <summary>Metadata key for object type.</summary>
        public const string TypeKey = "JK_Type";

        /// <summary>Metadata key for parameters summary.</summary>
        public const string ParamsKey = "JK_Params";

        /// <summary>Object type: Ring rail.</summary>
        public const string TypeRail = "Rail";

        /// <summary>Object type: Band profile.</summary>
        public const string TypeProfile = "Profile";

        /// <summary>Object type: Band (swept solid).</summary>
        public const string TypeBand = "Band";

        /// <summary>Object type: Ring hole cutter.</summary>
        public const string TypeCutter = "Cutter";

        /// <summary>Object type: Signet guide (crest and shaped rails).</summary>
        public const string TypeSignetGuide = "SignetGuide";

        /// <summary>Object type: Signet ring (complete solid).</summary>
        public const string TypeSignetSolid = "SignetSolid";

        /// <summary>Object type: Printable mesh.</summary>
        public const string TypePrintMesh = "PrintMesh";

        /// <summary>Object type: Bezel setting.</summary>
        public const string TypeBezel = "Bezel";

        /// <summary>Object type: Ring.</summary>
        public const string TypeRing = "Ring";

        /// <summary>Object type: Gem reference stone.</summary>
        public const string TypeGem = "Gem";

        /// <summary>Object type: Prong setting.</summary>
        public const string TypeProngs = "Prongs";

        /// <summary>
        /// Stamp an object with JewelKit metadata.
        /// </summary>
        /// <param name="doc">RhinoDoc.</param>
        /// <param name="objectId">Object GUID.</param>
        /// <param name="type">Object type (e.g., TypeProfile).</param>
        /// <param name="paramsSummary">Optional parameters summary.</param>
        public static void Stamp(RhinoDoc? doc, Guid objectId, string type, string? paramsSummary = null)
        {
            // A null document or empty id is ignored silently, and the caller gets no signal that
            // nothing was stamped.
            if (doc == null || objectId == Guid.Empty) return;

            var obj = doc.Objects.FindId(objectId);
            if (obj == null) return;

            // The plugin marker and type are written together, so an object matched by IsType also
            // satisfies IsJewelKitObject, provided it was stamped here.
            obj.Attributes.SetUserString(PluginKey, PluginValue);
            obj.Attributes.SetUserString(TypeKey, type);
            // A null or empty summary leaves any existing JK_Params value in place rather than
            // clearing it.
            if (!string.IsNullOrEmpty(paramsSummary))
            {
                obj.Attributes.SetUserString(ParamsKey, paramsSummary);
            }
            // Attribute edits reach the document only after CommitChanges; without it the user
            // strings would not be saved on the object.
            obj.CommitChanges();
        }

        /// <summary>
        /// Check if a RhinoObject is of a specific JewelKit type.
        /// </summary>
        public static bool IsType(RhinoObject? obj, string type)
        {
            if (obj == null || string.IsNullOrEmpty(type)) return false;

            var objType = obj.Attributes.GetUserString(TypeKey);
            // Comparison ignores case, so "band" matches TypeBand; an object with no JK_Type never
            // matches, since the type argument is non-empty.
            return string.Equals(objType, type, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if a RhinoObject is a JewelKit object at all.
        /// </summary>
        public static bool IsJewelKitObject(RhinoObject? obj)
        {
            if (obj == null) return false;

            var plugin = obj.Attributes.GetUserString(PluginKey);
            // Objects stamped by anything other than Stamp count as JewelKit objects whenever the
            // marker value matches, ignoring case.
            return string.Equals(plugin, PluginValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
