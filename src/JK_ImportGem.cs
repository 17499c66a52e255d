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

            double dimension, width;
            Result res;
            // For every shape, dimension is the width. Round and Princess copy it into width, and
            // the others ask for a length.
            switch (shape)
            {
                case StoneShape.Round:
                    dimension = 6.0;
                    res = RhinoGet.GetNumber("Diameter (mm)", false, ref dimension, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    // A round stone has its diameter passed twice, for example 6 and 6.
                    width = dimension;
                    break;
                case StoneShape.Princess:
                    dimension = 5.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref dimension, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    // A Princess is square, so a 5 mm width is passed as 5 and 5.
                    width = dimension;
                    break;
                case StoneShape.Emerald:
                    dimension = 5.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref dimension, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    // Despite its name, width holds the length here; the default is 7 mm against a
                    // 5 mm width.
                    width = 7.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                case StoneShape.Pear:
                    dimension = 4.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref dimension, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    width = 6.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                case StoneShape.Baguette:
                    dimension = 2.0;
                    res = RhinoGet.GetNumber("Width (mm)", false, ref dimension, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    width = 4.0;
                    res = RhinoGet.GetNumber("Length (mm)", false, ref width, 0.5, 30.0);
                    if (res != Result.Success) return res;
                    break;
                default:
                    // Only reached by an enum value none of the cases name; it uses the Round
                    // defaults without asking.
                    dimension = 6.0;
                    width = 6.0;
                    break;
            }

            // The gem is always placed at the world origin.
            var importResult = JewelKitLogic.ImportGem(doc, shape, dimension, width, Point3d.Origin);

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
