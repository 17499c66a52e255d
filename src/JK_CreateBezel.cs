/*
 * Lets the user pick one or more gem breps or meshes, settle on a stone shape, and enter a wall
 * thickness, a per-side gap and a height. It then calls JewelKitLogic.CreateBezel once per gem.
 * The shape is first read from the "JK_Params" user string of the first selected gem. If that read
 * fails, the user picks a shape from a list, and that shape becomes the fallback for every gem
 * whose own metadata gives no readable shape. All bezels are created inside one undo record. A
 * failed gem is logged and counted, and the command returns Failure only when no bezel was made.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates parametric bezel cups around selected gems.
    /// </summary>
    public class JK_CreateBezel : Command
    {
        public override string EnglishName => "JK_CreateBezel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select gems
            var go = new GetObject();
            go.SetCommandPrompt("Select gems for bezel creation");
            // Only breps and meshes can be picked, and SubObjectSelect = false takes whole objects
            // rather than faces or edges.
            go.GeometryFilter = ObjectType.Brep | ObjectType.Mesh;
            go.SubObjectSelect = false;
            // Objects that were already selected when the command started are accepted.
            // DeselectAllBeforePostSelect = false keeps that preselection when the user adds more
            // objects.
            go.EnablePreSelect(true, true);
            go.DeselectAllBeforePostSelect = false;
            // GetMultiple(1, 0) requires at least one object and sets no upper limit.
            go.GetMultiple(1, 0);

            if (go.CommandResult() != Result.Success || go.ObjectCount == 0)
                return Result.Cancel;

            // Detect shape from first gem
            var firstGemId = go.Object(0).ObjectId;
            // Only the first gem's metadata decides whether the user is asked for a shape. Every
            // gem is read again on its own inside the loop.
            if (!TryReadGemShape(doc, firstGemId, out var shape))
            {
                // Fallback: ask user
                var shapeChoice = new GetOption();
                shapeChoice.SetCommandPrompt("Select stone shape");
                // The Round option's index is not kept, so any index that matches none of the four
                // saved ones falls through to Round in the chain below.
                shapeChoice.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Round));
                var iPrincessOpt = shapeChoice.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Princess));
                var iEmeraldOpt = shapeChoice.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Emerald));
                var iPearOpt = shapeChoice.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Pear));
                var iBaguetteOpt = shapeChoice.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Baguette));
                shapeChoice.Get();
                if (shapeChoice.CommandResult() != Result.Success) return Result.Cancel;
                var sIdx = shapeChoice.Option().Index;
                // Example: choosing the Emerald option makes sIdx equal iEmeraldOpt, so shape
                // becomes StoneShape.Emerald.
                shape = sIdx == iPrincessOpt ? StoneShape.Princess :
                        sIdx == iEmeraldOpt ? StoneShape.Emerald :
                        sIdx == iPearOpt ? StoneShape.Pear :
                        sIdx == iBaguetteOpt ? StoneShape.Baguette :
                        StoneShape.Round;
            }
            else
            {
                RhinoApp.WriteLine($"JK_CreateBezel: Detected gem shape '{shape.ToDisplayString()}' from metadata.");
            }

            // Wall thickness
            var wall = Constants.DefaultBezelWallMm;
            // wall holds the default shown in the prompt. GetNumber writes the user's entry back
            // through ref and keeps it within the two Constants bounds.
            var r = RhinoGet.GetNumber("Bezel wall thickness (mm)", false, ref wall, Constants.DefaultBezelWallMinMm, Constants.DefaultBezelWallMaxMm);
            if (r != Result.Success) return r;

            // Gap
            var gap = Constants.DefaultBezelGapMm; // small gap between stone and bezel wall
            // The lower bound comes from Constants.BezelGapMinMm and the upper bound is fixed at
            // 1.0 mm.
            r = RhinoGet.GetNumber("Per-side gap (mm) — negative embeds stone girdle into bezel wall", false, ref gap, Constants.BezelGapMinMm, 1.0);
            if (r != Result.Success) return r;

            // Bezel height
            var height = 0.0;
            // The height starts at 0, and the loop treats exactly 0 as auto height; any value up
            // to 50 is passed as a manual height.
            r = RhinoGet.GetNumber("Bezel height (mm) - enter 0 to auto-calculate", false, ref height, 0, 50);
            if (r != Result.Success) return r;

            // No return statement lies between this call and EndUndoRecord, so the record is
            // always closed.
            var undoRecord = doc.BeginUndoRecord("JewelKit Create Bezel");

            var successCount = 0;
            var failCount = 0;

            for (int i = 0; i < go.ObjectCount; i++)
            {
                // Each gem re-reads its own metadata, so a mixed selection keeps each stone's
                // shape. Only gems without a readable shape take the shape chosen above.
                var gemId = go.Object(i).ObjectId;

                // Read shape from metadata for each gem (may vary per gem)
                if (!TryReadGemShape(doc, gemId, out var gemShape))
                    gemShape = shape; // fallback to detected/fallback shape

                // UseAutoHeight is true only when height is exactly 0. ManualHeightMm is filled in
                // either way.
                var bezelParams = new BezelParameters
                {
                    GemId = gemId,
                    Shape = gemShape,
                    WallMm = wall,
                    GapMm = gap,
                    UseAutoHeight = height == 0,
                    ManualHeightMm = height
                };

                var result = JewelKitLogic.CreateBezel(doc, bezelParams);

                if (result.Success)
                {
                    successCount++;
                }
                else
                {
                    failCount++;
                    // i + 1 gives a 1-based position, so the third selected gem is reported as
                    // "gem 3".
                    RhinoApp.WriteLine($"JK_CreateBezel: Failed for gem {i + 1} - {result.Message}");
                }
            }

            doc.EndUndoRecord(undoRecord);

            // Failure is returned only if every gem failed. A partial run still returns Success.
            if (successCount == 0)
            {
                RhinoApp.WriteLine("JK_CreateBezel: No bezels were created.");
                return Result.Failure;
            }

            // Example: 3 successes and 1 failure print "Created 3 bezel(s), 1 failed."; with no
            // failures the suffix is an empty string.
            RhinoApp.WriteLine($"JK_CreateBezel: Created {successCount} bezel(s){(failCount > 0 ? $", {failCount} failed" : "")}.");
            doc.Views.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// Reads gem shape from the gem object's Rhino user string metadata (key="JK_Params").
        /// </summary>
        private static bool TryReadGemShape(RhinoDoc doc, System.Guid gemId, out StoneShape shape)
        {
            // An out parameter must be assigned on every path. When this method returns false,
            // both callers replace the value.
            shape = StoneShape.Round;

            var obj = doc.Objects.FindId(gemId);
            if (obj == null) return false;

            // A missing object or an empty or absent "JK_Params" string returns false before any
            // parsing.
            var paramStr = obj.Attributes.GetUserString("JK_Params");
            if (string.IsNullOrEmpty(paramStr)) return false;

            // Parse "Shape=Princess,Width=5.00,Length=6.00" or "Shape=Round,Diameter=6.00"
            var parts = paramStr.Split(',');
            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                // The first "Shape=" entry whose value parses decides the result. An entry that
                // fails to parse lets the scan continue to the next part.
                if (trimmed.StartsWith("Shape="))
                {
                    // 6 is the length of "Shape=". For "Shape=Princess,Width=5.00", the first part
                    // gives "Princess".
                    var shapeStr = trimmed.Substring(6).Trim();
                    var parsed = StoneShapeExtensions.FromDisplayString(shapeStr);
                    if (parsed.HasValue)
                    {
                        shape = parsed.Value;
                        return true;
                    }
                }
            }

            // Reached when no part starts with "Shape=" or no such value parses.
            return false;
        }
    }
}
