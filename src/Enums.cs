/*
 * Converts the jewellery enums to and from the labels shown to users, and gives each metal alloy a
 * density in g/cm3. Each helper class pairs a formatting switch with, for most types, a parser.
 * The parser trims its input and then matches labels exactly and case-sensitively. Enum values
 * without a listed label format through ToString. Unrecognised text parses to null, except for
 * ring size systems, which fall back to AuUk. JK_Weight reads ToDisplayName and Density to label
 * and weigh a chosen alloy.
 */
using System;

namespace JewelKit
{
    /// <summary>
    /// Bezel style helpers (deprecated – use StoneShape instead).
    /// </summary>
    [Obsolete("Use StoneShapeExtensions instead.")]
    public static class BezelStyleExtensions
    {
        /// <summary>
        /// Each listed style gets its label; any other value falls through to the enum's own
        /// ToString name.
        /// </summary>
        public static string ToDisplayString(this BezelStyle style)
        {
            switch (style)
            {
                case BezelStyle.Round: return "Round";
                case BezelStyle.Princess: return "Princess";
                case BezelStyle.Pear: return "Pear";
                default: return style.ToString();
            }
        }

        /// <summary>
        /// Null or empty text gives null. Other text is trimmed and then matched exactly, so " Pear
        /// " parses but "pear" gives null.
        /// </summary>
        public static BezelStyle? FromDisplayString(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            switch (text.Trim())
            {
                case "Round": return BezelStyle.Round;
                case "Princess": return BezelStyle.Princess;
                case "Pear": return BezelStyle.Pear;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Stone shape helpers.
    /// </summary>
    public static class StoneShapeExtensions
    {
        /// <summary>
        /// Every label here equals its member name, so a value formatted here parses back through
        /// FromDisplayString below only while both switches list the same labels.
        /// </summary>
        public static string ToDisplayString(this StoneShape shape)
        {
            switch (shape)
            {
                case StoneShape.Round: return "Round";
                case StoneShape.Princess: return "Princess";
                case StoneShape.Pear: return "Pear";
                case StoneShape.Emerald: return "Emerald";
                case StoneShape.Baguette: return "Baguette";
                default: return shape.ToString();
            }
        }

        /// <summary>
        /// This is the inverse of ToDisplayString: "Emerald " trims to "Emerald" and parses.
        /// Lower-case or unknown text gives null rather than throwing.
        /// </summary>
        public static StoneShape? FromDisplayString(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            switch (text.Trim())
            {
                case "Round": return StoneShape.Round;
                case "Princess": return StoneShape.Princess;
                case "Pear": return StoneShape.Pear;
                case "Emerald": return StoneShape.Emerald;
                case "Baguette": return StoneShape.Baguette;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Ring size system display helpers.
    /// </summary>
    public static class RingSizeSystemExtensions
    {
        /// <summary>
        /// These labels differ from the member names (AuUk shows as "AU/UK"), so parsing has to go
        /// through FromDisplayString, not Enum.Parse.
        /// </summary>
        public static string ToDisplayString(this RingSizeSystem system)
        {
            switch (system)
            {
                case RingSizeSystem.AuUk: return "AU/UK";
                case RingSizeSystem.Us: return "US";
                case RingSizeSystem.Jp: return "JP";
                default: return system.ToString();
            }
        }

        /// <summary>
        /// This never returns null. Empty, null and unrecognised text all yield AuUk, so "us" in
        /// lower case silently becomes AU/UK.
        /// </summary>
        public static RingSizeSystem FromDisplayString(string text)
        {
            if (string.IsNullOrEmpty(text)) return RingSizeSystem.AuUk;
            switch (text.Trim())
            {
                case "US": return RingSizeSystem.Us;
                case "JP": return RingSizeSystem.Jp;
                // "AU/UK" shares the default branch, so listing it changes nothing in the result.
                case "AU/UK":
                default: return RingSizeSystem.AuUk;
            }
        }
    }

    /// <summary>
    /// Ring profile helpers.
    /// </summary>
    public static class ProfileTypeExtensions
    {
        /// <summary>
        /// HalfRound and KnifeEdge get hyphenated labels that differ from their member names.
        /// </summary>
        public static string ToDisplayString(this ProfileType type)
        {
            switch (type)
            {
                case ProfileType.HalfRound: return "Half-round";
                case ProfileType.Rectangle: return "Rectangle";
                case ProfileType.KnifeEdge: return "Knife-edge";
                default: return type.ToString();
            }
        }

        public static ProfileType? FromDisplayString(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            switch (text.Trim())
            {
                // Both the hyphenated label and the bare member name are accepted, so "Half-round"
                // and "HalfRound" both give HalfRound.
                case "Half-round":
                case "HalfRound":
                    return ProfileType.HalfRound;
                // Rectangle needs only one case because its label and member name are the same.
                case "Rectangle":
                    return ProfileType.Rectangle;
                case "Knife-edge":
                case "KnifeEdge":
                    return ProfileType.KnifeEdge;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Setting type helpers (currently Bezel only).
    /// </summary>
    public static class SettingTypeExtensions
    {
        /// <summary>
        /// Bezel is the only member with a label, and the parser below accepts only "Bezel".
        /// </summary>
        public static string ToDisplayString(this SettingType type)
        {
            switch (type)
            {
                case SettingType.Bezel: return "Bezel";
                default: return type.ToString();
            }
        }

        public static SettingType? FromDisplayString(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            switch (text.Trim())
            {
                case "Bezel": return SettingType.Bezel;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Signet type helpers.
    /// </summary>
    public static class SignetTypeExtensions
    {
        /// <summary>
        /// Signet types can be formatted but have no parser in this class, so these labels are
        /// one-way.
        /// </summary>
        public static string ToDisplayString(this SignetType type)
        {
            switch (type)
            {
                case SignetType.Oval: return "Oval";
                case SignetType.Rectangle: return "Rectangle";
                case SignetType.Crest: return "Crest";
                default: return type.ToString();
            }
        }
    }

    /// <summary>
    /// Material display names and densities (g/cm3).
    /// </summary>
    public static class MaterialTypeExtensions
    {
        /// <summary>
        /// These labels are short trade names, not member names. JK_Weight passes this string on as
        /// MaterialName.
        /// </summary>
        public static string ToDisplayName(this MaterialType mat)
        {
            switch (mat)
            {
                case MaterialType.Silver925: return "925 S/S";
                case MaterialType.Gold9ctYG: return "9ct YG";
                case MaterialType.Gold18ctYG: return "18ct YG";
                case MaterialType.Gold24ctFine: return "24ct Fine Gold";
                case MaterialType.Platinum950: return "Platinum 950";
                default: return mat.ToString();
            }
        }

        /// <summary>
        /// Density in g/cm3; unknown materials fall back to sterling silver.
        /// </summary>
        public static double Density(this MaterialType mat)
        {
            // Grams follow as cubic centimetres times this value: for example, 2 cm3 of Gold18ctYG
            // at 15.6 g/cm3 is 31.2 g.
            switch (mat)
            {
                case MaterialType.Silver925: return 10.3;
                case MaterialType.Gold9ctYG: return 11.2;
                case MaterialType.Gold18ctYG: return 15.6;
                case MaterialType.Gold24ctFine: return 19.32;
                case MaterialType.Platinum950: return 20.7;
                // The fallback equals Silver925's density, so a member missing from this switch is
                // weighed as silver with no warning.
                default: return 10.3;
            }
        }
    }

    public enum MaterialType
    {
        Silver925,
        Gold9ctYG,
        Gold18ctYG,
        Gold24ctFine,
        Platinum950
    }

    public enum ProfileType
    {
        HalfRound,
        Rectangle,
        KnifeEdge
    }

    public enum RingSizeSystem
    {
        AuUk,
        Us,
        Jp
    }

    public enum StoneShape
    {
        Round,
        Princess,
        Pear,
        Emerald,
        Baguette
    }

    public enum SettingType
    {
        Bezel
    }

    public enum SignetType
    {
        Oval,
        Rectangle,
        Crest
    }
}
