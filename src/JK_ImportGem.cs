/*
 * Asks for a stone shape and then its size, and calls JewelKitLogic.ImportGem to place the gem at
 * the world origin. Round and Princess ask for a single size, which is used for both width and
 * length. Emerald, Pear and Baguette ask for a width and then a length. Each size is limited to
 * 0.5–30 mm, and each shape has its own default values. Cancelling any prompt returns that
 * prompt's result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates a gem of the chosen shape and size at the origin.
    /// </summary>
    public class JK_ImportGem : Command
    {
        public override string EnglishName => "JK_ImportGem";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Prompt for stone shape
            var goShape = new GetOption();
            goShape.SetCommandPrompt("Select stone shape");
            // Round's option index is not kept, so an index matching none of the four saved ones
            // results in Round.
            goShape.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Round));
            var iPrincess = goShape.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Princess));
            var iEmerald = goShape.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Emerald));
            var iPear = goShape.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Pear));
            var iBaguette = goShape.AddOption(StoneShapeExtensions.ToDisplayString(StoneShape.Baguette));
            goShape.Get();

            if (goShape.CommandResult() != Result.Success)
                return Result.Cancel;

            StoneShape shape;
            int shapeOpt = goShape.Option().Index;
            if (shapeOpt == iPrincess) shape = StoneShape.Princess;
            else if (shapeOpt == iEmerald) shape = StoneShape.Emerald;
            else if (shapeOpt == iPear) shape = StoneShape.Pear;
            else if (shapeOpt == iBaguette) shape = StoneShape.Baguette;
            else shape = StoneShape.Round;

            // Every case of the switch below assigns both width and length, which the call to
            // ImportGem needs.
            double width, length;
            Result res;
            // Round and Princess copy the width into the length, and the others ask for a length.
            switch (shape)
            {
                // Round asks for a diameter with a default of 6 mm. That value is then copied into
                // length, so the gem measures 6 × 6 mm by default.
                case StoneShape.Round:
                    width = 6.0;
                    res = RhinoGet.GetNumber("Diameter (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    length = width;
                    break;
                // Princess asks for one width with a default of 5 mm, and length copies it, giving
                // a square outline.
                case StoneShape.Princess:
                    width = 5.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    length = width;
                    break;
                case StoneShape.Emerald:
                    width = 5.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    // The length defaults to 7 mm against a 5 mm width.
                    length = 7.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref length, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                // Pear defaults to 4 mm wide by 6 mm long, and Baguette below defaults to 2 mm by
                // 4 mm.
                case StoneShape.Pear:
                    width = 4.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    length = 6.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref length, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                case StoneShape.Baguette:
                    width = 2.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    length = 4.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref length, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                // shape is always one of the five cases above, so this branch only gives width and
                // length definite values for the compiler.
                default:
                    width = 6.0;
                    length = 6.0;
                    break;
            }

            // The width, length and shape chosen above are passed unchanged, with the world origin
            // as the placement point.
            var importResult = JewelKitLogic.ImportGem(doc, shape, width, length, Point3d.Origin);

            if (!importResult.Success)
            {
                RhinoApp.WriteLine($"JK_ImportGem: {importResult.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(importResult.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
