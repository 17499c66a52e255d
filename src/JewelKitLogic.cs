/*
 * Turns millimetre-based JewelKit inputs into Rhino geometry and document objects: size checks,
 * ring rails, band profiles and sweeps, bezels, prong baskets, hole cutters and cuts, gem import,
 * print meshes, signet guides and solids, and weights. Public operations validate parameters,
 * scale millimetres to model units with RhinoMath.UnitScale, build geometry, add it to a JK_ layer
 * created on demand by EnsureLayer, stamp metadata and return an OperationResult; compatibility
 * wrappers reduce that result to an id, count or flag. The steps share state only through the
 * document: rail circles feed band, profile, cutter and signet work, and named guide curves on
 * JK_SignetGuides feed CreateSignetSolid.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.IO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using LoftType = Rhino.Geometry.LoftType;
using Rhino.Commands;
using Rhino.FileIO;

namespace JewelKit
{
    /// <summary>
    /// Static holder for every JewelKit modelling operation. It has no fields, so each call works
    /// only from its arguments and the document passed in.
    /// </summary>
    public static class JewelKitLogic
    {
        /// <summary>
        /// Measures the union bounding box of the given objects in millimetres, compares its
        /// smallest side with 0.6 mm and builds a 10x10x1 mm reference box to the +X side of the
        /// selection. It returns the box, a label dot and the report text without adding anything
        /// to the document, so the caller decides what to insert.
        /// </summary>
        public static OperationResult<Tuple<Brep, TextDot, string>> RunPrePrintCheck(
            RhinoDoc doc, IEnumerable<RhinoObject> selectedObjects)
        {
            if (doc == null)
                return OperationResult<Tuple<Brep, TextDot, string>>.Fail("No active document.");
            if (selectedObjects == null)
                return OperationResult<Tuple<Brep, TextDot, string>>.Fail("No objects provided.");

            // BoundingBox.Empty stays invalid until the first Union with a valid box, so an input
            // of only null objects or invalid boxes leaves it invalid and ends in the failure
            // below.
            BoundingBox selectedBbox = BoundingBox.Empty;
            foreach (var obj in selectedObjects)
            {
                if (obj == null) continue;
                // accurate: true asks for the tight box rather than a quick estimate, which
                // matters here because the box extents are the only measurements the report is
                // based on.
                var bbox = obj.Geometry.GetBoundingBox(accurate: true);
                if (bbox.IsValid)
                    selectedBbox.Union(bbox);
            }

            if (!selectedBbox.IsValid)
                return OperationResult<Tuple<Brep, TextDot, string>>.Fail(
                    "Could not compute a valid bounding box from the selected objects.");

            // --- Dimension report ---
            double unitScale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
            // Model units to millimetres; in a centimetre document a 0.05 cm extent becomes 0.5 mm
            // and falls below the threshold.
            double sizeXmm = (selectedBbox.Max.X - selectedBbox.Min.X) * unitScale;
            double sizeYmm = (selectedBbox.Max.Y - selectedBbox.Min.Y) * unitScale;
            double sizeZmm = (selectedBbox.Max.Z - selectedBbox.Min.Z) * unitScale;
            // Only the smallest of the three overall extents is compared, so a thin feature inside
            // a large part does not show up in this figure; the disclaimer text states this limit
            // to the user.
            double minDimMm = Math.Min(sizeXmm, Math.Min(sizeYmm, sizeZmm));
            double thresholdMm = 0.6;

            string result;
            // Strictly less than: a part whose smallest extent is exactly 0.6 mm gets the pass
            // message.
            if (minDimMm < thresholdMm)
            {
                result =
                    "WARNING: Dimensions below the recommended 0.6mm threshold detected. There is a high risk of structural fragility or manufacturing issues.\n" +
                    $"Dimensions  X={sizeXmm:F3} mm,  Y={sizeYmm:F3} mm,  Z={sizeZmm:F3} mm\n" +
                    $"Minimum dimension: {minDimMm:F3} mm  (threshold: {thresholdMm:F2} mm)" +
                    "\n\nDISCLAIMER: This automated check only evaluates basic bounding dimensions. It DOES NOT guarantee successful 3D printing, casting, or structural integrity. Machine settings, support placement, and final manufacturability remain the sole responsibility of the designer.";
            }
            else
            {
                result =
                    "Preliminary Check: Model meets the basic bounding box thickness guidelines (> 0.6mm).\n" +
                    $"Dimensions  X={sizeXmm:F3} mm,  Y={sizeYmm:F3} mm,  Z={sizeZmm:F3} mm\n" +
                    $"Minimum dimension: {minDimMm:F3} mm  (threshold: {thresholdMm:F2} mm)" +
                    "\n\nDISCLAIMER: This automated check only evaluates basic bounding dimensions. It DOES NOT guarantee successful 3D printing, casting, or structural integrity. Machine settings, support placement, and final manufacturability remain the sole responsibility of the designer.";
            }

            // --- Reference block geometry ---
            double mmToModel = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            // The reverse conversion (millimetres to model units) keeps the block 10x10x1 mm
            // physically; in an inch document 10 mm becomes about 0.3937 in.
            double xLenModel = 10.0 * mmToModel;
            double yLenModel = 10.0 * mmToModel;
            double zLenModel = 1.0 * mmToModel;

            // A 5 mm gap separates the block from the selection's +X face, so the block never
            // overlaps the selection's box.
            double bboxOffset = 5.0 * mmToModel;
            // The block's minimum corner shares the selection's min Y and min Z, so both rest on
            // the same base level.
            Point3d origin = new Point3d(
                selectedBbox.Max.X + bboxOffset, selectedBbox.Min.Y, selectedBbox.Min.Z);

            // A world-aligned plane with intervals starting at 0 makes the box grow in +X, +Y and
            // +Z from the origin point.
            Box referenceBox = new Box(
                new Plane(origin, Vector3d.XAxis, Vector3d.YAxis),
                new Interval(0.0, xLenModel),
                new Interval(0.0, yLenModel),
                new Interval(0.0, zLenModel));

            // ToBrep of a box should give a closed six-face brep; the check turns an unexpected
            // failure into a result message instead of a null tuple item.
            Brep brep = referenceBox.ToBrep();
            if (brep == null || !brep.IsValid)
                return OperationResult<Tuple<Brep, TextDot, string>>.Fail("Failed to create the reference block geometry.");

            // The dot sits at the centre of the block's top face: halfway across X and Y, and 1 mm
            // above the base in Z.
            var centerPoint = new Point3d(
                selectedBbox.Max.X + bboxOffset + xLenModel / 2.0,
                selectedBbox.Min.Y + yLenModel / 2.0,
                selectedBbox.Min.Z + zLenModel);

            // The label is fixed text and does not change with the document units, because the
            // block itself is always the same physical size.
            var textDot = new TextDot("10x10x1mm Reference", centerPoint);

            string message =
                $"Pre-print check complete. Reference block (10x10x1 mm) placed at " +
                $"X={origin.X:F3}, Y={origin.Y:F3}, Z={origin.Z:F3}.";

            // Item3 of the tuple carries the dimension report while the OperationResult message
            // only reports placement, so callers need both to show the full outcome.
            return OperationResult<Tuple<Brep, TextDot, string>>.Succeed(
                Tuple.Create(brep, textDot, result), message);
        }

        /// <summary>
        /// Sweeps the closed planar profiles found on JK_Profiles around the resolved rail circle
        /// into closed band solids on JK_Bands and returns how many were added. One profile gives a
        /// constant section; several give a section that changes between them in their angular
        /// order around the rail.
        /// </summary>
        public static OperationResult<int> CreateSweptBandResult(RhinoDoc doc)
        {
            if (doc == null)
                return OperationResult<int>.Fail("No active document.");

            // TryResolveRailCircle may prompt the user to pick a circle when neither a selected
            // circle nor a stamped rail exists, so this call can be interactive.
            if (!TryResolveRailCircle(doc, out Circle railCircle))
                return OperationResult<int>.Fail("No ring rail found and no circle was selected. Create a rail or select a circle first.");

            // Profiles are also filtered by distance to the rail centre inside
            // CollectProfileCurves; that helper returns an empty list rather than null when the
            // layer is empty.
            var profiles = CollectProfileCurves(doc, railCircle);
            if (profiles == null || profiles.Count == 0)
                return OperationResult<int>.Fail("No profile curves found on 'JK_Profiles'. Create at least one profile first.");

            // Sweep sections must follow the rail's direction; sorting by polar angle in the rail
            // plane puts several profiles in the order the sweep meets them.
            profiles = SortProfilesByRailParameter(railCircle, profiles);

            // The layer is created before the profile check, so a failed check can still leave an
            // empty JK_Bands layer behind.
            int bandsLayer = EnsureLayer(doc, "JK_Bands");
            // An ArcCurve of a full circle is a closed rail, matching closed: true in the sweep
            // call.
            Curve railCurve = new ArcCurve(railCircle);
            double tolerance = doc.ModelAbsoluteTolerance;

            // One failing profile aborts the whole operation before any geometry is made, so the
            // sweep never mixes open and closed sections.
            foreach (var profile in profiles)
            {
                if (!profile.IsClosed || !profile.IsPlanar(tolerance))
                    return OperationResult<int>.Fail("Profile curves must be closed and planar.");
            }

            // The sweep may return several breps; each is handled separately below and counted
            // only if it reaches the document.
            var sweepBreps = Brep.CreateFromSweep(railCurve, profiles, closed: true, tolerance: tolerance);
            if (sweepBreps == null || sweepBreps.Length == 0)
                return OperationResult<int>.Fail("Sweep operation produced no geometry.");

            int createdCount = 0;
            foreach (var rawBrep in sweepBreps)
            {
                if (rawBrep == null) continue;

                Brep result = rawBrep;
                // An open sweep result is capped where planar openings remain; when capping yields
                // null the result is skipped rather than added open.
                if (!result.IsSolid)
                    result = result.CapPlanarHoles(tolerance);

                if (result == null) continue;

                // Every brep from one sweep gets the same name, straight or tapered, chosen purely
                // from the profile count, the same rule the final message uses.
                var attrs = new ObjectAttributes
                {
                    LayerIndex = bandsLayer,
                    Name = profiles.Count == 1 ? "JK_Band_Straight" : "JK_Band_Tapered"
                };

                // Guid.Empty means the add failed; that result is not stamped or counted, so
                // createdCount counts document objects, not sweep results.
                Guid id = doc.Objects.AddBrep(result, attrs);
                if (id != Guid.Empty)
                {
                    // The metadata records the profile count, which is all that is needed to tell
                    // a straight band from a tapered one later.
                    ObjectMetadata.Stamp(doc, id, "Band", $"Profiles={profiles.Count}");
                    createdCount++;
                }
            }

            // Every sweep result may be null or uncappable; the operation then fails even though
            // the sweep itself returned geometry.
            if (createdCount == 0)
                return OperationResult<int>.Fail("Sweep completed but no valid solids were produced.");

            // The description is built from the same profile count as the object names, so message
            // and names always agree.
            string profileDesc = profiles.Count == 1
                ? "1 profile (straight band)"
                : $"{profiles.Count} profiles (tapered band)";

            string message = "JewelKit: Created band solid using " + profileDesc + ".";
            return OperationResult<int>.Succeed(createdCount, message);
        }

        /// <summary>Compatibility wrapper for legacy callers that ignore OperationResult.</summary>
        public static int CreateSweptBand(RhinoDoc doc)
        {
            // A failure is printed with the JewelKit prefix and returned as 0; a success always
            // carries at least 1, since creating nothing is itself reported as a failure.
            var result = CreateSweptBandResult(doc);

            if (!result.Success)
            {
                RhinoApp.WriteLine("JewelKit: " + result.Message);
                return 0;
            }

            return result.Value;
        }

        // ── Bezel Builders (shape-specific) ──

        private static Brep BuildEmeraldBezel(RhinoDoc doc,
            double gemWidth, double gemDepth, double wallMm,
            double topZModel, double bottomZModel, double gapMm, double taperFactor)
        {
            // Builds an octagonal tube for an emerald cut around the world Z axis between
            // bottomZModel and topZModel; gem sizes arrive in model units while wall, gap and
            // taper values are in millimetres or plain factors. An empty or inverted height range
            // returns null, which callers treat as a failed build.
            if (topZModel <= bottomZModel) return null;

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            // A negative wall becomes zero; the gap is not clamped, so a negative gap shrinks the
            // bottom inner outline and the fallback cutter.
            double wall = Math.Max(0.0, wallMm) * mmScale;
            double gap = gapMm * mmScale;
            // Fixed 0.15 mm inset of the top inner outline from the gem half-extents, converted to
            // model units like the wall.
            double cornerCut = 0.15 * mmScale;

            double gemHalfW = gemWidth / 2.0;
            double gemHalfD = gemDepth / 2.0;

            // Worked example in a millimetre document with gem 8x6, wall 1, gap 0.1, taper 0.9:
            // top inner half-extents 3.85 x 2.85, top outer 4.85 x 3.85, bottom outer 4.365 x
            // 3.465, bottom inner (4.1 x 3.1)*0.9 = 3.69 x 2.79, fallback cutter 4.1 x 3.1.
            double topInnerHalfW = gemHalfW - cornerCut;
            double topInnerHalfD = gemHalfD - cornerCut;
            double topOuterHalfW = topInnerHalfW + wall;
            double topOuterHalfD = topInnerHalfD + wall;
            double bottomOuterHalfW = topOuterHalfW * taperFactor;
            double bottomOuterHalfD = topOuterHalfD * taperFactor;

            double bottomInnerHalfW = (gemHalfW + gap) * taperFactor;
            double bottomInnerHalfD = (gemHalfD + gap) * taperFactor;
            double cutterHalfW = gemHalfW + gap;
            double cutterHalfD = gemHalfD + gap;

            // Each chamfer is 30% of the smaller full extent of its outline (0.15 * 2 * half);
            // with the example above the top outer chamfer is 3.85*0.3 = 1.155, below the 49% cap
            // that BuildOctagonCurve applies (1.8865).
            double topOuterCut = Math.Min(topOuterHalfW, topOuterHalfD) * 2.0 * 0.15;
            double bottomOuterCut = Math.Min(bottomOuterHalfW, bottomOuterHalfD) * 2.0 * 0.15;
            double topInnerCut = Math.Min(topInnerHalfW, topInnerHalfD) * 2.0 * 0.15;
            double bottomInnerCut = Math.Min(bottomInnerHalfW, bottomInnerHalfD) * 2.0 * 0.15;
            double cutterCornerCut = Math.Min(cutterHalfW, cutterHalfD) * 2.0 * 0.15;

            double tol = doc.ModelAbsoluteTolerance;

            // Build octagonal polygon curves at top and bottom
            var outerTop = BuildOctagonCurve(topOuterHalfW, topOuterHalfD, topOuterCut, topZModel);
            // All four outlines come from the same helper, so they start at the same corner and
            // run the same way, which keeps the straight lofts from twisting between top and
            // bottom.
            var outerBottom = BuildOctagonCurve(bottomOuterHalfW, bottomOuterHalfD, bottomOuterCut, bottomZModel);
            var innerTop = BuildOctagonCurve(topInnerHalfW, topInnerHalfD, topInnerCut, topZModel);
            var innerBottom = BuildOctagonCurve(bottomInnerHalfW, bottomInnerHalfD, bottomInnerCut, bottomZModel);

            // Outer wall loft
            var outerWall = Brep.CreateFromLoft(new[] { outerBottom, outerTop },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            // Inner cavity loft
            var innerWall = Brep.CreateFromLoft(new[] { innerTop, innerBottom },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            // The two loft walls plus the two ring faces make at most four pieces; the join is
            // attempted only when at least three of them exist.
            var breps = new List<Brep>();
            if (outerWall != null && outerWall.Length > 0) breps.AddRange(outerWall);
            if (innerWall != null && innerWall.Length > 0) breps.AddRange(innerWall);

            // Cap the ring between outer and inner curves at the top and at the bottom.
            var topRingFace = TryCreatePlanarRingFace(outerTop, innerTop, tol);
            // Each ring face is a planar boolean difference of the outer and inner regions at one
            // height; either can be null, and the cap step after the join may close the resulting
            // opening.
            var bottomRingFace = TryCreatePlanarRingFace(outerBottom, innerBottom, tol);

            if (topRingFace != null) breps.Add(topRingFace);
            if (bottomRingFace != null) breps.Add(bottomRingFace);

            // Only the first joined brep is used; CapPlanarHoles closes any remaining planar
            // opening, and the uncapped join is kept when capping does not give a valid brep.
            if (breps.Count >= 3)
            {
                var joined = Brep.JoinBreps(breps, tol);
                if (joined != null && joined.Length > 0)
                {
                    var candidate = joined[0];
                    var capped = candidate.CapPlanarHoles(tol);
                    if (capped != null && capped.IsValid)
                        return capped;
                    if (candidate.IsValid)
                        return candidate;
                }
            }

            // Fallback: Solid subtract using octagonal cutter
            var fallbackCutter = TryFallbackOctagonalSubtract(outerWall, outerBottom, outerTop,
                cutterHalfW, cutterHalfD, cutterCornerCut, topZModel, bottomZModel, tol);
            // Reached only when the join route gave nothing usable; the fallback subtracts a
            // straight octagonal prism of the cutter size from the closed outer envelope.
            if (fallbackCutter != null) return fallbackCutter;

            // Last resort: the capped outer envelope with no gem opening, or null if capping
            // fails.
            if (outerWall != null && outerWall.Length > 0)
                return outerWall[0].CapPlanarHoles(tol);

            return null;
        }

        /// <summary>
        /// Creates an octagonal NurbsCurve polygon on the XY plane at the specified Z.
        /// </summary>
        private static NurbsCurve BuildOctagonCurve(double halfW, double halfD, double cornerCut, double z)
        {
            // Clamping the chamfer to 49% of the smaller half-extent keeps the two chamfer points
            // on one side from crossing; halfW 1, halfD 0.5 and cornerCut 0.4 give cut 0.245.
            double cut = Math.Min(cornerCut, Math.Min(halfW, halfD) * 0.49);
            // Eight vertices clockwise viewed from +Z, starting just left of the +X+Y corner, then
            // the first vertex again so the polyline is closed.
            var points = new[]
            {
                new Point3d(halfW - cut, halfD, z),
                new Point3d(halfW, halfD - cut, z),
                new Point3d(halfW, -(halfD - cut), z),
                new Point3d(halfW - cut, -halfD, z),
                new Point3d(-(halfW - cut), -halfD, z),
                new Point3d(-halfW, -(halfD - cut), z),
                new Point3d(-halfW, halfD - cut, z),
                new Point3d(-(halfW - cut), halfD, z),
                new Point3d(halfW - cut, halfD, z) // Close the polygon
            };
            // A closed polyline converts to a degree-1 NURBS curve, which lofts and planar-face
            // creation accept like any other closed curve.
            return new Polyline(points).ToNurbsCurve();
        }

        /// <summary>
        /// Carves a straight octagonal prism out of a closed outer envelope, either the outer loft
        /// capped or a fresh loft of the two outer outlines. The cutter runs from below the lower
        /// of the envelope bottom and bottomZModel to above the higher of its top and topZModel,
        /// padded by ten tolerances so its caps lie outside the envelope's caps rather than on
        /// them.
        /// </summary>
        private static Brep TryFallbackOctagonalSubtract(Brep[] outerWallBreps,
            NurbsCurve outerBottom, NurbsCurve outerTop,
            double cutterHalfW, double cutterHalfD, double cutterCornerCut,
            double topZModel, double bottomZModel, double tol)
        {
            try
            {
                var baseSolid = TryCreateBaseSolid(outerWallBreps, outerBottom, outerTop, tol);
                if (baseSolid == null) return null;

                var bbox = baseSolid.GetBoundingBox(true);
                double cutBottomZ = Math.Min(bbox.Min.Z, bottomZModel) - tol * 10.0;
                double cutTopZ = Math.Max(bbox.Max.Z, topZModel) + tol * 10.0;

                var cutBottom = BuildOctagonCurve(cutterHalfW, cutterHalfD, cutterCornerCut, cutBottomZ);
                var cutTop = BuildOctagonCurve(cutterHalfW, cutterHalfD, cutterCornerCut, cutTopZ);

                var cutterLoftResult = Brep.CreateFromLoft(new[] { cutBottom, cutTop },
                    Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);

                Brep cutterBrep = null;
                if (cutterLoftResult != null && cutterLoftResult.Length > 0)
                    cutterBrep = cutterLoftResult[0].CapPlanarHoles(tol);

                if (cutterBrep == null) return null;

                // The boolean difference is retried at 1x, 10x and 100x the model tolerance, e.g.
                // 0.001, 0.01 and 0.1; the first attempt whose first result is valid wins, and an
                // exception only moves on to the next tolerance.
                double[] tolerances = { tol, tol * 10.0, tol * 100.0 };
                foreach (var t in tolerances)
                {
                    try
                    {
                        var subtracted = Brep.CreateBooleanDifference(baseSolid, cutterBrep, t);
                        if (subtracted != null && subtracted.Length > 0 && subtracted[0] != null && subtracted[0].IsValid)
                            return subtracted[0];
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            // Any failure, including exceptions while building the cutter, ends as null so the
            // caller can try its next fallback.
            return null;
        }

        /// <summary>
        /// Selects the largest closed curve from an array by bounding box area.
        /// </summary>
        private static Curve SelectLargestClosedCurve(Curve[] curves)
        {
            // Null or empty input returns null, as does an array with no closed curve.
            if (curves == null || curves.Length == 0) return null;

            Curve result = null;
            // Starting at -1 lets a closed curve with zero XY area, such as one lying in a
            // vertical plane, still be chosen.
            double maxArea = -1.0;

            foreach (var c in curves)
            {
                if (c == null || !c.IsClosed) continue;

                var bbox = c.GetBoundingBox(true);
                // Ranks by XY bounding-box area, not enclosed area; ties keep the first curve seen
                // because the comparison is strict.
                double area = (bbox.Max.X - bbox.Min.X) * (bbox.Max.Y - bbox.Min.Y);
                if (area > maxArea)
                {
                    maxArea = area;
                    result = c;
                }
            }
            return result;
        }

        /// <summary>
        /// Offsets a curve outward using bounding-box area heuristics.
        /// </summary>
        private static Curve OffsetCurveOutward(Curve curve, double distance, Point3d centroid, double tol, CurveOffsetCornerStyle cornerStyle = CurveOffsetCornerStyle.Sharp)
        {
            // Distances at or below tolerance return an unmodified copy, so zero and negative
            // distances never reach Offset.
            if (distance <= tol) return curve.DuplicateCurve();

            double z = curve.PointAtStart.Z;
            // The offset plane is horizontal at the curve's start height with world Z as normal,
            // so flat curves are offset within their own plane.
            var plane = new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
            var offsets = curve.Offset(plane, distance, tol, cornerStyle);
            // No result means the offset failed at that distance; null is returned so the caller
            // can fall back.
            if (offsets == null || offsets.Length == 0) return null;

            // The correct outward offset has the MAXIMUM bounding box area.
            Curve best = null;
            double maxArea = -1.0;

            // Null pieces are skipped; when every piece is null the method returns null.
            foreach (var c in offsets)
            {
                if (c == null) continue;
                var bbox = c.GetBoundingBox(true);
                double area = (bbox.Max.X - bbox.Min.X) * (bbox.Max.Y - bbox.Min.Y);

                // Example: offsetting a 4x2 rectangle by 0.5 can give a 5x3 curve (area 15) or a
                // 3x1 curve (area 3), and 15 wins.
                if (area > maxArea)
                {
                    maxArea = area;
                    best = c;
                }
            }
            return best;
        }

        /// <summary>
        /// Offsets a curve inward using bounding-box area heuristics.
        /// </summary>
        private static Curve OffsetCurveInward(Curve curve, double distance, Point3d centroid, double tol)
        {
            // Same guard as the outward helper; callers pass a positive distance and the method
            // negates it itself.
            if (distance <= tol) return curve.DuplicateCurve();

            double z = curve.PointAtStart.Z;
            var plane = new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
            // Corners are always sharp here, whereas the outward helper lets the caller choose the
            // corner style.
            var offsets = curve.Offset(plane, -distance, tol, CurveOffsetCornerStyle.Sharp);
            if (offsets == null || offsets.Length == 0) return null;

            // The correct inward offset has the MINIMUM bounding box area.
            Curve best = null;
            // The smallest XY box wins, e.g. a 4x2 rectangle inset by 0.5 gives 3x1 over 5x3; an
            // inset deeper than half the smaller side may yield no curve at all, and then null is
            // returned.
            double minArea = double.MaxValue;

            foreach (var c in offsets)
            {
                if (c == null) continue;
                var bbox = c.GetBoundingBox(true);
                double area = (bbox.Max.X - bbox.Min.X) * (bbox.Max.Y - bbox.Min.Y);

                if (area < minArea)
                {
                    minArea = area;
                    best = c;
                }
            }
            return best;
        }
        /// <summary>
        /// Translates a planar curve to a target Z elevation.
        /// </summary>
        private static NurbsCurve TranslateCurveToZ(Curve curve, double targetZ)
        {
            // Works on a duplicate so the input stays unchanged; the shift is measured from the
            // start point, so only a horizontal curve ends entirely at targetZ.
            var dup = curve.DuplicateCurve();
            double curZ = dup.PointAtStart.Z;
            double dz = targetZ - curZ;
            dup.Transform(Transform.Translation(0, 0, dz));
            return dup.ToNurbsCurve();
        }

        /// <summary>
        /// Scales a planar curve relative to a centroid in XY and moves it to a target Z elevation.
        /// </summary>
        private static NurbsCurve ScaleAndTranslateCurveToZ(Curve curve, double scaleFactor, Point3d scaleOrigin, double targetZ)
        {
            // Works on a duplicate so the source outline can still be used for the top profile.
            var dup = curve.DuplicateCurve();
            // First scale in the current Z plane
            var baseOrigin = new Point3d(scaleOrigin.X, scaleOrigin.Y, dup.PointAtStart.Z);
            // Uniform scale about a point at the origin's XY and the curve's own height, so a flat
            // curve stays in its plane and only shrinks or grows in XY; factor 0.9 about (0,0)
            // moves a point at (5,0) to (4.5,0). The following translation is measured from the
            // new start point.
            dup.Transform(Transform.Scale(baseOrigin, scaleFactor));

            // Then translate to target Z
            double curZ = dup.PointAtStart.Z;
            double dz = targetZ - curZ;
            dup.Transform(Transform.Translation(0, 0, dz));
            return dup.ToNurbsCurve();
        }

        /// <summary>
        /// Builds a flat annulus by subtracting the planar region of the inner curve from that of
        /// the outer; it expects closed coplanar outlines, and any failure or exception returns
        /// null.
        /// </summary>
        private static Brep TryCreatePlanarRingFace(NurbsCurve outer, NurbsCurve inner, double tol)
        {
            try
            {
                var outerFaces = Brep.CreatePlanarBreps(new[] { outer }, tol);
                var innerFaces = Brep.CreatePlanarBreps(new[] { inner }, tol);
                if (outerFaces != null && outerFaces.Length > 0 && innerFaces != null && innerFaces.Length > 0)
                {
                    // Only the first boolean result is used, and only when it is valid.
                    var ringFaces = Brep.CreateBooleanDifference(outerFaces[0], innerFaces[0], tol);
                    if (ringFaces != null && ringFaces.Length > 0 && ringFaces[0].IsValid)
                        return ringFaces[0];
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Produces the closed outer envelope for the boolean fallbacks: the existing outer loft
        /// capped when that works, otherwise a new normal loft between the two outlines, capped.
        /// Null when neither gives a brep.
        /// </summary>
        private static Brep TryCreateBaseSolid(Brep[] existingLoft, NurbsCurve bottom, NurbsCurve top, double tol)
        {
            if (existingLoft != null && existingLoft.Length > 0)
            {
                // Only the first piece of the existing loft is capped; a null from capping falls
                // through to the fresh loft.
                var capped = existingLoft[0].CapPlanarHoles(tol);
                if (capped != null) return capped;
            }

            try
            {
                var loft = Brep.CreateFromLoft(new[] { bottom, top },
                    Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);
                if (loft != null && loft.Length > 0)
                    return loft[0].CapPlanarHoles(tol);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Round counterpart of the octagonal fallback: it cuts a straight cylinder of innerRadius
        /// centred on the envelope's bounding-box centre in XY.
        /// </summary>
        private static Brep TryFallbackBooleanSubtract(Brep[] outerWallBreps,
            NurbsCurve outerBottom, NurbsCurve outerTop,
            double innerRadius, double topZ, double bottomZ, double tol)
        {
            try
            {
                var baseSolid = TryCreateBaseSolid(outerWallBreps, outerBottom, outerTop, tol);
                if (baseSolid == null) return null;

                var bbox = baseSolid.GetBoundingBox(true);
                var center = bbox.Center;
                double minZ = Math.Min(bbox.Min.Z, bottomZ) - tol * 10.0;
                double maxZ = Math.Max(bbox.Max.Z, topZ) + tol * 10.0;
                // Height is the padded span, or the raw span plus ten tolerances when larger; an
                // envelope from -3 to 0 with tol 0.001 gives minZ -3.01, maxZ 0.01 and height
                // 3.02.
                double cylHeight = Math.Max(maxZ - minZ, Math.Abs(topZ - bottomZ) + tol * 10.0);

                // The Cylinder base circle sits at the padded bottom, so the cylinder runs from there
                // up by cylHeight through the whole span.
                var cylPlane = new Plane(new Point3d(center.X, center.Y, minZ), Vector3d.ZAxis);
                // BuildTaperedTube passes its top inner radius here, so the bore cut by this route
                // is straight rather than tapered.
                var cylCircle = new Circle(cylPlane, innerRadius);
                // Both ends are capped so the cutter is a closed solid for the boolean difference.
                var innerCylinder = new Cylinder(cylCircle, cylHeight).ToBrep(true, true);

                // Same tolerance ladder as the octagonal fallback: 1x, 10x, then 100x the model
                // tolerance.
                double[] tolerances = { tol, tol * 10.0, tol * 100.0 };
                foreach (var t in tolerances)
                {
                    try
                    {
                        var subtracted = Brep.CreateBooleanDifference(baseSolid, innerCylinder, t);
                        if (subtracted != null && subtracted.Length > 0 && subtracted[0] != null && subtracted[0].IsValid)
                            return subtracted[0];
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Fallback: lofts a rectangular cutter and performs boolean difference
        /// to carve the rectangular bore out of the outer wall envelope.
        /// </summary>
        private static Brep TryFallbackRectangularSubtract(Brep[] outerWallBreps,
            NurbsCurve outerBottomRect, NurbsCurve outerTopRect,
            double cutterHalfW, double cutterHalfD, double topZModel, double bottomZModel, double tol)
        {
            // Same sequence as the octagonal fallback but with a plain rectangular cutter centred
            // on the world origin in XY, so it relies on the bezel being built around the origin,
            // as BuildPrincessBezel does.
            try
            {
                var baseSolid = TryCreateBaseSolid(outerWallBreps, outerBottomRect, outerTopRect, tol);
                if (baseSolid == null) return null;

                var bbox = baseSolid.GetBoundingBox(true);
                double cutBottomZ = Math.Min(bbox.Min.Z, bottomZModel) - tol * 10.0;
                double cutTopZ = Math.Max(bbox.Max.Z, topZModel) + tol * 10.0;

                // Intervals symmetric about the plane origin give a cutter 2*cutterHalfW by
                // 2*cutterHalfD in size.
                var cutBottom = new Rectangle3d(new Plane(new Point3d(0, 0, cutBottomZ), Vector3d.ZAxis),
                    new Interval(-cutterHalfW, cutterHalfW), new Interval(-cutterHalfD, cutterHalfD)).ToNurbsCurve();
                var cutTop = new Rectangle3d(new Plane(new Point3d(0, 0, cutTopZ), Vector3d.ZAxis),
                    new Interval(-cutterHalfW, cutterHalfW), new Interval(-cutterHalfD, cutterHalfD)).ToNurbsCurve();

                var cutterLoftResult = Brep.CreateFromLoft(new[] { cutBottom, cutTop },
                    Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);

                Brep cutterBrep = null;
                if (cutterLoftResult != null && cutterLoftResult.Length > 0)
                    cutterBrep = cutterLoftResult[0].CapPlanarHoles(tol);

                if (cutterBrep == null) return null;

                double[] tolerances = { tol, tol * 10.0, tol * 100.0 };
                foreach (var t in tolerances)
                {
                    try
                    {
                        var subtracted = Brep.CreateBooleanDifference(baseSolid, cutterBrep, t);
                        if (subtracted != null && subtracted.Length > 0 && subtracted[0] != null && subtracted[0].IsValid)
                            return subtracted[0];
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return null;
        }

        // ── Bezel Geometry Builders (individually named) ──

        /// <summary>
        /// Princess-cut bezel: a square tapered tube with square inner cavity.
        /// </summary>
        private static Brep BuildPrincessBezel(RhinoDoc doc,
            double gemWidth, double gemDepth, double wallMm,
            double topZModel, double bottomZModel, double gapMm, double taperFactor)
        {
            // Rectangle-section counterpart of the emerald builder with the same loft, ring-face,
            // join, boolean and cap chain, built around the world Z axis between the two heights;
            // an empty or inverted range returns null.
            if (topZModel <= bottomZModel) return null;

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double wall = Math.Max(0.0, wallMm) * mmScale;
            double gap = gapMm * mmScale;

            // Fillets sized relative to gem dimensions, capped at 0.15mm in model units
            double maxFilletMm = 0.15;
            // The corner allowance below is the smaller of 0.15 mm and 15% of the gem half-extent,
            // so small stones get a proportionally small reduction.
            double maxFillet = maxFilletMm * mmScale;

            double gemHalfW = gemWidth / 2.0;
            double gemHalfD = gemDepth / 2.0;

            // Example in a millimetre document, gem 6 square, wall 0.8, gap 0.1, taper 0.9:
            // allowance min(0.15, 0.45) = 0.15, top outer half 3.65, bottom outer 3.285, top inner
            // half 3.1, bottom inner 2.79; the top wall is then 0.55 thick.
            double topOuterHalfW = (gemHalfW - Math.Min(maxFillet, gemHalfW * 0.15)) + wall;
            double topOuterHalfD = (gemHalfD - Math.Min(maxFillet, gemHalfD * 0.15)) + wall;
            double bottomOuterHalfW = topOuterHalfW * taperFactor;
            double bottomOuterHalfD = topOuterHalfD * taperFactor;

            // The top inner outline is the gem plus the gap and the bottom inner outline is
            // tapered, as in the round and emerald builders.
            double topInnerHalfW = gemHalfW + gap;
            double topInnerHalfD = gemHalfD + gap;
            double bottomInnerHalfW = (gemHalfW + gap) * taperFactor;
            double bottomInnerHalfD = (gemHalfD + gap) * taperFactor;

            // All rectangles are centred on the world origin; the caller moves the finished bezel
            // onto the gem.
            double tol = doc.ModelAbsoluteTolerance;

            // Build square corner rectangles at top and bottom
            var outerTopCurve = new Rectangle3d(
                new Plane(new Point3d(0, 0, topZModel), Vector3d.ZAxis),
                new Interval(-topOuterHalfW, topOuterHalfW),
                new Interval(-topOuterHalfD, topOuterHalfD));
            var outerBottomCurve = new Rectangle3d(
                new Plane(new Point3d(0, 0, bottomZModel), Vector3d.ZAxis),
                new Interval(-bottomOuterHalfW, bottomOuterHalfW),
                new Interval(-bottomOuterHalfD, bottomOuterHalfD));
            var innerTopCurve = new Rectangle3d(
                new Plane(new Point3d(0, 0, topZModel), Vector3d.ZAxis),
                new Interval(-topInnerHalfW, topInnerHalfW),
                new Interval(-topInnerHalfD, topInnerHalfD));
            var innerBottomCurve = new Rectangle3d(
                new Plane(new Point3d(0, 0, bottomZModel), Vector3d.ZAxis),
                new Interval(-bottomInnerHalfW, bottomInnerHalfW),
                new Interval(-bottomInnerHalfD, bottomInnerHalfD));

            // All four rectangles are converted the same way, so their curves share start corner
            // and direction and the straight lofts stay untwisted.
            var outerTop = outerTopCurve.ToNurbsCurve();
            var outerBottom = outerBottomCurve.ToNurbsCurve();
            var innerTop = innerTopCurve.ToNurbsCurve();
            var innerBottom = innerBottomCurve.ToNurbsCurve();

            var outerWall = Brep.CreateFromLoft(new[] { outerBottom, outerTop },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            var innerWall = Brep.CreateFromLoft(new[] { innerTop, innerBottom },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            var breps = new List<Brep>();
            if (outerWall != null && outerWall.Length > 0) breps.AddRange(outerWall);
            if (innerWall != null && innerWall.Length > 0) breps.AddRange(innerWall);

            // Local function that shadows the class-level helper of the same name; the two calls
            // below resolve to it, so changes to the class helper do not affect princess bezels.
            Brep TryCreatePlanarRingFace(NurbsCurve outer, NurbsCurve inner, double toleranceVal)
            {
                try
                {
                    var outerFaces = Brep.CreatePlanarBreps(new[] { outer }, toleranceVal);
                    var innerFaces = Brep.CreatePlanarBreps(new[] { inner }, toleranceVal);
                    if (outerFaces != null && outerFaces.Length > 0 && innerFaces != null && innerFaces.Length > 0)
                    {
                        var faces = Brep.CreateBooleanDifference(outerFaces[0], innerFaces[0], toleranceVal);
                        if (faces != null && faces.Length > 0 && faces[0].IsValid)
                            return faces[0];
                    }
                }
                catch (Exception) { }
                return null;
            }

            var topCap = TryCreatePlanarRingFace(outerTop, innerTop, tol);
            var bottomCap = TryCreatePlanarRingFace(outerBottom, innerBottom, tol);

            if (topCap != null) breps.Add(topCap);
            if (bottomCap != null) breps.Add(bottomCap);

            // Same acceptance order as the other builders: the capped join first, then the raw
            // join if it is valid.
            if (breps.Count >= 3)
            {
                var joined = Brep.JoinBreps(breps, tol);
                if (joined != null && joined.Length > 0)
                {
                    var candidate = joined[0];
                    var capped = candidate.CapPlanarHoles(tol);
                    if (capped != null && capped.IsValid)
                        return capped;
                    if (candidate.IsValid)
                        return candidate;
                }
            }

            // The fallback cutter is the gem plus gap in each direction, constant through the full
            // height.
            var fallback = TryFallbackRectangularSubtract(outerWall, outerBottom, outerTop,
                gemHalfW + gap, gemHalfD + gap, topZModel, bottomZModel, tol);
            if (fallback != null) return fallback;

            if (outerWall != null && outerWall.Length > 0)
                return outerWall[0].CapPlanarHoles(tol);

            return null;
        }

        /// <summary>
        /// Round (brilliant) cut bezel: a circular tapered tube with cylindrical inner cavity.
        /// </summary>
        private static Brep BuildTaperedRoundBezelByHeight(RhinoDoc doc,
            double gemDiameter, double wallMm, double heightMm, double gapMm, double taperFactor)
        {
            // Round bezel from Z 0 down to minus the height in millimetres, centred on the world Z
            // axis; callers move it onto the gem afterwards. Negative heights are clamped to zero.
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double heightModel = Math.Max(0.0, heightMm) * mmScale;
            var (topOuterR, bottomOuterR, topInnerR, bottomInnerR) = ComputeBezelRadii(
                gemDiameter, wallMm, gapMm, taperFactor, mmScale);
            double tol = doc.ModelAbsoluteTolerance;
            return BuildTaperedTube(topOuterR, bottomOuterR, topInnerR, bottomInnerR,
                0.0, -heightModel, tol);
        }

        private static Brep BuildTaperedRoundBezel(RhinoDoc doc,
            double gemDiameter, double wallMm, double topZModel, double bottomZModel,
            double gapMm, double taperFactor)
        {
            // Same radii as the height-based version, but between given absolute heights; an empty
            // or inverted range returns null.
            if (topZModel <= bottomZModel) return null;

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            var (topOuterR, bottomOuterR, topInnerR, bottomInnerR) = ComputeBezelRadii(
                gemDiameter, wallMm, gapMm, taperFactor, mmScale);
            double tol = doc.ModelAbsoluteTolerance;
            return BuildTaperedTube(topOuterR, bottomOuterR, topInnerR, bottomInnerR,
                topZModel, bottomZModel, tol);
        }

        /// <summary>
        /// Example with gem diameter 5 (model units), wall 0.6, gap 0.05, taper 0.85 in a
        /// millimetre document: top outer 3.15, bottom outer 2.6775, top inner 2.55, bottom inner
        /// 2.1675.
        /// </summary>
        private static (double topOuterR, double bottomOuterR, double topInnerR, double bottomInnerR)
            ComputeBezelRadii(double gemDiameter, double wallMm, double gapMm, double taperFactor, double mmScale)
        {
            // The gem diameter already comes in model units; only the wall and gap are scaled from
            // millimetres.
            double wall = Math.Max(0.0, wallMm) * mmScale;
            double gap = gapMm * mmScale;
            double gemRadius = gemDiameter / 2.0;
            double topOuterRadius = gemRadius + gap + wall;
            double bottomOuterRadius = topOuterRadius * taperFactor;
            double topInnerRadius = gemRadius + gap;
            double bottomInnerRadius = topInnerRadius * taperFactor;
            return (topOuterRadius, bottomOuterRadius, topInnerRadius, bottomInnerRadius);
        }

        /// <summary>
        /// Creates a hollow tapered cylindrical tube (outer wall + inner cavity + rim caps).
        /// Shared by round brilliant bezel builders.
        /// </summary>
        private static Brep BuildTaperedTube(double topOuterR, double bottomOuterR,
            double topInnerR, double bottomInnerR,
            double topZ, double bottomZ, double tol)
        {
            // All four circles lie on horizontal planes centred on the world Z axis, so the tube
            // is always built at the origin and placed by the caller.
            var topOuterCircle = new Circle(new Plane(new Point3d(0, 0, topZ), Vector3d.ZAxis), topOuterR);
            var bottomOuterCircle = new Circle(new Plane(new Point3d(0, 0, bottomZ), Vector3d.ZAxis), bottomOuterR);
            var topInnerCircle = new Circle(new Plane(new Point3d(0, 0, topZ), Vector3d.ZAxis), topInnerR);
            var bottomInnerCircle = new Circle(new Plane(new Point3d(0, 0, bottomZ), Vector3d.ZAxis), bottomInnerR);

            var topOuter = topOuterCircle.ToNurbsCurve();
            var bottomOuter = bottomOuterCircle.ToNurbsCurve();
            var topInner = topInnerCircle.ToNurbsCurve();
            var bottomInner = bottomInnerCircle.ToNurbsCurve();

            // The outer loft runs bottom to top and the inner loft top to bottom, the same section
            // order every builder here uses for its two walls.
            var outerWall = Brep.CreateFromLoft(new[] { bottomOuter, topOuter },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            var innerWall = Brep.CreateFromLoft(new[] { topInner, bottomInner },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            var breps = new List<Brep>();
            if (outerWall != null && outerWall.Length > 0) breps.AddRange(outerWall);
            if (innerWall != null && innerWall.Length > 0) breps.AddRange(innerWall);

            // These calls use the class-level ring-face helper.
            var topCap = TryCreatePlanarRingFace(topOuter, topInner, tol);
            var bottomCap = TryCreatePlanarRingFace(bottomOuter, bottomInner, tol);

            if (topCap != null) breps.Add(topCap);
            if (bottomCap != null) breps.Add(bottomCap);

            if (breps.Count >= 3)
            {
                var joined = Brep.JoinBreps(breps, tol);
                if (joined != null && joined.Length > 0)
                {
                    var candidate = joined[0];
                    var capped = candidate.CapPlanarHoles(tol);
                    if (capped != null && capped.IsValid)
                        return capped;
                    if (candidate.IsValid)
                        return candidate;
                }
            }

            // The fallback bore is a straight cylinder of the top inner radius, so on this route
            // the cavity loses its taper.
            var fallback = TryFallbackBooleanSubtract(outerWall, bottomOuter, topOuter,
                topInnerR, topZ, bottomZ, tol);
            if (fallback != null)
                return fallback;

            if (outerWall != null && outerWall.Length > 0)
                return outerWall[0].CapPlanarHoles(tol);

            return null;
        }

        // ── CreateBezelFromMesh — smart non-cylindrical bezel ──

        /// <summary>
        /// Creates a smart bezel that hugs a non-cylindrical gem object (e.g. emerald cut)
        /// by extracting girdle outlines, offsetting them, and using Loft tapering.
        /// </summary>
        public static OperationResult<Guid> CreateBezelFromMesh(RhinoDoc doc, Mesh gemMesh, BezelParameters parameters)
        {
            // Builds a bezel around a mesh gem from its top-view silhouette: the largest closed
            // outline is offset by the gap and wall, the two offsets become the inner and outer
            // top profiles, scaled copies become the bottom profiles, and the pieces are joined or
            // boolean-cut as in the shape builders. The result is centred on the gem and added to
            // JK_Settings.
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");
            if (gemMesh == null || !gemMesh.IsValid)
                return OperationResult<Guid>.Fail("Gem mesh is invalid.");

            // Validation runs before any geometry is made and its message is passed through
            // unchanged.
            var paramsValidation = BezelValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double tol = doc.ModelAbsoluteTolerance;

            // The gap may be negative (an inward offset), so only the wall is clamped.
            double wall = Math.Max(0.0, parameters.WallMm) * mmScale;
            double gap = parameters.GapMm * mmScale;

            // ── 1. Measure gem bounding box ──
            var gemBbox = gemMesh.GetBoundingBox(true);
            if (!gemBbox.IsValid)
                return OperationResult<Guid>.Fail("Could not compute bounding box for gem mesh.");

            // Only the XY extents count here; the top of the bezel is later dropped by 15% of this
            // value below the gem's highest point.
            double gemLargestDim = Math.Max(gemBbox.Max.X - gemBbox.Min.X, gemBbox.Max.Y - gemBbox.Min.Y);
            var gemCenter = gemBbox.Center;

            // ── 2. Determine Z elevations ──
            double topZModel, bottomZModel;
            if (parameters.UseAutoHeight)
            {
                double gemCapZ = gemBbox.Max.Z;
                // Example in millimetres: gem from Z 0 to 4 and 8 across, TopOffset 0.2,
                // BottomOffset 0.5 gives top 4 - 1.2 + 0.2 = 3.0 and bottom -0.5.
                topZModel = gemCapZ - gemLargestDim * 0.15 + parameters.TopOffsetMm * mmScale;
                bottomZModel = gemBbox.Min.Z - parameters.BottomOffsetMm * mmScale;
            }
            else
            {
                // Manual mode builds from Z 0 downwards; the final move then centres the bezel on
                // the gem in all three axes.
                double heightModel = parameters.ManualHeightMm * mmScale;
                topZModel = 0.0;
                bottomZModel = -heightModel;
            }
            // A top at or below the bottom can come from large offsets in auto mode or a zero or
            // negative manual height.
            if (topZModel <= bottomZModel)
                return OperationResult<Guid>.Fail("Computed top Z is not above bottom Z; check height parameters.");

            // ── 3. Extract gem outlines via mesh silhouette ──
            var outlines = gemMesh.GetOutlines(Plane.WorldXY);
            // GetOutlines projects the mesh silhouette onto the world XY plane as polylines; no
            // outlines means the mesh cannot be used.
            if (outlines == null || outlines.Length == 0)
                return OperationResult<Guid>.Fail("Could not extract silhouette outlines from gem mesh.");

            // Join outlines into closed curves
            var joinCurves = new List<Curve>();
            foreach (var polyline in outlines)
            {
                // Polylines with fewer than two points cannot form a curve segment and are
                // skipped.
                if (polyline != null && polyline.Count >= 2)
                    joinCurves.Add(new PolylineCurve(polyline));
            }
            if (joinCurves.Count == 0)
                return OperationResult<Guid>.Fail("No valid outline segments to join.");

            // Joining at ten times the model tolerance lets silhouette segments with small gaps
            // still join into one loop.
            var joined = Curve.JoinCurves(joinCurves, tol * 10);
            Curve gemGirdle = SelectLargestClosedCurve(joined);
            if (gemGirdle == null)
                return OperationResult<Guid>.Fail("Could not form a closed girdle curve from mesh outlines.");

            // Round and Pear silhouettes are rebuilt to a smoother curve so the
            // loft wall ruling lines are clean and water-tight.
            bool needsRebuild = parameters.Shape == StoneShape.Round || parameters.Shape == StoneShape.Pear;
            // Rebuild gives 64 control points at degree 3 with end tangents kept; a failed or
            // invalid rebuild keeps the original polyline outline.
            if (needsRebuild)
            {
                var rebuilt = gemGirdle.Rebuild(64, 3, true);
                if (rebuilt != null && rebuilt.IsValid)
                    gemGirdle = rebuilt;
            }

            // Girdle outline center in XY, used as the offset/scale origin
            var baseBbox = gemGirdle.GetBoundingBox(true);
            // The girdle box centre, flattened to Z 0, is the scale origin for the bottom
            // profiles.
            var baseCenter = baseBbox.Center;
            var baseCenterPoint = new Point3d(baseCenter.X, baseCenter.Y, 0);

            // ── 4. Offset for wall thickness and gap ──
            // Negative gap means inward (tighter grip)
            CurveOffsetCornerStyle cornerStyle = needsRebuild
                ? CurveOffsetCornerStyle.Round
                : CurveOffsetCornerStyle.Sharp;
            // Three cases by the gap's sign with a tolerance dead zone; with tol 0.001, a gap of
            // 0.0005 takes the plain-copy branch.
            Curve offsetBase = gap > tol
                ? OffsetCurveOutward(gemGirdle, gap, baseCenterPoint, tol, cornerStyle)
                : gap < -tol
                    ? OffsetCurveInward(gemGirdle, -gap, baseCenterPoint, tol)
                    : gemGirdle.DuplicateCurve(); // near-zero gap: seat the bezel snugly

            // A failed gap offset falls back to the raw girdle instead of failing the bezel.
            if (offsetBase == null) offsetBase = gemGirdle.DuplicateCurve();

            // Outer wall layers
            Curve outerPoly = OffsetCurveOutward(offsetBase, wall, baseCenterPoint, tol, cornerStyle);
            // outerPoly serves as this guard and as the fallback for the outer layer; its failure
            // ends the operation.
            if (outerPoly == null)
                return OperationResult<Guid>.Fail("Could not offset girdle curve to create bezel wall. Try increasing the wall thickness.");

            // The inner layer is the gap outline pulled in by a fixed 0.15 mm, and the outer layer
            // is that inner layer plus the wall, so the cavity is the gem plus gap minus 0.15 mm.
            Curve firstOuterLayer = OffsetCurveInward(offsetBase, 0.15 * mmScale, baseCenterPoint, tol);
            if (firstOuterLayer == null) firstOuterLayer = offsetBase.DuplicateCurve();

            // When this offset fails, outerPoly is used instead; it was offset from the gap
            // outline, so the wall then ends 0.15 mm thicker.
            Curve secondOuterLayer = OffsetCurveOutward(firstOuterLayer, wall, baseCenterPoint, tol, cornerStyle);
            if (secondOuterLayer == null) secondOuterLayer = outerPoly;

            // ── 5. Build top and bottom profiles ──
            var topInner = TranslateCurveToZ(firstOuterLayer, topZModel);
            // Both top profiles are moved to the same height, which keeps them coplanar for the
            // top ring face.
            var topOuter = TranslateCurveToZ(secondOuterLayer, topZModel);

            // Bottom profiles are scaled about the girdle center by the taper factor
            var bottomInner = ScaleAndTranslateCurveToZ(firstOuterLayer, parameters.TaperFactor, baseCenterPoint, bottomZModel);
            // Taper 0.9 shrinks both bottom profiles by 10% about the girdle centre before they
            // are dropped to bottomZModel.
            var bottomOuter = ScaleAndTranslateCurveToZ(secondOuterLayer, parameters.TaperFactor, baseCenterPoint, bottomZModel);

            // A null profile at either height aborts, since every later step needs all four.
            if (topInner == null || topOuter == null || bottomInner == null || bottomOuter == null)
                return OperationResult<Guid>.Fail("Could not build bezel profile curves.");

            // ── 6. Loft tapered tube walls ──
            var outerWallLoft = Brep.CreateFromLoft(new[] { bottomOuter, topOuter },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);
            // As in the shape builders, the inner wall lofts top to bottom while the outer wall
            // lofts bottom to top.
            var innerWallLoft = Brep.CreateFromLoft(new[] { topInner, bottomInner },
                Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Straight, false);

            var breps = new List<Brep>();
            if (outerWallLoft != null && outerWallLoft.Length > 0) breps.AddRange(outerWallLoft);
            if (innerWallLoft != null && innerWallLoft.Length > 0) breps.AddRange(innerWallLoft);

            // ── 7. Cap top and bottom rings ──
            var topCap = TryCreatePlanarRingFace(topOuter, topInner, tol);
            // Ring faces need inner and outer profiles at one height to be coplanar, which holds
            // because both were moved to the same Z.
            var bottomCap = TryCreatePlanarRingFace(bottomOuter, bottomInner, tol);

            if (topCap != null) breps.Add(topCap);
            if (bottomCap != null) breps.Add(bottomCap);

            // candidate stays null until a step produces a brep, and each later route runs only if
            // every earlier one failed.
            Brep candidate = null;
            if (breps.Count >= 3)
            {
                var joinedBreps = Brep.JoinBreps(breps, tol);
                if (joinedBreps != null && joinedBreps.Length > 0)
                {
                    var joinedCandidate = joinedBreps[0];
                    var capped = joinedCandidate.CapPlanarHoles(tol);
                    if (capped != null && capped.IsValid)
                        candidate = capped;
                    else if (joinedCandidate.IsValid)
                        candidate = joinedCandidate;
                }
            }

            // ── 8. Fallback: subtract a cutter lofted between the inner profiles ──
            if (candidate == null)
            {
                // Unlike the shape builders' fallbacks, the cutter here is a normal loft between
                // the real inner profiles, so the cut keeps its taper.
                var baseSolid = TryCreateBaseSolid(outerWallLoft, bottomOuter, topOuter, tol);
                if (baseSolid != null)
                {
                    var cutterLoft = Brep.CreateFromLoft(new[] { bottomInner, topInner },
                        Point3d.Unset, Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);

                    if (cutterLoft != null && cutterLoft.Length > 0)
                    {
                        var cutter = cutterLoft[0].CapPlanarHoles(tol);
                        if (cutter != null)
                        {
                            // Same 1x, 10x, 100x tolerance ladder; break stops at the first valid
                            // result.
                            double[] tolerances = { tol, tol * 10.0, tol * 100.0 };
                            foreach (var t in tolerances)
                            {
                                try
                                {
                                    var subtracted = Brep.CreateBooleanDifference(baseSolid, cutter, t);
                                    if (subtracted != null && subtracted.Length > 0 && subtracted[0] != null && subtracted[0].IsValid)
                                    {
                                        candidate = subtracted[0];
                                        break;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }

            // Last resort: cap the outer wall loft
            if (candidate == null && outerWallLoft != null && outerWallLoft.Length > 0)
                candidate = outerWallLoft[0].CapPlanarHoles(tol);
            // Every route failed, including capping the outer wall alone.
            if (candidate == null)
                return OperationResult<Guid>.Fail("Failed to create smart bezel geometry.");

            // ── 9. Transform: translate XY to match gem center, Z stays at computed elevations ──
            var candBbox = candidate.GetBoundingBox(true);
            var candCenter = candBbox.Center;
            // Auto height keeps the computed Z and moves only XY onto the gem's box centre; manual
            // height moves by the full centre difference, e.g. gem centre (1,2,3) and bezel centre
            // (0,0,-2) give (1,2,5).
            var moveVector = parameters.UseAutoHeight
                ? new Vector3d(gemCenter.X - candCenter.X, gemCenter.Y - candCenter.Y, 0)
                : gemCenter - candCenter;
            // Transform changes candidate in place before it is added to the document.
            candidate.Transform(Transform.Translation(moveVector));

            // ── 10. Add to document ──
            int layer = EnsureLayer(doc, "JK_Settings");
            // Smart bezels go on the same layer as the shape bezels from CreateBezel.
            var attrs = new ObjectAttributes { LayerIndex = layer, Name = "JK_Bezel_Smart" };

            var id = doc.Objects.AddBrep(candidate, attrs);
            if (id == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add smart bezel to document.");

            // The height text records the manual value, or "auto" when heights came from the gem.
            string hStr = parameters.UseAutoHeight ? "auto" : $"{parameters.ManualHeightMm:F1}mm";
            ObjectMetadata.Stamp(doc, id, "Bezel",
                $"Style=Smart, Wall={parameters.WallMm:F2}mm, Height={hStr}");
            return OperationResult<Guid>.Succeed(id,
                "JewelKit: Created Smart bezel on layer 'JK_Settings'.");
        }

        /// <summary>
        /// Chooses a route by gem geometry: a valid mesh goes to the silhouette route, and other
        /// geometry is measured by its world-aligned box and passed to the round, princess or
        /// emerald builder by Shape. Other shapes produce no brep here and end in the failure
        /// below.
        /// </summary>
        public static OperationResult<Guid> CreateBezel(RhinoDoc doc, BezelParameters parameters)
        {
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = BezelValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            var gemObj = doc.Objects.FindId(parameters.GemId);
            if (gemObj == null)
                return OperationResult<Guid>.Fail("Gem object not found in document.");

            var gemGeo = gemObj.Geometry;
            if (gemGeo == null || !gemGeo.IsValid)
                return OperationResult<Guid>.Fail("Gem geometry is invalid.");

            // The mesh route repeats the document and parameter checks itself and does not use the
            // box measurements taken below.
            if (gemGeo is Mesh gemMesh && gemMesh.IsValid)
                return CreateBezelFromMesh(doc, gemMesh, parameters);

            var bbox = gemGeo.GetBoundingBox(true);
            if (!bbox.IsValid)
                return OperationResult<Guid>.Fail("Could not compute bounding box for gem.");

            // Width is the X extent and depth the Y extent, as the builders lay them out.
            // Axis-aligned stones are assumed.
            double gemWidth = bbox.Max.X - bbox.Min.X;
            double gemDepth = bbox.Max.Y - bbox.Min.Y;
            double gemHeight = bbox.Max.Z - bbox.Min.Z;
            var gemCenter = bbox.Center;

            // Only the width is compared with the tolerance before building.
            if (gemWidth <= doc.ModelAbsoluteTolerance)
                return OperationResult<Guid>.Fail("Measured gem diameter is too small.");

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);

            Brep bezelBrep = null;
            bool isAutoHeight = false;

            if (parameters.UseAutoHeight)
            {
                isAutoHeight = true;
                // Auto top is the gem top less 15% of its width plus TopOffset; a 6 mm wide gem
                // with top at 3.6 and no offset gives 2.7.
                double topZModel = bbox.Max.Z - gemWidth * 0.15 + parameters.TopOffsetMm * mmScale;
                double bottomZModel = bbox.Min.Z - parameters.BottomOffsetMm * mmScale;

                if (parameters.Shape == StoneShape.Round)
                    bezelBrep = BuildTaperedRoundBezel(doc, gemWidth, parameters.WallMm,
                        topZModel, bottomZModel, parameters.GapMm, parameters.TaperFactor);
                else if (parameters.Shape == StoneShape.Princess)
                    bezelBrep = BuildPrincessBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                        topZModel, bottomZModel, parameters.GapMm, parameters.TaperFactor);
                else if (parameters.Shape == StoneShape.Emerald)
                    bezelBrep = BuildEmeraldBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                        topZModel, bottomZModel, parameters.GapMm, parameters.TaperFactor);

                // An auto build that fails is tried once more with a height taken from the gem;
                // isAutoHeight is cleared so the final move also aligns Z.
                if (bezelBrep == null)
                {
                    // Fallback 1: Using projection heights with entered parameters; built from
                    // Z 0 downwards, so it is centred on the gem like a manual build.
                    isAutoHeight = false;
                    // Gem height in model units divided by mmScale gives millimetres; in a
                    // centimetre document a 0.4 cm stone is 4 mm, and offsets 0.2 and 0.5 make 4.7
                    // mm.
                    double fallbackTotalHeightMm = gemHeight / mmScale
                        + parameters.TopOffsetMm + parameters.BottomOffsetMm;

                    if (parameters.Shape == StoneShape.Round)
                        bezelBrep = BuildTaperedRoundBezelByHeight(doc, gemWidth, parameters.WallMm,
                            fallbackTotalHeightMm, parameters.GapMm, parameters.TaperFactor);
                    else if (parameters.Shape == StoneShape.Princess)
                        bezelBrep = BuildPrincessBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                            0, -(fallbackTotalHeightMm * mmScale), parameters.GapMm, parameters.TaperFactor);
                    else if (parameters.Shape == StoneShape.Emerald)
                        bezelBrep = BuildEmeraldBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                            0, -(fallbackTotalHeightMm * mmScale), parameters.GapMm, parameters.TaperFactor);
                }
            }
            else
            {
                // Manual heights
                double heightModel = parameters.ManualHeightMm * mmScale;

                // Round takes the millimetre height because its height-based builder converts it;
                // princess and emerald receive model-unit Z values.
                if (parameters.Shape == StoneShape.Round)
                    bezelBrep = BuildTaperedRoundBezelByHeight(doc, gemWidth, parameters.WallMm,
                        parameters.ManualHeightMm, parameters.GapMm, parameters.TaperFactor);
                else if (parameters.Shape == StoneShape.Princess)
                    bezelBrep = BuildPrincessBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                        0, -heightModel, parameters.GapMm, parameters.TaperFactor);
                else if (parameters.Shape == StoneShape.Emerald)
                    bezelBrep = BuildEmeraldBezel(doc, gemWidth, gemDepth, parameters.WallMm,
                        0, -heightModel, parameters.GapMm, parameters.TaperFactor);
            }

            if (bezelBrep == null)
                return OperationResult<Guid>.Fail("Failed to create bezel geometry.");

            var candBbox = bezelBrep.GetBoundingBox(true);
            var candCenter = candBbox.Center;
            // Same move rule as the mesh route: XY only for auto heights, the full centre
            // difference otherwise.
            var moveVector = isAutoHeight
                ? new Vector3d(gemCenter.X - candCenter.X, gemCenter.Y - candCenter.Y, 0)
                : gemCenter - candCenter;

            bezelBrep.Transform(Transform.Translation(moveVector));

            int layer = EnsureLayer(doc, "JK_Settings");
            // The shape's display string is used in both the object name and the message.
            var shapeLabel = parameters.Shape.ToDisplayString();
            var attrs = new ObjectAttributes { LayerIndex = layer, Name = "JK_Bezel_" + shapeLabel };

            var id = doc.Objects.AddBrep(bezelBrep, attrs);
            if (id == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add bezel to document.");

            string hStr = parameters.UseAutoHeight ? "auto" : $"{parameters.ManualHeightMm:F1}mm";
            ObjectMetadata.Stamp(doc, id, "Bezel",
                $"Style={shapeLabel}, Wall={parameters.WallMm:F2}mm, Height={hStr}");
            return OperationResult<Guid>.Succeed(id,
                $"JewelKit: Created {shapeLabel} bezel on layer 'JK_Settings'.");
        }

        /// <summary>
        /// Subtracts a cutter brep from a solid ring brep, adds every valid result with the ring's
        /// attributes, stamps them, and deletes both source objects only after every new object is
        /// found in the document.
        /// </summary>
        public static OperationResult<bool> CutHole(RhinoDoc doc, CutHoleParameters parameters)
        {
            if (doc == null)
                return OperationResult<bool>.Fail("No active document.");

            var paramsValidation = CutHoleValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<bool>.Fail(paramsValidation.Message);

            var ringObj = doc.Objects.FindId(parameters.RingId);
            var cutterObj = doc.Objects.FindId(parameters.CutterId);

            if (ringObj == null || cutterObj == null)
                return OperationResult<bool>.Fail("Ring or cutter object not found in document.");

            var ringBrep = ringObj.Geometry as Brep;
            var cutterBrep = cutterObj.Geometry as Brep;

            // The ring must be a closed solid; the cutter only needs to be valid.
            if (ringBrep == null || !ringBrep.IsSolid)
                return OperationResult<bool>.Fail("Ring must be a closed solid Brep.");
            if (cutterBrep == null || !cutterBrep.IsValid)
                return OperationResult<bool>.Fail("Cutter must be a valid Brep.");

            double tol = doc.ModelAbsoluteTolerance;
            // All boolean pieces are kept, so a cut that splits the ring gives several result
            // objects.
            var results = Brep.CreateBooleanDifference(ringBrep, cutterBrep, tol);
            if (results == null || results.Length == 0)
                return OperationResult<bool>.Fail("Boolean difference failed. Make sure cutter intersects the ring solid.");

            var validResults = new List<Brep>();
            foreach (var b in results)
            {
                if (b != null && b.IsValid)
                {
                    validResults.Add(b);
                }
            }

            if (validResults.Count == 0)
                return OperationResult<bool>.Fail("Boolean difference produced no valid geometry.");

            // Prepare attributes from original ring
            var ringAttrs = ringObj.Attributes?.Duplicate() ?? new ObjectAttributes();
            // The ring's earlier parameter string is kept so the new stamp can extend it.
            string originalParams = ringObj.Attributes?.GetUserString("JK_Params");

            var newIds = new List<Guid>();
            foreach (var b in validResults)
            {
                // A result whose add fails is dropped; the operation continues as long as at least
                // one result was added.
                Guid id = doc.Objects.AddBrep(b, ringAttrs);
                if (id != Guid.Empty)
                {
                    newIds.Add(id);
                }
            }

            if (newIds.Count == 0)
                return OperationResult<bool>.Fail("Boolean difference computed geometry but failed to add it to the document. Original objects have not been modified.");

            // Verify all added objects exist in document before mutating source
            foreach (var newId in newIds)
            {
                // If any added object cannot be found, every added object is deleted and the
                // originals stay, leaving the document as before.
                var verifyObj = doc.Objects.FindId(newId);
                if (verifyObj == null)
                {
                    // Rollback: delete any successfully added new objects and return early
                    foreach (var addedId in newIds)
                    {
                        var addedObj = doc.Objects.FindId(addedId);
                        if (addedObj != null) doc.Objects.Delete(addedObj, true);
                    }
                    return OperationResult<bool>.Fail("Boolean difference result could not be verified in document. Original objects have not been modified.");
                }
            }

            // Stamp metadata on all successfully added new objects
            foreach (var newId in newIds)
            {
                // Example: a ring parameter string "Size=7" and cutter id C gives
                // "Size=7;CutterId=C"; without one, only "CutterId=C".
                string stamp = string.IsNullOrEmpty(originalParams)
                    ? $"CutterId={parameters.CutterId}"
                    : $"{originalParams};CutterId={parameters.CutterId}";
                ObjectMetadata.Stamp(doc, newId, "Ring", stamp);
            }

            // Delete source objects only after new geometry is successfully created, added, and verified
            doc.Objects.Delete(ringObj, true);
            // The cutter is consumed together with the ring, so only the cut results remain.
            doc.Objects.Delete(cutterObj, true);

            string outcome =
                $"JewelKit: Cut hole completed — {newIds.Count} result solid(s) from boolean difference.";
            return OperationResult<bool>.Succeed(true, outcome);
        }

        /// <summary>Compatibility wrapper. The ring parameter is a Guid, not a RhinoObject.</summary>
        public static bool CutHole(RhinoDoc doc, Guid ringId, Guid cutterId)
        {
            // Wrapper that keeps only the success flag; the message is dropped.
            var result = CutHole(doc, new CutHoleParameters { RingId = ringId, CutterId = cutterId });
            return result.Success;
        }

        /// <summary>
        /// Builds a closed cylinder with the rail circle's radius, centred on the circle and
        /// running along its normal, with a length given in millimetres, and adds it to JK_Cutters.
        /// </summary>
        public static OperationResult<Guid> CreateCutter(RhinoDoc doc, CutterParameters parameters)
        {
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = CutterValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            Circle railCircle;

            // Unlike the band and signet steps, this looks neither at the selection nor prompts;
            // it uses the stamped rail lookup, then any circle curve.
            bool hasRail = TryGetLastRingRail(doc, out railCircle);

            // If no properly stamped rail found, fall back to any circle in the document
            string warningMsg = null;
            if (!hasRail)
            {
                var allCurves = doc.Objects.FindByObjectType(ObjectType.Curve);
                if (allCurves != null && allCurves.Length > 0)
                {
                    // Scanning from the end picks the last circle in the returned array;
                    // TryGetCircle here uses its default tolerance.
                    for (int i = allCurves.Length - 1; i >= 0; i--)
                    {
                        var obj = allCurves[i];
                        if (obj.Geometry is Curve curve && curve.TryGetCircle(out railCircle))
                        {
                            hasRail = true;
                            // The layer path feeds the warning; an object without attributes
                            // reports "Unknown".
                            var layerName = obj.Attributes?.LayerIndex >= 0 ? doc.Layers[obj.Attributes.LayerIndex].FullPath : "Unknown";
                            warningMsg = $" (used circle from layer '{layerName}')";
                            break;
                        }
                    }
                }
            }

            if (!hasRail)
                return OperationResult<Guid>.Fail("No ring rail found on 'JK_RingRails' and no circle found in document. Create a rail or draw a circle first.");

            double radius = railCircle.Radius;
            // A rail with near-zero radius would give a degenerate cylinder, so it is rejected.
            if (radius <= RhinoMath.ZeroEpsilon)
                return OperationResult<Guid>.Fail("Ring rail radius is invalid.");

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double lengthModel = parameters.LengthMm * mmScale;
            double halfLength = 0.5 * lengthModel;

            // The cylinder starts L/2 behind the rail's centre and runs along the rail's normal,
            // so it is centred on the rail. Rails from CreateRingRail lie in the world ZX plane at
            // the origin, so their axis is Y.
            Point3d startPt = railCircle.Center - railCircle.Normal * halfLength;
            // With a rail from CreateRingRail (normal along world Y) and length 20 mm in a
            // millimetre document, the cylinder runs from Y -10 to Y +10 around the origin.
            Plane cutterPlane = new Plane(startPt, railCircle.Normal);
            Circle cutterCircle = new Circle(cutterPlane, radius);
            Cylinder cylinder = new Cylinder(cutterCircle, lengthModel);
            // Both ends are capped so the cutter is a closed solid.
            Brep cutterBrep = cylinder.ToBrep(capBottom: true, capTop: true);

            if (cutterBrep == null || !cutterBrep.IsValid)
                return OperationResult<Guid>.Fail("Failed to create cutter cylinder geometry.");

            int cuttersLayer = EnsureLayer(doc, "JK_Cutters");
            var attrs = new ObjectAttributes { LayerIndex = cuttersLayer, Name = "JK_Cutter_Hole" };

            Guid cutterId = doc.Objects.AddBrep(cutterBrep, attrs);
            if (cutterId == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add cutter cylinder to document.");

            ObjectMetadata.Stamp(doc, cutterId, "Cutter", $"Length={parameters.LengthMm:F1}mm");

            // The warning suffix is added only when a fallback circle was used.
            string msg = "JewelKit: Created cutter cylinder on layer 'JK_Cutters'." + (warningMsg ?? string.Empty);
            return OperationResult<Guid>.Succeed(cutterId, msg);
        }

        /// <summary>Compatibility wrapper returning only the cutter id.</summary>
        public static Guid CreateCutter(RhinoDoc doc, double lengthMm = Constants.DefaultCutterLengthMm)
        {
            // Wrapper that returns Guid.Empty on any failure.
            var result = CreateCutter(doc, new CutterParameters { LengthMm = lengthMm });
            return result.Success ? result.Value : Guid.Empty;
        }

        /// <summary>
        /// Measures a gem by its world-aligned box: width is the larger of the X and Y extents,
        /// depth the smaller, height the Z extent, and the shape is passed through as given. Any
        /// missing or invalid input, or a box with no horizontal extent beyond tolerance, returns
        /// null.
        /// </summary>
        internal static GemAnalysisResult AnalyseGem(RhinoDoc doc, Guid gemId, StoneShape shape)
        {
            if (doc == null) return null;
            var obj = doc.Objects.FindId(gemId);
            if (obj == null) return null;
            var geo = obj.Geometry;
            if (geo == null || !geo.IsValid) return null;

            var bbox = geo.GetBoundingBox(true);
            if (!bbox.IsValid) return null;

            double xDim = bbox.Max.X - bbox.Min.X;
            double yDim = bbox.Max.Y - bbox.Min.Y;
            double maxDim = Math.Max(xDim, yDim);
            if (maxDim <= doc.ModelAbsoluteTolerance) return null;

            return new GemAnalysisResult
            {
                SourceObjectId = gemId,
                DetectedShape = shape,
                WidthModel = maxDim,
                DepthModel = Math.Min(xDim, yDim),
                HeightModel = bbox.Max.Z - bbox.Min.Z,
                BoundingBox = bbox,
                CenterPoint = bbox.Center,
                TopZ = bbox.Max.Z,
                BottomZ = bbox.Min.Z
            };
        }

        // ── Gem Importer ──

        /// <summary>
        /// Calculates the automatic depth (height) for a given gem shape and width
        /// from a fixed depth-to-width ratio per cut.
        /// </summary>
        public static double CalculateGemDepth(StoneShape shape, double widthMm)
        {
            // Depth-to-width ratio per cut
            double ratio;
            // A 5 mm round gives 3.05 mm; shapes not listed use the round ratio.
            switch (shape)
            {
                case StoneShape.Round:
                    ratio = 0.61;
                    break;
                case StoneShape.Emerald:
                    ratio = 0.65;
                    break;
                case StoneShape.Pear:
                    ratio = 0.60;
                    break;
                case StoneShape.Princess:
                    ratio = 0.70;
                    break;
                case StoneShape.Baguette:
                    ratio = 0.65;
                    break;
                default:
                    ratio = 0.61;
                    break;
            }

            return widthMm * ratio;
        }

        /// <summary>
        /// Places a gem at the specified location with automatic depth.
        /// The height is calculated from the proportions of the chosen gem's cut.
        /// </summary>
        public static OperationResult<Guid> ImportGem(RhinoDoc doc,
            StoneShape shape, double widthMm, double lengthMm, Point3d location)
        {
            // Loads the shape's embedded master model, moves its box centre to the origin, scales
            // X, Y and Z independently to width, length and the computed depth, moves it to
            // location and adds it to JK_Gems.
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            // Both dimensions must be positive; depth comes from width alone, so length does not
            // change it.
            if (widthMm <= 0 || lengthMm <= 0)
                return OperationResult<Guid>.Fail("Dimensions must be positive numbers.");

            double autoDepthMm = CalculateGemDepth(shape, widthMm);

            // Null when the resource is missing or holds no usable geometry.
            var sourceGeo = LoadGemFromResource(GetGemResourceName(shape));
            if (sourceGeo == null)
                return OperationResult<Guid>.Fail(
                    "Master model for " + shape.ToDisplayString() + " not found in embedded resources.");

            var originBbox = sourceGeo.GetBoundingBox(true);
            double origWidth = originBbox.Max.X - originBbox.Min.X;
            double origDepth = originBbox.Max.Y - originBbox.Min.Y;
            double origHeight = originBbox.Max.Z - originBbox.Min.Z;

            // Each master extent is a divisor in the scale factors below, so all three must be
            // non-zero.
            if (origWidth <= RhinoMath.ZeroEpsilon
                || origDepth <= RhinoMath.ZeroEpsilon
                || origHeight <= RhinoMath.ZeroEpsilon)
                return OperationResult<Guid>.Fail("Master gem geometry has zero extent on one or more axes.");

            // This factor runs model to millimetres, so dividing millimetres by it gives model
            // units; with a 1 mm master in a millimetre document, width 6 gives scaleX 6.
            double mmScale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);

            double scaleX = widthMm / mmScale / origWidth;
            double scaleY = lengthMm / mmScale / origDepth;
            double scaleZ = autoDepthMm / mmScale / origHeight;

            // Working on a duplicate leaves the loaded source untouched, and its type is still
            // reported in the message.
            var gem = sourceGeo.Duplicate();

            // Center the master model on the origin, then scale to the new dimensions
            Point3d originCenter = originBbox.Center;
            gem.Transform(Transform.Translation(-originCenter.X, -originCenter.Y, -originCenter.Z));
            gem.Transform(Transform.Scale(Plane.WorldXY, scaleX, scaleY, scaleZ));

            // Skipped when location is exactly the origin, where the gem already sits after
            // centring.
            if (location != Point3d.Origin)
                gem.Transform(Transform.Translation(location - Point3d.Origin));

            int layer = EnsureLayer(doc, "JK_Gems");
            string objectName = $"{shape.ToDisplayString()}_{widthMm:F2}x{lengthMm:F2}mm";
            var attrs = new ObjectAttributes { LayerIndex = layer, Name = objectName };

            Guid id = Guid.Empty;
            // Only breps and meshes are added; any other type leaves id empty and ends in the
            // failure below.
            if (gem is Brep gemBrep)
                id = doc.Objects.AddBrep(gemBrep, attrs);
            else if (gem is Mesh gemMesh)
                id = doc.Objects.AddMesh(gemMesh, attrs);

            if (id == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add gem geometry to document.");

            ObjectMetadata.Stamp(doc, id, "Gem",
                $"Shape={shape.ToDisplayString()}, Width={widthMm:F2}mm, Length={lengthMm:F2}mm, Depth={autoDepthMm:F2}mm");

            string geomType = sourceGeo is Mesh ? "Mesh" : "Brep";
            string successMsg = $"JewelKit: {objectName} ({geomType}, depth auto: {autoDepthMm:F2}mm) placed on layer 'JK_Gems'.";
            return OperationResult<Guid>.Succeed(id, successMsg);
        }

        /// <summary>Compatibility wrapper for legacy callers using a single diameter.</summary>
        public static OperationResult<Guid> ImportGem(RhinoDoc doc,
            StoneShape shape, double diameterMm, Point3d location)
        {
            // Single-diameter form: width and length are equal.
            return ImportGem(doc, shape, diameterMm, diameterMm, location);
        }

        /// <summary>
        /// Maps a shape to its embedded resource name; shapes not listed use the round master.
        /// </summary>
        private static string GetGemResourceName(StoneShape shape)
        {
            string fileName;
            switch (shape)
            {
                case StoneShape.Round:      fileName = "Round_1mm.3dm"; break;
                case StoneShape.Princess:   fileName = "Princess_1mm.3dm"; break;
                case StoneShape.Pear:       fileName = "Pear_1mm.3dm"; break;
                case StoneShape.Emerald:    fileName = "Emerald_1mm.3dm"; break;
                case StoneShape.Baguette:   fileName = "Baguette_1mm.3dm"; break;
                default:                    fileName = "Round_1mm.3dm"; break;
            }
            return "JewelKit.Resources.Gems." + fileName;
        }

        private static GeometryBase LoadGemFromResource(string resourceName)
        {
            // The using block disposes the resource stream whether or not parsing succeeds; a
            // missing resource gives a null stream and a null result.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = asm.GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                return LoadGeometryFromStream(stream);
            }
        }

        /// <summary>
        /// File3dm.Read takes a path, so the stream is written to a uniquely named temporary file
        /// first. Any exception is printed and returns null.
        /// </summary>
        private static GeometryBase LoadGeometryFromStream(Stream stream)
        {
            // tempPath stays null until a name is chosen, so the finally block only deletes a file
            // this call named.
            string tempPath = null;
            try
            {
                tempPath = Path.Combine(Path.GetTempPath(),
                    "jewelkit_gem_" + Guid.NewGuid() + ".3dm");
                using (var fs = File.Create(tempPath))
                {
                    stream.CopyTo(fs);
                }

                // Read-only parse of the .3dm file; no document is created or opened.
                using var file = File3dm.Read(tempPath);
                if (file == null) return null;

                // Priority: the first valid closed brep, then the first valid closed mesh, then
                // any valid mesh; results are duplicated so they outlive the disposed file.
                foreach (File3dmObject obj in file.Objects)
                {
                    if (obj.Geometry is Brep bp && bp.IsSolid && bp.IsValid)
                        return bp.DuplicateBrep();
                }
                foreach (File3dmObject obj in file.Objects)
                {
                    if (obj.Geometry is Mesh mesh && mesh.IsValid && mesh.IsClosed)
                        return mesh.DuplicateMesh();
                }
                foreach (File3dmObject obj in file.Objects)
                {
                    if (obj.Geometry is Mesh mesh && mesh.IsValid)
                        return mesh.DuplicateMesh();
                }
                return null;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("JewelKit: Failed to read gem master model - " + ex.Message);
                return null;
            }
            finally
            {
                if (tempPath != null)
                {
                    // A failed delete is ignored, so the temporary file may remain.
                    try { System.IO.File.Delete(tempPath); } catch { }
                }
            }
        }

        /// <summary>
        /// Finds a layer by full path and adds a new layer with that name when none exists;
        /// repeated calls with the same name reuse the first index.
        /// </summary>
        internal static int EnsureLayer(RhinoDoc doc, string name)
        {
            int index = doc.Layers.FindByFullPath(name, -1);
            if (index >= 0) return index;
            var layer = new Layer { Name = name };
            return doc.Layers.Add(layer);
        }

        /// <summary>
        /// Meshes a brep with fixed settings, appends every valid piece into one mesh, shifts it
        /// along +X by the brep's width plus an offset so it sits beside the source, and adds it
        /// with the source's attributes and a "_Mesh" name suffix.
        /// </summary>
        public static OperationResult<Guid> CreatePrintMesh(RhinoDoc doc, PrintMeshParameters parameters)
        {
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = PrintMeshValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            var selObj = doc.Objects.FindId(parameters.SourceObjectId);
            if (selObj == null)
                return OperationResult<Guid>.Fail("Source object not found in document.");

            Brep selBrep = selObj.Geometry as Brep;
            if (selBrep == null || !selBrep.IsValid)
                return OperationResult<Guid>.Fail("Source object is not a valid Brep.");

            // These meshing values are used as given, without millimetre conversion, so mesh
            // density depends on the document's unit system.
            var meshingParams = new MeshingParameters
            {
                Tolerance = 0.01,
                MinimumEdgeLength = 0.01,
                MaximumEdgeLength = 0.5,
                RelativeTolerance = 0.01
            };

            var meshes = Mesh.CreateFromBrep(selBrep, meshingParams);
            if (meshes == null || meshes.Length == 0)
                return OperationResult<Guid>.Fail("Meshing operation produced no geometry.");

            // Pieces are appended into one mesh so the result is a single document object.
            var combinedMesh = new Mesh();
            foreach (var m in meshes)
            {
                if (m != null && m.IsValid)
                {
                    combinedMesh.Append(m);
                }
            }

            if (!combinedMesh.IsValid)
                return OperationResult<Guid>.Fail("Combined mesh is invalid.");

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            var bbox = selBrep.GetBoundingBox(true);
            double selBrepWidth = bbox.Max.X - bbox.Min.X;

            double offsetModel = parameters.OffsetMm * mmScale;
            // Example: a brep 10 wide with offset 2 mm in a millimetre document moves 12 along X,
            // so the mesh's min X lands 2 past the source's max X.
            var transform = Transform.Translation(selBrepWidth + offsetModel, 0, 0);
            combinedMesh.Transform(transform);

            // Attributes are copied so the mesh keeps the source's layer; a source without a name
            // produces just "_Mesh".
            var attrs = selObj.Attributes.Duplicate();
            attrs.Name = selObj.Attributes.Name + "_Mesh";

            Guid newId = doc.Objects.AddMesh(combinedMesh, attrs);
            if (newId == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add mesh to document.");

            ObjectMetadata.Stamp(doc, newId, "PrintMesh",
                $"Source={parameters.SourceObjectId};Offset={parameters.OffsetMm:F1}mm");

            string outText = "JewelKit: Successfully created 1 mesh(es) for 3D printing.";
            return OperationResult<Guid>.Succeed(newId, outText);
        }

        /// <summary>Compatibility wrapper returning only the mesh id.</summary>
        public static Guid CreatePrintMesh(RhinoDoc doc, Guid brepId, double offsetMm = Constants.DefaultMeshOffsetMm)
        {
            // Wrapper that returns Guid.Empty on any failure.
            var result = CreatePrintMesh(doc, new PrintMeshParameters { SourceObjectId = brepId, OffsetMm = offsetMm });
            return result.Success ? result.Value : Guid.Empty;
        }

        // ── Parametric band profile helpers ──

        /// <summary>
        /// Creates a band profile curve of the given type in the given plane.
        /// Plane X runs across the band width, plane Y along the thickness.
        /// </summary>
        internal static Curve CreateProfileByType(ProfileType type, Plane plane,
            double width, double thickness,
            double tolerance = 0.001, double angleTolerance = 0.0)
        {
            // Profiles are centred on the plane origin along plane X and grow from Y 0 to Y
            // thickness, so the plane origin is the midpoint of the band's inner edge.
            Curve profileCurve;

            switch (type)
            {
                case ProfileType.Rectangle:
                {
                    profileCurve = CreateRectangleProfile(plane, width, thickness);
                    // The 0.2 fillet radius is passed as is, in the same units as width and
                    // thickness, without millimetre conversion.
                    profileCurve = FilletAllCorners(profileCurve, 0.2, tolerance, angleTolerance);
                    break;
                }

                case ProfileType.KnifeEdge:
                {
                    profileCurve = CreateKnifeEdgeProfile(plane, width, thickness);
                    // Rounding the knife tip lowers its peak below thickness; the rescale
                    // stretches the profile along plane Y until its extent equals thickness again.
                    profileCurve = AdjustProfileThickness(plane, profileCurve, thickness);
                    break;
                }

                case ProfileType.HalfRound:
                // Unknown types fall through to the half-round profile.
                default:
                {
                    profileCurve = CreateHalfRoundProfile(plane, width, thickness);
                    break;
                }
            }

            return profileCurve;
        }

        private static Curve CreateRectangleProfile(Plane plane, double width, double thickness)
        {
            // Four corners from Y 0 up to Y thickness, closed by repeating the first.
            double halfWidth = width * 0.5;

            Point3d p1 = plane.PointAt(-halfWidth, 0.0);
            Point3d p2 = plane.PointAt(halfWidth, 0.0);
            Point3d p3 = plane.PointAt(halfWidth, thickness);
            Point3d p4 = plane.PointAt(-halfWidth, thickness);

            Polyline polyline = new Polyline(new[] { p1, p2, p3, p4, p1 });
            return polyline.ToNurbsCurve();
        }

        private static Curve CreateHalfRoundProfile(Plane plane, double width, double thickness)
        {
            // The arc passes through three points, so it is circular: thickness equal to half the
            // width gives a true semicircle, smaller gives a shallower segment, larger a deeper
            // one.
            double halfWidth = width * 0.5;

            // Width is along the plane X axis, thickness along the plane Y axis
            Point3d left = plane.PointAt(-halfWidth, 0.0);
            Point3d right = plane.PointAt(halfWidth, 0.0);
            Point3d topApex = plane.PointAt(0.0, thickness);

            // Arc runs right, apex, left so it continues from the end of the base line, which runs
            // left to right.
            var arc = new ArcCurve(new Arc(right, topApex, left));
            var baseLine = new Line(left, right);

            // Close as base line + arc
            var poly = new PolyCurve();
            poly.Append(new LineCurve(baseLine));
            poly.Append(arc);
            // The line and arc already meet at both ends; MakeClosed only snaps ends that lie
            // within 0.01.
            poly.MakeClosed(0.01);

            return poly.ToNurbsCurve();
        }

        private static Curve CreateKnifeEdgeProfile(Plane plane, double width, double thickness)
        {
            // A triangle from the base corners to the apex, with the apex rounded by a fixed 0.1
            // radius in model units; degenerate input falls back to a plain triangle.
            double halfWidth = width * 0.5;
            double filletRadius = 0.1;

            Point3d baseLeft = plane.PointAt(-halfWidth, 0.0);
            Point3d baseRight = plane.PointAt(halfWidth, 0.0);
            Point3d topKnifePoint = plane.PointAt(0.0, thickness);

            // Both vectors point from the apex down to the base corners.
            Vector3d leftToTop = baseLeft - topKnifePoint;
            Vector3d rightToTop = baseRight - topKnifePoint;
            // Zero width and zero thickness give zero-length vectors that cannot be unitized.
            if (!leftToTop.Unitize() || !rightToTop.Unitize())
            {
                var fallback = new Polyline(new[] { baseLeft, topKnifePoint, baseRight, baseLeft });
                var fallbackCurve = fallback.ToNurbsCurve();
                fallbackCurve.MakeClosed(0.01);
                return fallbackCurve;
            }

            double interiorAngle = Vector3d.VectorAngle(leftToTop, rightToTop);
            // Below 1 degree the tip is so sharp that the tangent distance would be huge, so the
            // plain triangle is returned.
            if (interiorAngle < RhinoMath.ToRadians(1.0))
            {
                var fallback = new Polyline(new[] { baseLeft, topKnifePoint, baseRight, baseLeft });
                var fallbackCurve = fallback.ToNurbsCurve();
                fallbackCurve.MakeClosed(0.01);
                return fallbackCurve;
            }

            // Tangent points lie radius/tan(angle/2) from the apex; width 2 and thickness 1 give a
            // 90 degree tip, tangent distance 0.1 and centre distance 0.1/sin(45) ≈ 0.1414.
            double tangentDistance = filletRadius / Math.Tan(interiorAngle * 0.5);
            Point3d leftTangent = topKnifePoint + leftToTop * tangentDistance;
            Point3d rightTangent = topKnifePoint + rightToTop * tangentDistance;

            // The sum of the two side directions is the bisector pointing into the profile; it is
            // zero only for opposite sides, and then straight down is used.
            Vector3d tangentToCenter = leftToTop + rightToTop;
            if (!tangentToCenter.Unitize())
                tangentToCenter = -Vector3d.YAxis;

            double centerDistance = filletRadius / Math.Sin(interiorAngle * 0.5);
            Point3d filletCenter = topKnifePoint + tangentToCenter * centerDistance;

            Vector3d filletLeftVector = leftTangent - filletCenter;
            Vector3d filletRightVector = rightTangent - filletCenter;
            if (!filletLeftVector.Unitize() || !filletRightVector.Unitize())
            {
                var fallback = new Polyline(new[] { baseLeft, topKnifePoint, baseRight, baseLeft });
                var fallbackCurve = fallback.ToNurbsCurve();
                fallbackCurve.MakeClosed(0.01);
                return fallbackCurve;
            }

            Vector3d midDir = filletLeftVector + filletRightVector;
            if (!midDir.Unitize())
                midDir = topKnifePoint - filletCenter;

            // The midpoint lies on the fillet circle toward the apex, so the three-point arc
            // bulges toward the tip.
            Point3d midPoint = filletCenter + midDir * filletRadius;
            var fillet = new ArcCurve(new Arc(leftTangent, midPoint, rightTangent));

            var poly = new PolyCurve();
            poly.Append(new LineCurve(baseLeft, leftTangent));
            poly.Append(fillet);
            poly.Append(new LineCurve(rightTangent, baseRight));
            // The closing base line runs right to left, back to the first point.
            poly.Append(new LineCurve(baseRight, baseLeft));
            poly.MakeClosed(0.01);
            return poly.ToNurbsCurve();
        }

        private static Curve FilletAllCorners(Curve baseCurve, double radius, double tolerance, double angleTolerance)
        {
            // A null curve returns null; a failed or invalid fillet returns the unfilleted curve.
            if (baseCurve == null) return null;
            Curve filleted = Curve.CreateFilletCornersCurve(
                baseCurve,
                radius,
                tolerance,
                angleTolerance);

            if (filleted != null && filleted.IsValid)
                return filleted;

            return baseCurve;
        }

        /// <summary>
        /// Scales the profile along the plane Y axis so that its extent in that
        /// direction matches the target thickness.
        /// </summary>
        private static Curve AdjustProfileThickness(Plane profilePlane,
            Curve curve, double targetThickness)
        {
            // Null or invalid curves are returned unchanged.
            if (curve == null || !curve.IsValid)
                return curve;

            BoundingBox profileBoundingBox = curve.GetBoundingBox(profilePlane);
            double currentWidth = profileBoundingBox.Max.Y - profileBoundingBox.Min.Y;
            // A profile with no Y extent cannot be scaled to a thickness and is left alone.
            if (currentWidth <= RhinoMath.ZeroEpsilon)
                return curve;

            double widthScale = targetThickness / currentWidth;
            // Within 0.1% of the target no scaling is done.
            if (Math.Abs(widthScale - 1.0) < 0.001)
                return curve;

            // Scaling about the plane origin keeps the base at Y 0 fixed and moves only the top;
            // an extent of 0.96 with target 1.0 scales Y by about 1.0417.
            Transform thicknessScale = Transform.Scale(profilePlane, 1.0, widthScale, 1.0);
            curve.Transform(thicknessScale);

            return curve;
        }

        /// <summary>
        /// Creates a profile curve on a selected band rail at top or bottom position.
        /// </summary>
        public static OperationResult<Guid> CreateBandProfile(RhinoDoc doc, BandProfileParameters parameters)
        {
            // Resolves the rail by selection, stamped rail or prompt, then delegates; parameters
            // are validated both here and in the delegate.
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = BandProfileValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            if (!TryResolveRailCircle(doc, out var railCircle))
                return OperationResult<Guid>.Fail("No ring rail found and no circle was selected. Create a rail or select a circle first.");

            return CreateBandProfileFromCircle(doc, railCircle, parameters);
        }

        /// <summary>
        /// Creates a profile curve directly using the provided rail circle.
        /// </summary>
        public static OperationResult<Guid> CreateBandProfileFromCircle(RhinoDoc doc, Circle railCircle, BandProfileParameters parameters)
        {
            // Builds one profile at the top or bottom point of the given circle, perpendicular to
            // the circle there, and adds it to JK_Profiles.
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = BandProfileValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double widthModel = parameters.WidthMm * mmScale;
            double thicknessModel = parameters.ThicknessMm * mmScale;

            // Highest (top) or lowest (bottom) point on the rail circle.
            Point3d topQuadPoint = parameters.IsBottom
                ? GetCircleBottomQuad(railCircle)
                : GetCircleTopQuad(railCircle);

            // Profile plane: Y axis = radial direction from the circle center to the quad point,
            // X axis = world Y (or world X if nearly parallel) made perpendicular to the radial.
            Vector3d railRadial = topQuadPoint - railCircle.Center;
            // A zero radial vector (point at the centre) falls back to world Z.
            if (!railRadial.Unitize()) railRadial = Vector3d.ZAxis;

            Vector3d profileXAxis = Vector3d.YAxis;
            // For a CreateRingRail circle at its top, the radial is +Z and world Y already lies
            // perpendicular, so the profile stands in the world YZ plane, across the rail; only a
            // radial nearly along Y switches to world X before the projection below.
            if (Math.Abs(profileXAxis * railRadial) > 0.999)
                profileXAxis = Vector3d.XAxis;
            profileXAxis -= railRadial * (profileXAxis * railRadial);
            if (!profileXAxis.Unitize()) profileXAxis = Vector3d.XAxis;

            // Plane X is the band width and plane Y the radial, so thickness grows outward from
            // the rail at both the top and bottom.
            Plane orthogonalPlane = new Plane(topQuadPoint, profileXAxis, railRadial);

            // Document tolerances are passed through for the rectangle fillet.
            Curve profileCurve = CreateProfileByType(parameters.ProfileType, orthogonalPlane,
                widthModel, thicknessModel,
                doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);
            if (profileCurve == null || !profileCurve.IsValid)
                return OperationResult<Guid>.Fail("Failed to create band profile curve.");

            string shapeLabel = parameters.ProfileType.ToDisplayString();
            int layer = EnsureLayer(doc, "JK_Profiles");

            string locLabel = parameters.IsBottom ? "Bottom" : "Top";
            // Spaces are removed from the display label in the object name.
            var attrs = new ObjectAttributes
            {
                LayerIndex = layer,
                Name = "JK_Profile_" + shapeLabel.Replace(" ", "") + "_" + locLabel
            };

            Guid id = doc.Objects.AddCurve(profileCurve, attrs);
            if (id == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add profile curve to document.");

            ObjectMetadata.Stamp(doc, id, "Profile",
                $"Type={shapeLabel};W={parameters.WidthMm:F2};T={parameters.ThicknessMm:F2};Loc={locLabel}");
            string outText = $"JewelKit: Created {shapeLabel} band profile (W {parameters.WidthMm:0.00} mm, T {parameters.ThicknessMm:0.00} mm) at ring {locLabel.ToLower()}.";
            return OperationResult<Guid>.Succeed(id, outText);
        }

        /// <summary>Compatibility wrapper that preserves old string-based profile dispatch.</summary>
        public static Guid CreateBandProfile(RhinoDoc doc, string profileType,
            double width, double thickness, bool isBottom = false)
        {
            // An unrecognised string yields the enum's zero value through GetValueOrDefault.
            var profile = ProfileTypeExtensions.FromDisplayString(profileType).GetValueOrDefault();
            var result = CreateBandProfile(doc, new BandProfileParameters
            {
                ProfileType = profile,
                WidthMm = width,
                ThicknessMm = thickness,
                IsBottom = isBottom
            });
            return result.Success ? result.Value : Guid.Empty;
        }

        public static Guid CreateBandProfileFromCircle(RhinoDoc doc, Circle railCircle,
            string profileType, double width, double thickness, bool isBottom = false)
        {
            var profile = ProfileTypeExtensions.FromDisplayString(profileType).GetValueOrDefault();
            var result = CreateBandProfileFromCircle(doc, railCircle, new BandProfileParameters
            {
                ProfileType = profile,
                WidthMm = width,
                ThicknessMm = thickness,
                IsBottom = isBottom
            });
            return result.Success ? result.Value : Guid.Empty;
        }

        // ── Prong/Basket Settings ──

        public static OperationResult<List<ProngSettingItem>> CreateProngs(
            RhinoDoc doc, ProngParameters parameters)
        {
            // Validates, measures the gem box through GemFootprint and hands off to the
            // shape-specific basket builder.
            if (doc == null)
                return OperationResult<List<ProngSettingItem>>.Fail("No active document.");

            var paramsValidation = ProngValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<List<ProngSettingItem>>.Fail(paramsValidation.Message);

            var gemObj = doc.Objects.FindId(parameters.GemId);
            if (gemObj == null)
                return OperationResult<List<ProngSettingItem>>.Fail("Gem object not found in document.");

            var gemGeo = gemObj.Geometry;
            if (gemGeo == null || !gemGeo.IsValid)
                return OperationResult<List<ProngSettingItem>>.Fail("Gem geometry is invalid.");

            var bbox = gemGeo.GetBoundingBox(true);
            if (!bbox.IsValid)
                return OperationResult<List<ProngSettingItem>>.Fail("Could not compute bounding box for gem.");

            // MajorExtent is checked against tolerance before any prong geometry is made.
            var footprint = GemFootprint.FromBoundingBox(bbox);
            double gemWidth = footprint.MajorExtent;
            if (gemWidth <= doc.ModelAbsoluteTolerance)
                return OperationResult<List<ProngSettingItem>>.Fail("Measured gem diameter is too small.");

            return DispatchBasketGeometry(doc, footprint, parameters);
        }

        /// <summary>
        /// Builds a box below the gem's bottom to trim the prong and rail bottoms flat.
        /// </summary>
        private static Brep BuildBottomCuttingBox(BoundingBox bbox, double halfWidth, double depth)
        {
            // The box's top face is the gem's lowest Z, reaching depth below and halfWidth + depth
            // either side of the centre; centre (0,0), halfWidth 3, depth 0.8 and min Z -2 give X
            // and Y -3.8..3.8 and Z -2.8..-2.
            var min = new Point3d(bbox.Center.X - halfWidth - depth,
                                  bbox.Center.Y - halfWidth - depth,
                                  bbox.Min.Z - depth);
            var max = new Point3d(bbox.Center.X + halfWidth + depth,
                                  bbox.Center.Y + halfWidth + depth,
                                  bbox.Min.Z);
            var cuttingBox = new Box(new BoundingBox(min, max));
            return cuttingBox.ToBrep();
        }

        /// <summary>
        /// Performs a boolean subtract of a cutting box from a target Brep, returning the trimmed result.
        /// </summary>
        private static Brep TrimWithCuttingBox(Brep target, Brep cutter, double tolerance)
        {
            // Only the first boolean piece is kept; when the difference fails or is invalid, the
            // target is returned unchanged.
            var result = Brep.CreateBooleanDifference(new[] { target }, new[] { cutter }, tolerance);
            if (result != null && result.Length > 0 && result[0] != null && result[0].IsValid)
                return result[0];
            return target;
        }

        private static OperationResult<List<ProngSettingItem>> DispatchBasketGeometry(
            RhinoDoc doc, GemFootprint footprint, ProngParameters parameters)
        {
            // Round, princess and emerald reach their builders; pear and all other shapes fail
            // with a message.
            switch (parameters.Shape)
            {
                case StoneShape.Round:
                    return BuildRoundBasket(doc, footprint, parameters);
                case StoneShape.Princess:
                    return BuildPrincessBasket(doc, footprint, parameters);
                case StoneShape.Emerald:
                    return BuildEmeraldBasket(doc, footprint, parameters);
                case StoneShape.Pear:
                    return OperationResult<List<ProngSettingItem>>.Fail(
                        "Pear-shaped stones are not supported for prong settings. " +
                        "Asymmetric footprints require shape-specific prong placement that is not yet implemented.");
                default:
                    return OperationResult<List<ProngSettingItem>>.Fail(
                        $"Stone shape '{parameters.Shape}' is not supported for prong settings.");
            }
        }

        private static Brep DispatchGirdleRail(RhinoDoc doc, GemFootprint footprint,
            double prongDiameter, StoneShape shape)
        {
            // Princess gets the rectangular hoop; every other shape gets the round torus.
            if (shape == StoneShape.Princess)
                return BuildPrincessGirdleRail(doc, footprint, prongDiameter);
            return BuildRoundGirdleRail(doc, footprint, prongDiameter);
        }

        private static OperationResult<List<ProngSettingItem>> BuildEmeraldBasket(
            RhinoDoc doc, GemFootprint footprint, ProngParameters parameters)
        {
            // Always fails, pointing the user to the bezel tool instead.
            return OperationResult<List<ProngSettingItem>>.Fail(
                "Emerald-cut prong settings are not yet implemented. " +
                "Rectangular footprints with chamfered corners require dedicated " +
                "rail and prong-placement geometry planned for a future release. " +
                "Use the Bezel tool for Emerald-cut stones in the meantime.");
        }

        public static OperationResult<List<ProngSettingItem>> BuildMartiniSetting(
            RhinoDoc doc, BoundingBox bbox, ProngParameters parameters)
        {
            // Takes a gem box directly and returns one piped three-point prong per position plus a
            // girdle rail; it makes no base rail, trims nothing and adds nothing to the document.
            if (doc == null)
                return OperationResult<List<ProngSettingItem>>.Fail("No active document.");

            if (!bbox.IsValid)
                return OperationResult<List<ProngSettingItem>>.Fail("Gem bounding box is invalid.");

            if (parameters == null)
                return OperationResult<List<ProngSettingItem>>.Fail("ProngParameters must not be null.");

            // Only 3 or 4 prongs are accepted.
            if (parameters.ProngCount != 3 && parameters.ProngCount != 4)
            {
                return OperationResult<List<ProngSettingItem>>.Fail(
                    $"Martini setting supports 3 or 4 prongs only (requested {parameters.ProngCount}).");
            }

            if (parameters.Shape == StoneShape.Emerald || parameters.Shape == StoneShape.Pear)
            {
                return OperationResult<List<ProngSettingItem>>.Fail(
                    $"Stone shape '{parameters.Shape}' is not supported for Martini prong settings. " +
                    "Emerald and Pear require dedicated shape-specific Martini geometry not yet implemented.");
            }
            if (parameters.Shape != StoneShape.Round && parameters.Shape != StoneShape.Princess)
            {
                return OperationResult<List<ProngSettingItem>>.Fail(
                    $"Stone shape '{parameters.Shape}' is not supported for Martini prong settings.");
            }

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double prongRadius = (parameters.ProngDiameterMm / 2.0) * mmScale;
            double prongDiameter = parameters.ProngDiameterMm * mmScale;
            double gap = Math.Max(0.0, parameters.GapMm) * mmScale;
            double prongHeight = Math.Max(0.0, parameters.ProngHeightMm) * mmScale;

            // Gem footprint dimensions
            var footprint = GemFootprint.FromBoundingBox(bbox);
            double canonicalRadius = footprint.CanonicalRadius;

            // Prong radius at the girdle (outside the gem)
            double topWaistRadius = canonicalRadius + gap + prongRadius;
            // Prongs start close to the axis below the gem; a 1 mm prong gives radius 0.5, a
            // bottom radius of 0.4 and a bottom 1.25 below the gem.
            double bottomWaistRadius = prongRadius * 0.8;
            // Tips rise 20% of the prong height above the gem's top.
            double topZ = bbox.Max.Z + prongHeight * 0.2;
            double bottomZ = bbox.Min.Z - prongRadius * 2.5;

            // Girdle rail elevation: 30% of the stone height below its top.
            double girdleZ = footprint.BoundingBox.Max.Z - footprint.Height * 0.3;

            // 3 prongs start at 90°, 4 prongs at 45°.
            double cornerAngle = parameters.ProngCount == 3 ? 90.0 : 45.0;
            // Three prongs sit at 90, 210 and 330 degrees; four at 45, 135, 225 and 315.
            double angleStepDeg = 360.0 / parameters.ProngCount;

            double cornerAngleRad = cornerAngle * (Math.PI / 180.0);
            double angleStepRad = angleStepDeg * (Math.PI / 180.0);

            Point3d gemCenter = bbox.Center;
            var items = new List<ProngSettingItem>();

            for (int i = 0; i < parameters.ProngCount; i++)
            {
                double centerAngleDeg = cornerAngle + (angleStepDeg * i);
                double centerAngleRad = cornerAngleRad + (angleStepRad * i);

                double cosA = Math.Cos(centerAngleRad);
                double sinA = Math.Sin(centerAngleRad);

                // P0: bottom point close to the center
                var p0 = new Point3d(
                    gemCenter.X + bottomWaistRadius * cosA,
                    gemCenter.Y + bottomWaistRadius * sinA,
                    bottomZ);

                // P1: girdle point outside the gem
                var p1 = new Point3d(
                    gemCenter.X + topWaistRadius * cosA,
                    gemCenter.Y + topWaistRadius * sinA,
                    girdleZ);

                // P2: tip above the table, bent back over the stone
                double apexRadius = canonicalRadius - prongRadius * 0.3;
                // The tip sits 30% of a prong radius inside the canonical radius so it leans over
                // the stone; canonical 3 and prong radius 0.5 give 2.85.
                var p2 = new Point3d(
                    gemCenter.X + apexRadius * cosA,
                    gemCenter.Y + apexRadius * sinA,
                    topZ);

                // Path bottom → girdle → tip, with a single bend at the girdle.
                var polyPoints = new Polyline { p0, p1, p2 };
                Curve centerCurve = polyPoints.ToNurbsCurve();

                // Fillet the bends of the prong path
                double filletRadius = prongRadius * 1.5;
                // Fillet radius 1.5 prong radii; a null result keeps the sharp polyline.
                Curve filleted = Curve.CreateFilletCornersCurve(
                    centerCurve,
                    filletRadius,
                    doc.ModelAbsoluteTolerance,
                    doc.ModelAngleToleranceRadians);
                if (filleted != null)
                    centerCurve = filleted;

                // A pipe with flat caps, no local blending and no rail fitting, at the document
                // tolerances.
                var prongBreps = Brep.CreatePipe(centerCurve, prongRadius,
                    false, PipeCapMode.Flat, false,
                    doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

                var prongBrep = prongBreps != null && prongBreps.Length > 0 ? prongBreps[0] : null;
                if (prongBrep != null && prongBrep.IsValid)
                {
                    string meta = $"Martini Prong={i + 1}/{parameters.ProngCount}, " +
                                  $"Dia={parameters.ProngDiameterMm:F2}mm, " +
                                  $"TopR={apexRadius:F3}(doc), GirdleR={topWaistRadius:F3}(doc), BottomR={bottomWaistRadius:F3}(doc), " +
                                  $"Angle={centerAngleDeg:F1}deg, Shape={parameters.Shape}";
                    // Prongs are numbered from 1; the rail below uses index 0.
                    items.Add(new ProngSettingItem(prongBrep, meta, i + 1));
                }
            }

            if (items.Count == 0)
                return OperationResult<List<ProngSettingItem>>.Fail("Failed to create any Martini prong geometry.");

            // Build a rail at the girdle elevation that the prongs attach to.
            Brep girdleRail = DispatchGirdleRail(doc, footprint, prongDiameter, parameters.Shape);
            if (girdleRail != null && girdleRail.IsValid)
            {
                // The minor radius is worked out here only for the metadata text;
                // DispatchGirdleRail sizes its rail itself.
                double railMinorRadius = prongDiameter * 0.7 / 2.0;
                string railMeta = parameters.Shape == StoneShape.Princess
                    ? $"Martini GirdleRail, W={footprint.Width:F3}(doc), D={footprint.Depth:F3}(doc), MinorR={railMinorRadius:F3}(doc), Z={girdleZ:F3}(doc), Shape={parameters.Shape}"
                    : $"Martini GirdleRail, MajorR={canonicalRadius:F3}(doc), MinorR={railMinorRadius:F3}(doc), Z={girdleZ:F3}(doc), Shape={parameters.Shape}";
                items.Add(new ProngSettingItem(girdleRail, railMeta, 0));
            }

            string message = $"Martini setting: {parameters.ProngCount} prong(s) + girdle rail built " +
                             $"(convergence point at Z={bottomZ:F3}).";
            return OperationResult<List<ProngSettingItem>>.Succeed(items, message);
        }

        private static OperationResult<List<ProngSettingItem>> BuildPrincessBasket(
            RhinoDoc doc, GemFootprint footprint, ProngParameters parameters)
        {
            // Only the four-corner layout is built.
            if (parameters.ProngCount != 4)
            {
                return OperationResult<List<ProngSettingItem>>.Fail(
                    $"Princess basket setting currently supports 4-prong corner layout only (requested {parameters.ProngCount}).");
            }

            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double prongRadius = (parameters.ProngDiameterMm / 2.0) * mmScale;
            double gap = Math.Max(0.0, parameters.GapMm) * mmScale;
            double prongHeight = Math.Max(0.0, parameters.ProngHeightMm) * mmScale;
            double prongDiameter = parameters.ProngDiameterMm * mmScale;

            // One layout feeds the prongs, both rails and all metadata, so their sizes agree.
            PrincessBasketLayout layout = BuildPrincessBasketLayout(footprint, prongRadius, prongDiameter, gap, prongHeight, mmScale);
            var items = new List<ProngSettingItem>();

            // Corners (+,+), (-,+), (-,-), (+,-), anticlockwise from +X+Y; Atan2 gives 45, 135,
            // -135 and -45 degrees.
            int[] cornerX = { +1, -1, -1, +1 };
            int[] cornerY = { +1, +1, -1, -1 };

            for (int i = 0; i < 4; i++)
            {
                int sx = cornerX[i];
                int sy = cornerY[i];

                double cornerAngleDeg = Math.Atan2(sy, sx) * (180.0 / Math.PI);

                // The tip uses the top half-extents, which equal the girdle rail's plus the
                // engagement allowance, so each prong passes just outside the girdle rail line.
                var top = new Point3d(
                    layout.Center.X + sx * layout.TopProngHalfWidth,
                    layout.Center.Y + sy * layout.TopProngHalfDepth,
                    layout.TopZ);
                var girdle = new Point3d(
                    layout.Center.X + sx * layout.GirdleRailHalfWidth,
                    layout.Center.Y + sy * layout.GirdleRailHalfDepth,
                    layout.GirdleZ);
                var bottom = new Point3d(
                    layout.Center.X + sx * layout.BottomProngHalfWidth,
                    layout.Center.Y + sy * layout.BottomProngHalfDepth,
                    layout.BottomZ);

                // Three-point prong path: bottom → girdle → top.
                var polyPoints = new Polyline(new[] { bottom, girdle, top });
                Curve centerCurve = polyPoints.ToNurbsCurve();

                // Fillet 1.25 prong radii, kept only if valid.
                double filletRadius = prongRadius * 1.25;
                Curve filleted = Curve.CreateFilletCornersCurve(
                    centerCurve,
                    filletRadius,
                    doc.ModelAbsoluteTolerance,
                    doc.ModelAngleToleranceRadians);
                if (filleted != null && filleted.IsValid)
                    centerCurve = filleted;

                Brep[] prongBreps = Brep.CreatePipe(centerCurve, prongRadius,
                    false, PipeCapMode.Flat, false,
                    doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

                Brep prongBrep = prongBreps != null && prongBreps.Length > 0 ? prongBreps[0] : null;
                if (prongBrep != null && prongBrep.IsValid)
                {
                    string meta = $"Prong={i + 1}/{parameters.ProngCount}, " +
                                  $"Dia={parameters.ProngDiameterMm:F2}mm, " +
                                  $"GirdleHalfW={layout.GirdleRailHalfWidth:F3}(doc), GirdleHalfD={layout.GirdleRailHalfDepth:F3}(doc), " +
                                  $"TopHalfW={layout.TopProngHalfWidth:F3}(doc), TopHalfD={layout.TopProngHalfDepth:F3}(doc), " +
                                  $"BottomHalfW={layout.BottomProngHalfWidth:F3}(doc), BottomHalfD={layout.BottomProngHalfDepth:F3}(doc), " +
                                  $"Engage={layout.RailEngagementAllowance:F3}(doc), " +
                                  $"Corner=({sx:+#;-#},{sy:+#;-#}), Angle={cornerAngleDeg:F1}deg, Shape={parameters.Shape}";
                    items.Add(new ProngSettingItem(prongBrep, meta, i + 1));
                }
            }

            if (items.Count == 0)
                return OperationResult<List<ProngSettingItem>>.Fail("Failed to create any Princess prong geometry.");

            // The crop square comes from the larger top half-extent, widened by one prong diameter
            // inside BuildBottomCuttingBox.
            double bottomCropRadius = Math.Max(layout.TopProngHalfWidth, layout.TopProngHalfDepth);
            Brep bottomCuttingBox = BuildBottomCuttingBox(footprint.BoundingBox, bottomCropRadius, prongDiameter);

            // Both rails are built from the same layout as the prongs.
            Brep girdleRail = BuildPrincessGirdleRail(doc, layout);
            Brep baseRail = BuildPrincessBaseRail(doc, layout);

            // Trim each prong and the base rail flat at the bottom of the gem.
            if (bottomCuttingBox != null && bottomCuttingBox.IsValid)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // A failed trim keeps the untrimmed prong.
                    Brep trimmed = TrimWithCuttingBox(items[i].Geometry, bottomCuttingBox, doc.ModelAbsoluteTolerance);
                    items[i] = new ProngSettingItem(trimmed, items[i].Metadata, items[i].Index);
                }

                // Only the base rail is trimmed; the girdle rail sits well above the gem's bottom.
                if (baseRail != null && baseRail.IsValid)
                    baseRail = TrimWithCuttingBox(baseRail, bottomCuttingBox, doc.ModelAbsoluteTolerance);
            }

            // Collect prongs first, then append the rails when present.
            var basketItems = new List<ProngSettingItem>(items);

            // Item order is prongs 1..4, then girdle rail (index 0), then base rail (index -1).
            if (girdleRail != null && girdleRail.IsValid)
            {
                string railMeta = $"GirdleRail, W={footprint.Width:F3}(doc), D={footprint.Depth:F3}(doc), " +
                                  $"HalfW={layout.GirdleRailHalfWidth:F3}(doc), HalfD={layout.GirdleRailHalfDepth:F3}(doc), " +
                                  $"Engage={layout.RailEngagementAllowance:F3}(doc), " +
                                  $"MinorR={layout.GirdleRailMinorRadius:F3}(doc), Z={layout.GirdleZ:F3}(doc), Shape={parameters.Shape}";
                basketItems.Add(new ProngSettingItem(girdleRail, railMeta, 0));
            }
            if (baseRail != null && baseRail.IsValid)
            {
                string baseMeta = $"BaseRail, HalfW={layout.BaseRailHalfWidth:F3}(doc), HalfD={layout.BaseRailHalfDepth:F3}(doc), " +
                                  $"MinorR={layout.BaseRailMinorRadius:F3}(doc), " +
                                  $"CenterZ={layout.BaseRailZ:F3}(doc), BottomZ={layout.BaseRailBottomZ:F3}(doc), " +
                                  $"StoneGirdleZ={layout.StoneGirdleZ:F3}(doc), " +
                                  $"GirdleClearance={layout.StoneGirdleZ - layout.BaseRailBottomZ:F3}(doc), " +
                                  $"Shape={parameters.Shape}";
                basketItems.Add(new ProngSettingItem(baseRail, baseMeta, -1));
            }

            string message = $"Princess basket setting: {items.Count} prong(s) + " +
                             $"square girdle and base rails built.";
            return OperationResult<List<ProngSettingItem>>.Succeed(basketItems, message);
        }

        /// <summary>
        /// Princess basket sizes produced by BuildPrincessBasketLayout; every value is in model
        /// units except the Mm-suffixed clearance, and sizes are half-extents from Center.
        /// </summary>
        private sealed class PrincessBasketLayout
        {
            public Point3d Center { get; set; }
            public double StoneHalfWidth { get; set; }
            public double StoneHalfDepth { get; set; }
            public double GirdleRailHalfWidth { get; set; }
            public double GirdleRailHalfDepth { get; set; }
            public double BaseRailHalfWidth { get; set; }
            public double BaseRailHalfDepth { get; set; }
            public double TopProngHalfWidth { get; set; }
            public double TopProngHalfDepth { get; set; }
            public double BottomProngHalfWidth { get; set; }
            public double BottomProngHalfDepth { get; set; }
            public double RailEngagementAllowance { get; set; }
            public double StoneTopZ { get; set; }
            public double StoneBottomZ { get; set; }
            public double StoneHeight { get; set; }
            public double StoneGirdleZ { get; set; }
            public double GirdleZ { get; set; }
            public double GirdleRailMinorRadius { get; set; }
            public double BaseRailZ { get; set; }
            public double BaseRailBottomZ { get; set; }
            public double BaseRailTopZ { get; set; }
            public double BaseRailMinorRadius { get; set; }
            public double TopZ { get; set; }
            public double BottomZ { get; set; }
            public double MinimumGirdleToBaseRailBottomClearanceMm { get; set; }
        }

        /// <summary>
        /// Derives the princess basket sizes from the footprint, modelling the stone as full size
        /// above a girdle 13% below its top and narrowing linearly to nothing at its bottom.
        /// Example below: a 6x6 stone from Z 0 to 4, prong diameter 1 mm, gap 0.1 mm in a
        /// millimetre document.
        /// </summary>
        private static PrincessBasketLayout BuildPrincessBasketLayout(
            GemFootprint footprint,
            double prongRadius,
            double prongDiameter,
            double gap,
            double prongHeight,
            double mmScale = 1.0)
        {
            // Girdle rail tube: 70% of the prong diameter. Base rail tube: 80%.
            double prongSectionRadius = (prongDiameter * 0.7) / 2.0;
            double baseSectionRadius = (prongDiameter * 0.8) / 2.0;
            // The larger of 35% of the prong radius and half the girdle tube radius; with a 1 mm
            // prong both are 0.175.
            double railEngagementAllowance = Math.Max(prongRadius * 0.35, prongSectionRadius * 0.5);

            double stoneTopZ = footprint.BoundingBox.Max.Z;
            double stoneBottomZ = footprint.BoundingBox.Min.Z;
            double stoneHeight = footprint.Height;
            double stoneHalfWidth = footprint.Width / 2.0;
            double stoneHalfDepth = footprint.Depth / 2.0;
            // Stone girdle at 13% below the top; the example gives 3.48.
            double stoneGirdleZ = stoneTopZ - stoneHeight * 0.13;

            // Helper: stone half-extent at a given Z level (narrows linearly below the girdle)
            Func<double, double> GetStoneHalfWidthAtZ = (z) =>
            {
                // Linear from 0 at the bottom to full size at the girdle, clamped to 0..1; a flat
                // stone counts as full size. At Z 2.8 the example gives 3*2.8/3.48 ≈ 2.414.
                double t = stoneGirdleZ - stoneBottomZ;
                double k = t > 0 ? ((z - stoneBottomZ) / t) : 1.0;
                return stoneHalfWidth * Math.Max(0.0, Math.Min(1.0, k));
            };
            Func<double, double> GetStoneHalfDepthAtZ = (z) =>
            {
                double t = stoneGirdleZ - stoneBottomZ;
                double k = t > 0 ? ((z - stoneBottomZ) / t) : 1.0;
                return stoneHalfDepth * Math.Max(0.0, Math.Min(1.0, k));
            };

            // Girdle rail elevation: 30% of the stone height below the table.
            double girdleRailZ = stoneTopZ - stoneHeight * 0.3;

            // Upper limit for the base rail center: 85% of the stone height below the table.
            double baseRailMaxZ = stoneTopZ - stoneHeight * 0.85;

            double initialClearanceMm = 0.2;
            double clearanceModel = initialClearanceMm * mmScale;
            // The base rail centre is the lower of the 85% cap and girdle + tube radius - 0.2 mm;
            // the example gives min(0.6, 3.68) = 0.6, so the tube spans 0.2..1.0.
            double baseRailZ = Math.Min(baseRailMaxZ, stoneGirdleZ + baseSectionRadius - clearanceModel);
            double baseRailBottomZ = baseRailZ - baseSectionRadius;
            double baseRailTopZ  = baseRailZ + baseSectionRadius;

            // A 2% margin is added to the stone size at the rail height.
            double stoneHalfWidthAtGirdle = GetStoneHalfWidthAtZ(girdleRailZ) * 1.02;
            double stoneHalfDepthAtGirdle = GetStoneHalfDepthAtZ(girdleRailZ) * 1.02;

            // The girdle rail sits slightly inside the prong line so the prongs grip it.
            double girdleRailHalfWidth = stoneHalfWidthAtGirdle + prongRadius - railEngagementAllowance;
            // Example: 2.414*1.02 = 2.462 at the girdle rail, giving rail half-extent 2.462 + 0.5
            // - 0.175 = 2.787 and top prong half-extent 2.962.
            double girdleRailHalfDepth = stoneHalfDepthAtGirdle + prongRadius - railEngagementAllowance;
            double topProngHalfWidth = girdleRailHalfWidth + railEngagementAllowance;
            double topProngHalfDepth = girdleRailHalfDepth + railEngagementAllowance;

            double stoneHalfWidthAtBase = GetStoneHalfWidthAtZ(baseRailZ) * 1.02;
            double stoneHalfDepthAtBase = GetStoneHalfDepthAtZ(baseRailZ) * 1.02;
            // The base rail adds the gap, unlike the girdle rail; the example gives 0.517*1.02 +
            // 0.5 + 0.1 ≈ 1.128.
            double baseRailHalfWidth = stoneHalfWidthAtBase + prongRadius + gap;
            double baseRailHalfDepth = stoneHalfDepthAtBase + prongRadius + gap;

            // Bottom prong sizes equal the base rail sizes and BottomZ equals the base rail
            // centre, so prong bottoms land on the base rail corners.
            return new PrincessBasketLayout
            {
                Center = footprint.Center,
                StoneHalfWidth = stoneHalfWidth,
                StoneHalfDepth = stoneHalfDepth,
                GirdleRailHalfWidth = girdleRailHalfWidth,
                GirdleRailHalfDepth = girdleRailHalfDepth,
                BaseRailHalfWidth = baseRailHalfWidth,
                BaseRailHalfDepth = baseRailHalfDepth,
                TopProngHalfWidth = topProngHalfWidth,
                TopProngHalfDepth = topProngHalfDepth,
                BottomProngHalfWidth = baseRailHalfWidth,
                BottomProngHalfDepth = baseRailHalfDepth,
                RailEngagementAllowance = railEngagementAllowance,
                StoneTopZ = stoneTopZ,
                StoneBottomZ = stoneBottomZ,
                StoneHeight = stoneHeight,
                StoneGirdleZ = stoneGirdleZ,
                GirdleZ = girdleRailZ,
                GirdleRailMinorRadius = prongSectionRadius,
                BaseRailZ = baseRailZ,                                      // tube center Z
                BaseRailBottomZ = baseRailBottomZ,
                BaseRailTopZ = baseRailTopZ,
                BaseRailMinorRadius = baseSectionRadius,
                TopZ = stoneTopZ + prongHeight * 0.2,                       // tip above the table
                BottomZ = baseRailZ,
                MinimumGirdleToBaseRailBottomClearanceMm = 0.2
            };
        }

        /// <summary>
        /// Overload for the Martini setting: prong radius half the diameter, zero gap and height,
        /// and mmScale 1, so the 0.2 clearance is taken as 0.2 model units.
        /// </summary>
        private static Brep BuildPrincessGirdleRail(RhinoDoc doc, GemFootprint footprint, double prongDiameter)
        {
            PrincessBasketLayout layout = BuildPrincessBasketLayout(
                footprint,
                prongDiameter / 2.0,
                prongDiameter,
                0.0, 0.0, 1.0);
            return BuildPrincessGirdleRail(doc, layout);
        }

        /// <summary>
        /// Pipes a rectangle at GirdleZ around the layout centre, with corners filleted at half the
        /// tube radius; null when the pipe fails.
        /// </summary>
        private static Brep BuildPrincessGirdleRail(RhinoDoc doc, PrincessBasketLayout layout)
        {
            // Build a rectangular hoop (filleted polyline) around the gem's girdle and
            // sweep a round pipe along it.
            double centerX = layout.Center.X;
            double centerY = layout.Center.Y;

            var rectPoints = new Polyline
            {
                new Point3d(centerX - layout.GirdleRailHalfWidth, centerY - layout.GirdleRailHalfDepth, layout.GirdleZ),
                new Point3d(centerX + layout.GirdleRailHalfWidth, centerY - layout.GirdleRailHalfDepth, layout.GirdleZ),
                new Point3d(centerX + layout.GirdleRailHalfWidth, centerY + layout.GirdleRailHalfDepth, layout.GirdleZ),
                new Point3d(centerX - layout.GirdleRailHalfWidth, centerY + layout.GirdleRailHalfDepth, layout.GirdleZ),
                new Point3d(centerX - layout.GirdleRailHalfWidth, centerY - layout.GirdleRailHalfDepth, layout.GirdleZ)
            };

            Curve rectCurve = rectPoints.ToNurbsCurve();

            // Corner fillet radius: half the rail tube radius.
            double filletRadius = layout.GirdleRailMinorRadius * 0.5;
            Curve filleted = Curve.CreateFilletCornersCurve(
                rectCurve,
                filletRadius,
                doc.ModelAbsoluteTolerance,
                doc.ModelAngleToleranceRadians);
            if (filleted != null && filleted.IsValid)
                rectCurve = filleted;

            var pipe = Brep.CreatePipe(rectCurve, layout.GirdleRailMinorRadius,
                false, PipeCapMode.Flat, false,
                doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

            if (pipe == null || pipe.Length == 0 || pipe[0] == null || !pipe[0].IsValid)
                return null;

            return pipe[0];
        }

        /// <summary>
        /// Same construction as the girdle rail, at BaseRailZ with the base sizes and tube radius.
        /// </summary>
        private static Brep BuildPrincessBaseRail(RhinoDoc doc, PrincessBasketLayout layout)
        {
            double centerX = layout.Center.X;
            double centerY = layout.Center.Y;

            var rectPoints = new Polyline
            {
                new Point3d(centerX - layout.BaseRailHalfWidth, centerY - layout.BaseRailHalfDepth, layout.BaseRailZ),
                new Point3d(centerX + layout.BaseRailHalfWidth, centerY - layout.BaseRailHalfDepth, layout.BaseRailZ),
                new Point3d(centerX + layout.BaseRailHalfWidth, centerY + layout.BaseRailHalfDepth, layout.BaseRailZ),
                new Point3d(centerX - layout.BaseRailHalfWidth, centerY + layout.BaseRailHalfDepth, layout.BaseRailZ),
                new Point3d(centerX - layout.BaseRailHalfWidth, centerY - layout.BaseRailHalfDepth, layout.BaseRailZ)
            };

            Curve rectCurve = rectPoints.ToNurbsCurve();
            double filletRadius = layout.BaseRailMinorRadius * 0.5;
            Curve filleted = Curve.CreateFilletCornersCurve(
                rectCurve,
                filletRadius,
                doc.ModelAbsoluteTolerance,
                doc.ModelAngleToleranceRadians);
            if (filleted != null && filleted.IsValid)
                rectCurve = filleted;

            var pipe = Brep.CreatePipe(rectCurve, layout.BaseRailMinorRadius,
                false, PipeCapMode.Flat, false,
                doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

            if (pipe == null || pipe.Length == 0 || pipe[0] == null || !pipe[0].IsValid)
                return null;

            return pipe[0];
        }

        private static OperationResult<List<ProngSettingItem>> BuildRoundBasket(
            RhinoDoc doc, GemFootprint footprint, ProngParameters parameters)
        {
            // Straight prongs from a circle at 60% radius on the gem's bottom up to a circle
            // beyond the gem at its top plus 20% of the height, then a girdle torus, a base torus
            // and a flat trim at the gem's bottom.
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double prongRadius = (parameters.ProngDiameterMm / 2.0) * mmScale;
            double gap = Math.Max(0.0, parameters.GapMm) * mmScale;
            double prongHeight = Math.Max(0.0, parameters.ProngHeightMm) * mmScale;
            double prongDiameter = parameters.ProngDiameterMm * mmScale;

            double canonicalRadius = footprint.CanonicalRadius;
            // Canonical radius 3, gap 0.1 and a 1 mm prong give a top radius of 3.6 and a bottom
            // radius of 2.16.
            double topWaistRadius = canonicalRadius + gap + prongRadius;
            double bottomWaistRadius = topWaistRadius * 0.6;
            double topZ = footprint.BoundingBox.Max.Z + prongHeight * 0.2;
            double bottomZ = footprint.BoundingBox.Min.Z;

            // Six prongs start at 30 degrees (30, 90 … 330); other counts start at 45, e.g. four
            // at 45, 135, 225, 315.
            double startAngle = parameters.ProngCount == 6 ? 30.0 : 45.0;
            double angleStepDeg = 360.0 / parameters.ProngCount;

            double startAngleRad = startAngle * (Math.PI / 180.0);
            double angleStepRad = angleStepDeg * (Math.PI / 180.0);

            Point3d gemCenter = footprint.Center;
            var items = new List<ProngSettingItem>();

            for (int i = 0; i < parameters.ProngCount; i++)
            {
                double centerAngleDeg = startAngle + (angleStepDeg * i);
                double centerAngleRad = startAngleRad + (angleStepRad * i);

                double cosA = Math.Cos(centerAngleRad);
                double sinA = Math.Sin(centerAngleRad);

                var bottomPt = new Point3d(
                    gemCenter.X + bottomWaistRadius * cosA,
                    gemCenter.Y + bottomWaistRadius * sinA,
                    bottomZ);

                var topPt = new Point3d(
                    gemCenter.X + topWaistRadius * cosA,
                    gemCenter.Y + topWaistRadius * sinA,
                    topZ);

                // Each prong is a straight line with no bends to fillet.
                Curve centerCurve = new LineCurve(bottomPt, topPt);

                Brep[] prongBreps = Brep.CreatePipe(centerCurve, prongRadius,
                    false, PipeCapMode.Flat, false,
                    doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

                Brep prongBrep = prongBreps != null && prongBreps.Length > 0 ? prongBreps[0] : null;
                if (prongBrep != null && prongBrep.IsValid)
                {
                    string meta = $"Prong={i + 1}/{parameters.ProngCount}, " +
                                  $"Dia={parameters.ProngDiameterMm:F2}mm, " +
                                  $"TopR={topWaistRadius:F3}(doc), BottomR={bottomWaistRadius:F3}(doc), " +
                                  $"Angle={centerAngleDeg:F1}deg, Shape={parameters.Shape}";
                    items.Add(new ProngSettingItem(prongBrep, meta, i + 1));
                }
            }

            if (items.Count == 0)
                return OperationResult<List<ProngSettingItem>>.Fail("Failed to create any Round prong geometry.");

            double bottomCropRadius = topWaistRadius;
            // A tilted pipe's flat end cap dips below the gem's bottom; the box removes that part
            // so prong bottoms end flat at the gem's lowest Z.
            Brep bottomCuttingBox = BuildBottomCuttingBox(footprint.BoundingBox, bottomCropRadius, prongDiameter);

            Brep girdleRail = BuildRoundGirdleRail(doc, footprint, prongDiameter);
            // The base torus uses the bottom waist radius as its major radius, so it passes
            // through the prong bottoms.
            Brep baseRail = BuildRoundBaseRail(doc, gemCenter, bottomWaistRadius, footprint.BoundingBox.Min.Z, prongDiameter);

            if (bottomCuttingBox != null && bottomCuttingBox.IsValid)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Brep trimmed = TrimWithCuttingBox(items[i].Geometry, bottomCuttingBox, doc.ModelAbsoluteTolerance);
                    items[i] = new ProngSettingItem(trimmed, items[i].Metadata, items[i].Index);
                }

                // Trim the base rail too for consistency.
                if (baseRail != null && baseRail.IsValid)
                    baseRail = TrimWithCuttingBox(baseRail, bottomCuttingBox, doc.ModelAbsoluteTolerance);
            }

            // Collect items first, conditionally appending rails when present.
            var basketItems = new List<ProngSettingItem>(items);

            if (girdleRail != null && girdleRail.IsValid)
            {
                // Values here are recomputed only for the metadata text.
                double railMinorRadius = prongDiameter * 0.7 / 2.0;
                double railMajorRadius = canonicalRadius - railMinorRadius * 0.5;
                double railZ = footprint.BoundingBox.Max.Z - footprint.Height * 0.3;
                string railMeta = $"GirdleRail, MajorR={railMajorRadius:F3}(doc), MinorR={railMinorRadius:F3}(doc), " +
                                  $"Z={railZ:F3}(doc), Shape={parameters.Shape}";
                basketItems.Add(new ProngSettingItem(girdleRail, railMeta, 0));
            }

            if (baseRail != null && baseRail.IsValid)
            {
                // Base tube radius 0.8 prong diameters halved, with its centre that far above the
                // gem's bottom.
                double baseMinorRadius = prongDiameter * 0.80 / 2.0;
                double baseZ = footprint.BoundingBox.Min.Z + prongDiameter * 0.8 / 2.0;
                string baseMeta = $"BaseRail, MajorR={bottomWaistRadius:F3}(doc), MinorR={baseMinorRadius:F3}(doc), " +
                                  $"Z={baseZ:F3}(doc), Shape={parameters.Shape}";
                basketItems.Add(new ProngSettingItem(baseRail, baseMeta, -1));
            }

            string message = $"Round basket setting: {items.Count} prong(s) + girdle and base rails built.";
            return OperationResult<List<ProngSettingItem>>.Succeed(basketItems, message);
        }

        /// <summary>
        /// Builds a horizontal torus girdle rail 30% of the stone height below its top.
        /// The rail's major radius equals the gem's canonical radius and its minor
        /// radius is 70% of the prong diameter divided by two.
        /// </summary>
        private static Brep BuildRoundGirdleRail(RhinoDoc doc, GemFootprint footprint, double prongDiameter)
        {
            // With top 4 and height 4 the rail sits at Z 2.8; a 1 mm prong gives a minor radius of
            // 0.35.
            double girdleZ = footprint.BoundingBox.Max.Z - footprint.Height * 0.3;
            double minorRadius = prongDiameter * 0.7 / 2.0;
            double majorRadius = footprint.CanonicalRadius;

            var railPlane = new Plane(
                new Point3d(footprint.Center.X, footprint.Center.Y, girdleZ),
                Vector3d.ZAxis);

            var torus = new Torus(railPlane, majorRadius, minorRadius);
            var surface = torus.ToRevSurface();
            return surface != null ? surface.ToBrep() : null;
        }

        private static Brep BuildRoundBaseRail(RhinoDoc doc, Point3d gemCenter, double bottomRadius,
            double minZ, double prongDiameter)
        {
            // Bottom hoop at the prong bottoms, raised by its own tube radius so it
            // sits on the gem's lowest plane.
            double railZ = minZ + (prongDiameter * 0.8) / 2.0;
            // A 1 mm prong gives a 0.4 tube radius centred 0.4 above the gem's bottom, so the
            // tube's underside touches that level.
            double minorRadius = prongDiameter * 0.8 / 2.0;

            var railPlane = new Plane(
                new Point3d(gemCenter.X, gemCenter.Y, railZ),
                Vector3d.ZAxis);

            var torus = new Torus(railPlane, bottomRadius, minorRadius);
            var surface = torus.ToRevSurface();
            return surface != null ? surface.ToBrep() : null;
        }

        private static bool TryGetLastRingRail(RhinoDoc doc, out Circle circle)
        {
            // Two passes: curves on JK_RingRails from the end, then any curve stamped as Rail;
            // circle stays Unset when none is found.
            circle = Circle.Unset;

            var railObjs = doc.Objects.FindByLayer("JK_RingRails");
            if (railObjs != null && railObjs.Length > 0)
            {
                for (int i = railObjs.Length - 1; i >= 0; i--)
                {
                    var obj = railObjs[i];
                    // The overload without a tolerance is used, so a curve must be a circle to
                    // tight precision to qualify.
                    if (obj.Geometry is Curve curve && curve.TryGetCircle(out circle))
                        return true;
                }
            }

            var anyObjs = doc.Objects.FindByObjectType(ObjectType.Curve);
            if (anyObjs != null)
            {
                for (int i = anyObjs.Length - 1; i >= 0; i--)
                {
                    var obj = anyObjs[i];
                    if (ObjectMetadata.IsType(obj, "Rail"))
                    {
                        if (obj.Geometry is Curve curve && curve.TryGetCircle(out circle))
                            return true;
                    }
                }
            }

            return false;
        }

        private static List<Curve> CollectProfileCurves(RhinoDoc doc, Circle railCircle)
        {
            // Collects duplicates of closed planar curves on JK_Profiles whose box centre lies
            // within three rail radii of the rail centre; a rail radius of 8.5 accepts centres
            // within 25.5.
            var profileCurves = new List<Curve>();

            var profileObjs = doc.Objects.FindByLayer("JK_Profiles");
            if (profileObjs == null || profileObjs.Length == 0)
                return profileCurves;

            double tol = doc.ModelAbsoluteTolerance;
            Point3d railCenter = railCircle.Center;
            // Curves far from the rail, such as profiles of another ring, are left out of the
            // sweep.
            double maxProfileCenterDist = railCircle.Radius * 3.0;

            foreach (var obj in profileObjs)
            {
                if (!(obj.Geometry is Curve curve)) continue;
                if (!curve.IsClosed) continue;
                if (!curve.IsPlanar(tol)) continue;

                BoundingBox bbox = curve.GetBoundingBox(false);
                Point3d profileCenter = bbox.Center;
                // Duplicates are returned so the sweep never touches document objects.
                if (profileCenter.DistanceTo(railCenter) < maxProfileCenterDist)
                {
                    profileCurves.Add(curve.DuplicateCurve());
                }
            }

            return profileCurves;
        }

        private static List<Curve> SortProfilesByRailParameter(Circle railCircle, List<Curve> profiles)
        {
            // Zero or one profile needs no ordering.
            if (profiles.Count <= 1) return profiles;

            var withParams = new List<(Curve curve, double t)>();
            foreach (var p in profiles)
            {
                BoundingBox bb = p.GetBoundingBox(false);
                Point3d pc = bb.Center;

                Plane plane = railCircle.Plane;
                // u and v are coordinates along the rail plane's X and Y axes.
                plane.ClosestParameter(pc, out double u, out double v);

                // For a world ZX rail the plane X is world Z: a profile at the top gives 0, one at
                // +X gives π/2 and one at the bottom gives π, so the top profile comes first.
                double angle = Math.Atan2(v, u);
                if (angle < 0) angle += Math.PI * 2.0;
                withParams.Add((p, angle));
            }

            return withParams.OrderBy(p => p.t).Select(p => p.curve).ToList();
        }

        internal static Point3d GetCircleTopQuad(Circle circle)
        {
            return GetQuadByZ(circle, true);
        }

        internal static Point3d GetCircleBottomQuad(Circle circle)
        {
            return GetQuadByZ(circle, false);
        }

        private static Point3d GetQuadByZ(Circle circle, bool highest)
        {
            // Samples 360 points at 1 degree steps and keeps the highest or lowest; strict
            // comparison keeps the first sample on ties, so a horizontal circle returns
            // PointAt(0).
            Point3d targetPoint = circle.PointAt(0);
            for (int i = 1; i < 360; i++)
            {
                double tAngle = (2.0 * Math.PI * i) / 360.0;
                Point3d pt = circle.PointAt(tAngle);
                if (highest ? (pt.Z > targetPoint.Z) : (pt.Z < targetPoint.Z))
                    targetPoint = pt;
            }
            return targetPoint;
        }

        internal static bool TryPickCircle(RhinoDoc doc, out Circle circle)
        {
            // Interactive pick of one curve, allowing preselection; a cancel or empty pick returns
            // false.
            circle = Circle.Unset;

            var go = new GetObject();
            go.SetCommandPrompt("Select a circle to use as the ring rail");
            go.GeometryFilter = ObjectType.Curve;
            go.SubObjectSelect = false;
            go.EnablePreSelect(true, true);
            go.Get();

            // Anything other than success, such as a cancel, returns false.
            if (go.CommandResult() != Result.Success || go.ObjectCount == 0)
                return false;

            var curve = go.Object(0).Curve();
            if (curve == null)
                return false;

            // The circle test uses the model tolerance, so slightly imperfect circles are
            // accepted.
            if (!curve.TryGetCircle(out circle, doc.ModelAbsoluteTolerance))
            {
                RhinoApp.WriteLine("JewelKit: Selected curve is not a circle. Please select a circular curve.");
                return false;
            }

            return true;
        }

        internal static bool TryResolveRailCircle(RhinoDoc doc, out Circle circle)
        {
            // Order of preference: a selected circle, then the last stamped rail, then a prompt to
            // pick one.
            circle = Circle.Unset;

            // The first selected circle in enumeration order wins.
            var selected = doc.Objects.GetSelectedObjects(includeLights: false, includeGrips: false);
            if (selected != null)
            {
                foreach (var obj in selected)
                {
                    if (obj.Geometry is Curve curve && curve.TryGetCircle(out circle, doc.ModelAbsoluteTolerance))
                        return true;
                }
            }

            // Only reached when no selected curve is a circle.
            if (TryGetLastRingRail(doc, out circle))
                return true;

            RhinoApp.WriteLine("JewelKit: No ring rail found. Select any circle to use as the ring rail.");
            return TryPickCircle(doc, out circle);
        }

        public static OperationResult<Guid> CreateRingRail(RhinoDoc doc, RingRailParameters parameters)
        {
            if (doc == null)
                return OperationResult<Guid>.Fail("No active document.");

            var paramsValidation = RingRailValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<Guid>.Fail(paramsValidation.Message);

            // Diameter in millimetres becomes a radius in model units.
            double mmToModel = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double radiusModel = (parameters.DiameterMm * mmToModel) * 0.5;

            // The world ZX plane puts the ring's axis along world Y with its top at +Z, which the
            // signet and profile code expect.
            var plane = Plane.WorldZX;
            var circle = new Circle(plane, radiusModel);

            int layerIndex = EnsureLayer(doc, "JK_RingRails");
            // Without a size name the diameter is used with one decimal, e.g. "JK_Rail_17.3mm".
            string name = string.IsNullOrEmpty(parameters.SizeName)
                ? $"JK_Rail_{parameters.DiameterMm:F1}mm"
                : "JK_Rail_" + parameters.SizeName;

            var attrs = new ObjectAttributes { LayerIndex = layerIndex, Name = name };
            Guid id = doc.Objects.AddCircle(circle, attrs);
            if (id == Guid.Empty)
                return OperationResult<Guid>.Fail("Failed to add ring rail circle to document.");

            ObjectMetadata.Stamp(doc, id, "Rail", $"Diameter={parameters.DiameterMm:F2}mm;Size={parameters.SizeName}");

            // ?? replaces only null; an empty SizeName prints as empty here.
            string sizeStr = parameters.SizeName ?? $"{parameters.DiameterMm:F1}mm";
            string msg = $"JewelKit: Created ring rail {sizeStr} (ø{parameters.DiameterMm:F1} mm)";
            return OperationResult<Guid>.Succeed(id, msg);
        }

        /// <summary>Compatibility wrapper for the old Guid-only API.</summary>
        public static Guid CreateRingRail(RhinoDoc doc, double diameterMm, string ringSizeName = null)
        {
            var result = CreateRingRail(doc, new RingRailParameters { DiameterMm = diameterMm, SizeName = ringSizeName });
            return result.Success ? result.Value : Guid.Empty;
        }

        public static int CreateSignetCrestGuides(
            RhinoDoc doc, double bottomOffsetMm, double faceWidthMm, double faceOffsetMm)
        {
            // Builds four guide curves on JK_SignetGuides: a rounded square under the ring's
            // bottom, a crest outline over its top, a rail from the bottom around the −X side to
            // the crest, and its mirror on +X; returns 4, or 0 on failure before anything is
            // added.
            if (doc == null)
                return 0;

            if (!TryResolveRailCircle(doc, out var railCircle))
                return 0;

            Point3d railCenter = railCircle.Center;
            double railRadius = railCircle.Radius;
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double tolerance = doc.ModelAbsoluteTolerance;

            double bottomOffsetModel = bottomOffsetMm * mmScale;
            // The bottom is taken along world Z from the rail centre, which suits rails whose
            // plane contains world Z, such as those from CreateRingRail.
            Point3d bottomCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z - railRadius);
            Point3d bottomPoint = new Point3d(bottomCirclePoint.X, bottomCirclePoint.Y, bottomCirclePoint.Z - bottomOffsetModel);
            Plane bottomPlane = new Plane(bottomPoint, Vector3d.XAxis, Vector3d.YAxis);
            // Fixed 1.8 by 1.8 mm with a 0.2 mm fillet, in a horizontal plane.
            Curve bottomCircle = CreateRoundedRectangleCurve(doc, bottomPlane, 1.8, 1.8, 0.2);
            if (bottomCircle == null || !bottomCircle.IsValid)
                return 0;

            // 0.9 mm is half of 1.8, so the left anchor is the midpoint of the square's −X edge.
            double railHintX = 0.9 * mmScale;
            Point3d leftAnchor = bottomPlane.PointAt(-railHintX, 0.0);

            // Face height is 75% of the width; 12 mm wide gives 9 mm.
            double faceHeightMm = faceWidthMm * 0.75;
            double faceShift = faceOffsetMm * mmScale;
            Point3d crestCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z + railRadius);
            Point3d crestPoint = new Point3d(crestCirclePoint.X, crestCirclePoint.Y, crestCirclePoint.Z + faceShift);
            Plane faceCrestPlane = new Plane(crestPoint, Vector3d.XAxis, Vector3d.YAxis);
            // Crest plate outline: rounded top corners, side bulges and a pointed bottom.
            Curve faceCrestCurve = CreateCrestFaceCurve(doc, faceCrestPlane, faceWidthMm, faceHeightMm,
                                                        topFilletMm: 0.5, pointDepthRatio: 0.22, shoulderXRatio: 0.88,
                                                        sideBulgeXRatio: 0.06, bottomEntryXRatio: 0.38);
            if (faceCrestCurve == null || !faceCrestCurve.IsValid)
                return 0;

            // The right anchor is where the crest outline crosses its plane's X axis on the −X
            // side, nearest −half width.
            double targetEndX = 0.5 * faceWidthMm * mmScale;
            Point3d rightAnchor = GetCrestRailEndPoint(faceCrestCurve, faceCrestPlane, -targetEndX, 0.0, preferSideXSign: -1, tol: tolerance);
            if (rightAnchor == Point3d.Unset)
                return 0;

            // The distance from rail centre to anchor includes the bottom offset; rail radius 8.5,
            // offset 1 and hint 0.9 give √(9.5² + 0.9²) ≈ 9.54.
            Vector3d leftDirection = leftAnchor - railCenter;
            double railRadiusFromCenter = leftDirection.Length;
            if (railRadiusFromCenter < RhinoMath.ZeroEpsilon)
                return 0;
            leftDirection.Unitize();

            Vector3d upperMidDirection = leftDirection;
            // Rotating about world Y by 45 and 90 degrees sweeps the direction up the ring's −X
            // side; straight down becomes (−0.707, 0, −0.707), then (−1, 0, 0).
            upperMidDirection.Rotate(Math.PI * 0.25, Vector3d.YAxis);

            Vector3d rightDirection = leftDirection;
            rightDirection.Rotate(Math.PI * 0.5, Vector3d.YAxis);

            Point3d upperMidPoint = railCenter + upperMidDirection * railRadiusFromCenter;
            Point3d rightPoint = railCenter + rightDirection * railRadiusFromCenter;

            PolyCurve leftRailCurve = new PolyCurve();

            // The first arc passes through the anchor and the 45 and 90 degree points; the second
            // starts tangent to +Z at the 90 degree point and ends at the crest anchor.
            var firstLeg = new ArcCurve(new Arc(leftAnchor, upperMidPoint, rightPoint));
            // The start-tangent-end arc makes the rail leave the ring side heading straight up.
            var secondLeg = new ArcCurve(new Arc(rightPoint, Vector3d.ZAxis, rightAnchor));
            leftRailCurve.Append(firstLeg);
            leftRailCurve.Append(secondLeg);
            // RemoveNesting flattens the polycurve into plain segments before it is added.
            leftRailCurve.RemoveNesting();

            Curve rightRailCurve = leftRailCurve.DuplicateCurve();
            // Mirroring across world YZ (x to −x) gives the +X rail, assuming the rail centre lies
            // on X 0.
            rightRailCurve.Transform(Transform.Mirror(Plane.WorldYZ));

            int layer = EnsureLayer(doc, "JK_SignetGuides");
            doc.Objects.AddCurve(bottomCircle, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_BottomCircle" });
            doc.Objects.AddCurve(faceCrestCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_FaceCrest" });
            doc.Objects.AddCurve(leftRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Left" });
            doc.Objects.AddCurve(rightRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Right" });

            // The count is fixed at 4 once all four curves are built.
            return 4;
        }

        private static Curve CreateCrestFaceCurve(RhinoDoc doc, Plane plane,
            double widthMm, double heightMm, double topFilletMm,
            double pointDepthRatio, double shoulderXRatio,
            double sideBulgeXRatio, double bottomEntryXRatio)
        {
            // Closed crest outline: flat top with rounded corners, bulging sides and a pointed bottom.
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            // Example with width 12 and height 9 mm: half-extents 6 and 4.5, top fillet 0.5, side
            // bulge at 5.28 + 0.72 = 6.0, entry X 4.56 and point depth max(1.98, 0.75) = 1.98, so
            // the tip is at Y −6.48.
            double tol     = doc.ModelAbsoluteTolerance;
            double widthValue  = widthMm  * mmScale;
            double heightValue = heightMm * mmScale;

            double halfWidth  = widthValue  * 0.5;
            double halfHeight = heightValue * 0.5;
            // The top fillet stays below the smaller half-extent minus the tolerance.
            double topFillet = Math.Min(topFilletMm * mmScale, Math.Max(0.0, Math.Min(halfWidth, halfHeight) - tol));

            double shoulderX = halfWidth  * shoulderXRatio;
            double bulgeX    = widthValue * sideBulgeXRatio;
            double topY      = halfHeight;
            double bottomY   = -halfHeight;
            // The entry ratio is clamped to 0.05..0.49 of the full width.
            double entryX    = widthValue * Math.Max(0.05, Math.Min(0.49, bottomEntryXRatio));
            double cornerRadius = 0.5 * mmScale;
            // The point depth ratio is clamped to 0.08..0.22, and the depth is never less than 1.5
            // corner radii.
            double pointDepth    = Math.Max(heightValue * Math.Max(0.08, Math.Min(0.22, pointDepthRatio)), cornerRadius * 1.5);

            // cos 45°, used to place each corner arc's midpoint on its 45 degree line.
            const double cornerMidFactor = 0.7071067811865476;

            var topLeft  = plane.PointAt(-halfWidth + topFillet, topY);
            var topRight = plane.PointAt(halfWidth - topFillet, topY);
            var leftShoulder  = plane.PointAt(-halfWidth, topY - topFillet);
            var rightShoulder = plane.PointAt(halfWidth, topY - topFillet);
            // A point on a circle of radius topFillet centred at (−halfWidth + f, topY − f), at
            // 135 degrees.
            var leftCornerMid  = plane.PointAt(-halfWidth + topFillet - topFillet * cornerMidFactor, topY - topFillet + topFillet * cornerMidFactor);
            var rightCornerMid = plane.PointAt(halfWidth - topFillet + topFillet * cornerMidFactor, topY - topFillet + topFillet * cornerMidFactor);
            var leftBulge  = plane.PointAt(-(shoulderX + bulgeX), 0.0);
            var rightBulge = plane.PointAt(shoulderX + bulgeX, 0.0);
            var leftEntry  = plane.PointAt(-entryX, bottomY);
            var rightEntry = plane.PointAt(entryX, bottomY);
            var bottomPoint   = plane.PointAt(0.0, bottomY - pointDepth);
            var rightPointMid = plane.PointAt(entryX * 0.55, bottomY - pointDepth * 0.55);
            var leftPointMid  = plane.PointAt(-entryX * 0.55, bottomY - pointDepth * 0.55);

            // Segments run clockwise from the top-left: top line, right corner, right side through
            // the bulge, down to the tip, back up to the left entry, left side and left corner.
            var poly = new PolyCurve();
            poly.Append(new LineCurve(topLeft, topRight));
            poly.Append(new ArcCurve(new Arc(topRight, rightCornerMid, rightShoulder)));
            poly.Append(new ArcCurve(new Arc(rightShoulder, rightBulge, rightEntry)));
            poly.Append(new ArcCurve(new Arc(rightEntry, rightPointMid, bottomPoint)));
            poly.Append(new ArcCurve(new Arc(bottomPoint, leftPointMid, leftEntry)));
            poly.Append(new ArcCurve(new Arc(leftEntry, leftBulge, leftShoulder)));
            poly.Append(new ArcCurve(new Arc(leftShoulder, leftCornerMid, topLeft)));

            Curve outline = poly.ToNurbsCurve();
            if (outline == null) return null;
            outline.MakeClosed(tol);

            // Corners where the arcs meet, such as the tip and entries, are rounded by 0.5 mm;
            // joins within 2 degrees count as smooth.
            var filletedOutline = Curve.CreateFilletCornersCurve(outline, cornerRadius, tol,
                RhinoMath.ToRadians(2.0));

            // A failed fillet returns the outline with sharp joins.
            if (filletedOutline == null || !filletedOutline.IsValid)
                return outline;

            return filletedOutline;
        }

        private static Point3d GetCrestRailEndPoint(
            Curve faceCurve, Plane facePlane,
            double railHintX, double targetYInPlane,
            int preferSideXSign, double tol)
        {
            if (faceCurve == null)
                return Point3d.Unset;
            // The probe line spans ±100000 along the plane's X axis at the requested plane Y.
            var probeLine = new Line(facePlane.PointAt(-100000.0, targetYInPlane), facePlane.PointAt(+100000.0, targetYInPlane));
            var intersections = Intersection.CurveLine(faceCurve, probeLine, tol, tol);
            if (intersections == null || intersections.Count == 0)
                return Point3d.Unset;

            Point3d best = Point3d.Unset;
            double bestScore = double.MaxValue;
            foreach (var e in intersections)
            {
                if (!e.IsPoint)
                    continue;

                facePlane.ClosestParameter(e.PointA, out double u, out _);
                // Points on the non-preferred side get a 1e9 penalty, so they win only if no
                // preferred-side point exists; otherwise the point nearest the hint wins, and
                // overlap events are skipped.
                double sideRule = (preferSideXSign < 0 ? (u > 0) : (u < 0)) ? 1e9 : 0.0;
                double score = sideRule + Math.Abs(u - railHintX);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = e.PointA;
                }
            }

            return best;
        }

        private static Curve ForceRailEndToCrest(Curve faceCurve, Plane facePlane,
            Curve railCurve, int preferSideXSign, double tol)
        {
            // A null rail is returned as is.
            if (railCurve == null)
                return railCurve;

            facePlane.ClosestParameter(railCurve.PointAtEnd, out double xHint, out _);
            var targetPoint = GetCrestRailEndPoint(faceCurve, facePlane, xHint, 0.0, preferSideXSign, tol);
            var start = railCurve.PointAtStart;
            var mid = railCurve.PointAtNormalizedLength(0.5);
            // When the rail end misses the crest point by more than tol, it is replaced by an arc
            // through its start, its middle by length and the crest point.
            if (targetPoint.DistanceTo(railCurve.PointAtEnd) > tol)
            {
                var arc = new Arc(start, mid, targetPoint);
                if (arc.IsValid)
                    return new ArcCurve(arc);
                // Three collinear points give no valid arc, so an interpolated cubic through them
                // is used instead.
                return Curve.CreateInterpolatedCurve(new Point3d[] { start, mid, targetPoint }, 3, CurveKnotStyle.Uniform);
            }
            return railCurve;
        }

        public static OperationResult<int> CreateSignetGuides(RhinoDoc doc, SignetGuidesParameters parameters)
        {
            // Sends each signet type to its guide builder; a result of 0 becomes a failure
            // suggesting a ring rail.
            if (doc == null)
                return OperationResult<int>.Fail("No active document.");

            OperationResult<bool> paramsValidation = SignetGuidesValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<int>.Fail(paramsValidation.Message);

            int created;
            // Crest uses no face height or fillet; its height comes from the width.
            switch (parameters.SignetType)
            {
                case SignetType.Oval:
                    created = CreateSignetOvalGuides(doc, parameters.BottomOffsetMm,
                        parameters.FaceWidthMm, parameters.FaceHeightMm, parameters.FaceOffsetMm);
                    break;
                case SignetType.Rectangle:
                    created = CreateSignetRectGuides(doc, parameters.BottomOffsetMm,
                        parameters.FaceWidthMm, parameters.FaceHeightMm, parameters.FaceOffsetMm, parameters.FilletMm);
                    break;
                case SignetType.Crest:
                    created = CreateSignetCrestGuides(doc, parameters.BottomOffsetMm,
                        parameters.FaceWidthMm, parameters.FaceOffsetMm);
                    break;
                default:
                    return OperationResult<int>.Fail($"Unknown signet type: {parameters.SignetType}");
            }

            if (created <= 0)
                return OperationResult<int>.Fail("Failed to create signet guides. Create a ring rail first.");

            return OperationResult<int>.Succeed(created, $"JewelKit: Created {created} {parameters.SignetType} signet guide curves.");
        }

        public static int CreateSignetSolid(RhinoDoc doc)
        {
            // Reads the guides on JK_SignetGuides by name, sweeps the bottom and face sections
            // along the two rails, caps the results and adds them to JK_SignetSolids; returns the
            // count, or 0 when any guide is missing or the sweep fails.
            if (doc == null)
                return 0;

            int guidesLayer = doc.Layers.FindByFullPath("JK_SignetGuides", -1);
            if (guidesLayer < 0)
                return 0;

            var objs = doc.Objects.FindByLayer("JK_SignetGuides");
            if (objs == null || objs.Length == 0)
                return 0;

            Curve leftRail = null;
            Curve rightRail = null;
            Curve faceCurve = null;
            Curve bottomCircle = null;

            foreach (var obj in objs)
            {
                if (!(obj.Geometry is Curve crv)) continue;
                var name = obj.Attributes.Name ?? string.Empty;
                // Matching is by substring, and a later object overwrites an earlier one of the
                // same kind, so with several guide sets the last in the returned array is used.
                if (name.Contains("JK_Signet_Rail_Left"))
                    leftRail = crv.DuplicateCurve();
                else if (name.Contains("JK_Signet_Rail_Right"))
                    rightRail = crv.DuplicateCurve();
                else if (name.Contains("JK_Signet_FaceOval")
                      || name.Contains("JK_Signet_FaceRect")
                      || name.Contains("JK_Signet_FaceCrest"))
                    faceCurve = crv.DuplicateCurve();
                else if (name.Contains("JK_Signet_BottomCircle"))
                    bottomCircle = crv.DuplicateCurve();
            }

            if (leftRail == null || rightRail == null || faceCurve == null || bottomCircle == null)
                return 0;

            double tol = doc.ModelAbsoluteTolerance;
            // Section order bottom then face matches rails that start at the bottom anchor and end
            // at the crest.
            var sections = new List<Curve> { bottomCircle, faceCurve };

            var sweep = new SweepTwoRail { MaintainHeight = true };
            // Two-rail sweep over both sections; null or empty output ends with 0.
            var breps = sweep.PerformSweep(leftRail, rightRail, sections);
            if (breps == null || breps.Length == 0)
                return 0;

            int solidsLayer = EnsureLayer(doc, "JK_SignetSolids");
            int createdCount = 0;
            foreach (var raw in breps)
            {
                if (raw == null) continue;
                Brep result = raw;
                // Open results are capped; null or invalid results are skipped.
                if (!result.IsSolid)
                    result = result.CapPlanarHoles(tol);
                if (result == null || !result.IsValid) continue;

                var attrs = new ObjectAttributes { LayerIndex = solidsLayer, Name = "JK_SignetSolid" };
                doc.Objects.AddBrep(result, attrs);
                createdCount++;
            }

            return createdCount;
        }

        private static Curve CreateRoundedRectangleCurve(RhinoDoc doc, Plane plane,
            double widthMm, double heightMm, double filletMm)
        {
            // Inputs are in millimetres; a 1.8 x 1.8 square with a 0.2 fillet keeps 0.2, since the
            // cap is 0.9 minus tol.
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double tol = doc.ModelAbsoluteTolerance;
            // Inputs are in mm and scaled to model units here.
            double widthModel  = widthMm  * mmScale;
            double heightModel = heightMm * mmScale;
            double filletRadius = filletMm * mmScale;
            double halfWidth  = widthModel  * 0.5;
            double halfHeight = heightModel * 0.5;

            // The fillet is capped below half the smaller side so opposite corner arcs cannot
            // meet.
            double maxFillet = Math.Max(0.0, 0.5 * Math.Min(widthModel, heightModel) - tol);
            if (filletRadius > maxFillet) filletRadius = maxFillet;

            var poly = new Polyline(new[]
            {
                plane.PointAt(-halfWidth, -halfHeight),
                plane.PointAt(+halfWidth, -halfHeight),
                plane.PointAt(+halfWidth, +halfHeight),
                plane.PointAt(-halfWidth, +halfHeight),
                plane.PointAt(-halfWidth, -halfHeight),
            });

            var rectPoly = poly.ToNurbsCurve();
            rectPoly.MakeClosed(tol);

            // A fillet at or below the tolerance returns the sharp rectangle.
            if (filletRadius <= tol)
                return rectPoly;

            var filleted = Curve.CreateFilletCornersCurve(rectPoly, filletRadius, tol,
                doc.ModelAngleToleranceRadians);
            if (filleted != null && filleted.IsValid)
            {
                filleted.MakeClosed(tol);
                return filleted;
            }

            return rectPoly;
        }

        public static int CreateSignetOvalGuides(RhinoDoc doc,
            double bottomOffsetMm, double faceWidthMm, double faceHeightMm, double faceOffsetMm)
        {
            // Same guide pattern as the crest version, with an ellipse face and a 0.9 mm radius
            // circle at the bottom; returns 4, or 0 on failure.
            if (doc == null)
                return 0;

            if (!TryResolveRailCircle(doc, out var railCircle))
                return 0;

            Point3d railCenter = railCircle.Center;
            double railRadius = railCircle.Radius;
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            double tolerance = doc.ModelAbsoluteTolerance;

            // Bottom circle
            double bottomCircleRadius = 0.9 * mmScale;
            double bottomOffsetModel = bottomOffsetMm * mmScale;
            Point3d bottomCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z - railRadius);
            Point3d bottomPoint = new Point3d(bottomCirclePoint.X, bottomCirclePoint.Y, bottomCirclePoint.Z - bottomOffsetModel);
            Plane bottomPlane = new Plane(bottomPoint, Vector3d.XAxis, Vector3d.YAxis);
            Circle bottomCircle = new Circle(bottomPlane, bottomCircleRadius);

            // Face Oval
            double faceRadiusX = 0.5 * faceWidthMm * mmScale;
            double faceRadiusY = 0.5 * faceHeightMm * mmScale;
            double faceOffsetModel = faceOffsetMm * mmScale;
            Point3d crestCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z + railRadius);
            Point3d crestPoint = new Point3d(crestCirclePoint.X, crestCirclePoint.Y, crestCirclePoint.Z + faceOffsetModel);
            Plane crestPlane = new Plane(crestPoint, Vector3d.XAxis, Vector3d.YAxis);
            Curve crestOval = new Ellipse(crestPlane, faceRadiusX, faceRadiusY).ToNurbsCurve();

            Point3d leftAnchor = bottomPlane.PointAt(-bottomCircleRadius, 0.0);
            // The right anchor is the ellipse's −X vertex, so no intersection search is needed.
            Point3d rightAnchor = crestPlane.PointAt(-faceRadiusX, 0.0);

            Vector3d leftDirection = leftAnchor - railCenter;
            double railRadiusFromCenter = leftDirection.Length;
            if (railRadiusFromCenter < RhinoMath.ZeroEpsilon)
                return 0;
            leftDirection.Unitize();

            Vector3d upperMidDirection = leftDirection;
            upperMidDirection.Rotate(Math.PI * 0.25, Vector3d.YAxis);

            Vector3d rightDirection = leftDirection;
            rightDirection.Rotate(Math.PI * 0.5, Vector3d.YAxis);

            Point3d upperMidPoint = railCenter + upperMidDirection * railRadiusFromCenter;
            Point3d rightPoint = railCenter + rightDirection * railRadiusFromCenter;

            PolyCurve leftRailCurve = new PolyCurve();

            var firstLeg = new ArcCurve(new Arc(leftAnchor, upperMidPoint, rightPoint));
            var secondLeg = new ArcCurve(new Arc(rightPoint, Vector3d.ZAxis, rightAnchor));
            leftRailCurve.Append(firstLeg);
            leftRailCurve.Append(secondLeg);
            leftRailCurve.RemoveNesting();

            Curve rightRailCurve = leftRailCurve.DuplicateCurve();
            rightRailCurve.Transform(Transform.Mirror(Plane.WorldYZ));

            int layer = EnsureLayer(doc, "JK_SignetGuides");
            doc.Objects.AddCircle(bottomCircle, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_BottomCircle" });
            doc.Objects.AddCurve(crestOval, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_FaceOval" });
            doc.Objects.AddCurve(leftRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Left" });
            doc.Objects.AddCurve(rightRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Right" });

            return 4;
        }

        public static int CreateSignetRectGuides(RhinoDoc doc,
            double bottomOffsetMm, double faceWidthMm, double faceHeightMm, double faceOffsetMm,
            double filletMm = Constants.DefaultFilletMm)
        {
            // Same guide pattern with a rounded-rectangle face of the given fillet; the bottom
            // section is a rounded 1.8 mm square.
            if (doc == null)
                return 0;

            if (!TryResolveRailCircle(doc, out var railCircle))
                return 0;

            Point3d railCenter = railCircle.Center;
            double railRadius = railCircle.Radius;
            double mmScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);

            // Bottom rounded rectangle: fixed 1.8 x 1.8 mm with 0.2 mm fillet
            double bottomOffsetModel = bottomOffsetMm * mmScale;
            Point3d bottomCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z - railRadius);
            Point3d bottomPoint = new Point3d(bottomCirclePoint.X, bottomCirclePoint.Y, bottomCirclePoint.Z - bottomOffsetModel);
            Plane bottomPlane = new Plane(bottomPoint, Vector3d.XAxis, Vector3d.YAxis);
            // A failed bottom section returns 0 before anything is added.
            Curve bottomCircle = CreateRoundedRectangleCurve(doc, bottomPlane, 1.8, 1.8, 0.2);
            if (bottomCircle == null || !bottomCircle.IsValid)
                return 0;

            // 0.9 mm is half the 1.8 mm square, so the anchor is its −X edge midpoint.
            double bottomCircleRadius = 0.9 * mmScale;
            Point3d leftAnchor = bottomPlane.PointAt(-bottomCircleRadius, 0.0);

            // Face Rectangle
            double faceOffsetModel = faceOffsetMm * mmScale;
            Point3d crestCirclePoint = new Point3d(railCenter.X, railCenter.Y, railCenter.Z + railRadius);
            Point3d crestPoint = new Point3d(crestCirclePoint.X, crestCirclePoint.Y, crestCirclePoint.Z + faceOffsetModel);
            Plane faceCrestPlane = new Plane(crestPoint, Vector3d.XAxis, Vector3d.YAxis);
            Curve crestRect = CreateRoundedRectangleCurve(doc, faceCrestPlane, faceWidthMm, faceHeightMm, filletMm);
            if (crestRect == null || !crestRect.IsValid)
                return 0;

            double faceRadiusX = 0.5 * faceWidthMm * mmScale;
            // The anchor is the face rectangle's −X edge midpoint on its horizontal centre line.
            Point3d rightAnchor = faceCrestPlane.PointAt(-faceRadiusX, 0.0);

            Vector3d leftDirection = leftAnchor - railCenter;
            double railRadiusFromCenter = leftDirection.Length;
            if (railRadiusFromCenter < RhinoMath.ZeroEpsilon)
                return 0;
            leftDirection.Unitize();

            Vector3d upperMidDirection = leftDirection;
            upperMidDirection.Rotate(Math.PI * 0.25, Vector3d.YAxis);

            Vector3d rightDirection = leftDirection;
            rightDirection.Rotate(Math.PI * 0.5, Vector3d.YAxis);

            Point3d upperMidPoint = railCenter + upperMidDirection * railRadiusFromCenter;
            Point3d rightPoint = railCenter + rightDirection * railRadiusFromCenter;

            PolyCurve leftRailCurve = new PolyCurve();

            var firstLeg = new ArcCurve(new Arc(leftAnchor, upperMidPoint, rightPoint));
            var secondLeg = new ArcCurve(new Arc(rightPoint, Vector3d.ZAxis, rightAnchor));
            leftRailCurve.Append(firstLeg);
            leftRailCurve.Append(secondLeg);
            leftRailCurve.RemoveNesting();

            Curve rightRailCurve = leftRailCurve.DuplicateCurve();
            rightRailCurve.Transform(Transform.Mirror(Plane.WorldYZ));

            int layer = EnsureLayer(doc, "JK_SignetGuides");
            doc.Objects.AddCurve(bottomCircle, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_BottomCircle" });
            doc.Objects.AddCurve(crestRect, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_FaceRect" });
            doc.Objects.AddCurve(leftRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Left" });
            doc.Objects.AddCurve(rightRailCurve, new ObjectAttributes { LayerIndex = layer, Name = "JK_Signet_Rail_Right" });

            return 4;
        }

        public static OperationResult<double> CalculateWeight(RhinoDoc doc, WeightCalculationParameters parameters)
        {
            // Volume from mass properties, converted to cm³ and multiplied by the density in
            // g/cm³.
            if (doc == null)
                return OperationResult<double>.Fail("No active document.");

            var paramsValidation = WeightValidator.Validate(parameters);
            if (!paramsValidation.Success)
                return OperationResult<double>.Fail(paramsValidation.Message);

            var rhinoObj = doc.Objects.FindId(parameters.ObjectId);
            if (rhinoObj == null)
                return OperationResult<double>.Fail("Object not found in document.");

            VolumeMassProperties vmp = null;
            // Breps are tried first, then meshes; a null result from either, or another geometry
            // type, ends in failure.
            if (rhinoObj.Geometry is Brep brep && brep.IsValid)
            {
                vmp = VolumeMassProperties.Compute(brep);
            }
            else if (rhinoObj.Geometry is Mesh mesh && mesh.IsValid)
            {
                vmp = VolumeMassProperties.Compute(mesh);
            }

            if (vmp == null)
                return OperationResult<double>.Fail("Selected object is not a valid Brep or Mesh.");

            // Volume scales with the cube of the length factor: in a centimetre document 0.5 cm³
            // becomes 500 mm³, then 0.5 cm³, and density 10 gives 5 g.
            double mmScale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
            double volMm3 = vmp.Volume * Math.Pow(mmScale, 3);
            double volCm3 = volMm3 / 1000.0;

            double weightG = volCm3 * parameters.DensityGPerCm3;
            string msg = $"JewelKit: {parameters.MaterialName} weight = approx. {weightG:0.00} g";
            return OperationResult<double>.Succeed(weightG, msg);
        }

        /// <summary>Compatibility wrapper that preserves old Guid+density-only API.</summary>
        public static double CalculateWeight(RhinoDoc doc, Guid objectId,
            string materialName, double densityGPerCm3)
        {
            var result = CalculateWeight(doc, new WeightCalculationParameters
            {
                ObjectId = objectId,
                MaterialName = materialName,
                DensityGPerCm3 = densityGPerCm3
            });
            // Wrapper that returns 0.0 on any failure.
            return result.Success ? result.Value : 0.0;
        }
    }
}
