/*
 * Shared compile-time constants: layer names, object-name prefixes and fixed object names, all
 * starting with JK_, plus default dimensions in millimetres and a few ratios, a count and an
 * angle. Being const, each value is copied into any code that uses it when that code is compiled.
 */
namespace JewelKit;

public static class Constants
{
    // Layer names
    public const string RingRails = "JK_RingRails";
    public const string Profiles = "JK_Profiles";
    public const string Bands = "JK_Bands";
    public const string SignetGuides = "JK_SignetGuides";
    public const string SignetSolids = "JK_SignetSolids";
    public const string Cutters = "JK_Cutters";
    public const string Gems = "JK_Gems";
    public const string Settings = "JK_Settings";
    public const string Prongs = "JK_Prongs";

    // Name prefixes/markers
    public const string RailPrefix = "JK_Rail_";
    /// <summary>
    /// The default name is the prefix without its trailing underscore.
    /// </summary>
    public const string RailDefault = "JK_Rail";
    public const string ProfilePrefix = "JK_Profile_";
    public const string ProfileDefault = "JK_Profile";

    // Signet guide names
    public const string SignetRailLeft = "JK_Signet_Rail_Left";
    public const string SignetRailRight = "JK_Signet_Rail_Right";
    public const string SignetFaceOval = "JK_Signet_FaceOval";
    public const string SignetFaceRect = "JK_Signet_FaceRect";
    public const string SignetFaceCrest = "JK_Signet_FaceCrest";
    public const string SignetBottomCircle = "JK_Signet_BottomCircle";

    // Setting/Bezel names
    public const string BezelPrefix = "JK_Bezel_";
    public const string BezelDefault = "JK_Bezel";

    // Prong names
    public const string ProngPrefix = "JK_Prong_";
    /// <summary>
    /// Both rail names begin with ProngPrefix, so a match on that prefix also catches them.
    /// </summary>
    public const string ProngGirdleRailName = "JK_Prong_GirdleRail";
    public const string ProngBaseRailName = "JK_Prong_BaseRail";

    // Cutter name
    public const string CutterHole = "JK_Cutter_Hole";

    // Signet solid name
    public const string SignetSolid = "JK_SignetSolid";

    // Band solid names
    public const string BandStraight = "JK_Band_Straight";
    public const string BandTapered = "JK_Band_Tapered";

    // Default dimensions (mm)
    public const double DefaultWidthMm = 2.4;
    public const double DefaultThicknessMm = 1.6;
    public const double DefaultBottomWidthMm = 4.0;
    public const double DefaultBottomThickMm = 2.0;
    /// <summary>
    /// A 16.9 mm diameter gives a circumference of about π × 16.9 ≈ 53.1 mm.
    /// </summary>
    public const double DefaultRingDiameterMm = 16.9;
    public const double DefaultCutterLengthMm = 20.0;
    public const double DefaultMeshOffsetMm = 5.0;
    public const double DefaultFilletMm = 0.25;

    // Default bezel dimensions (mm)
    public const double DefaultBezelWallMm = 0.6;
    /// <summary>
    /// The minimum and maximum (0.2 and 3.0) bracket the 0.6 mm default wall.
    /// </summary>
    public const double DefaultBezelWallMinMm = 0.2;
    public const double DefaultBezelWallMaxMm = 3.0;
    public const double DefaultBezelGapMm = 0.08;
    /// <summary>
    /// The lower bound is negative, so a gap between -0.3 mm and zero is allowed even though the
    /// default is 0.08 mm.
    /// </summary>
    public const double BezelGapMinMm = -0.3;
    public const double DefaultBezelTopOffsetMm = 0.5;
    public const double DefaultBezelBottomOffsetMm = 0.5;
    /// <summary>
    /// This and the girdle height ratio are plain ratios, not millimetres.
    /// </summary>
    public const double DefaultBezelTaperFactor = 0.8;
    public const double BezelGirdleHeightRatio = 0.15;

    // Default prong dimensions (mm)
    public const double DefaultProngDiameterMm = 0.8;
    public const double DefaultProngHeightMm = 3.5;
    public const double DefaultProngGapMm = 0.05;
    /// <summary>
    /// An int count, and the next field is in degrees rather than millimetres.
    /// </summary>
    public const int DefaultProngCount = 4;
    public const double DefaultProngTiltDegrees = 5.0;
}
