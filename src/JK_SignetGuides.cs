/*
 * Gathers the settings for a signet face: its type, bottom offset, width, height, height above the
 * ring top and corner fillet. It passes them as SignetGuidesParameters to
 * JewelKitLogic.CreateSignetGuides. Which prompts appear depends on the type. Crest asks for no
 * height and uses three quarters of the width. Only Rectangle asks for a fillet. A cancelled
 * prompt ends the command with that prompt's result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    public class JK_SignetGuides : Command
    {
        public override string EnglishName => "JK_SignetGuides";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Choose face type
            var goType = new GetOption();
            goType.SetCommandPrompt("Select signet face type");
            var iOval = goType.AddOption(SignetTypeExtensions.ToDisplayString(SignetType.Oval));
            var iRect = goType.AddOption(SignetTypeExtensions.ToDisplayString(SignetType.Rectangle));
            var iCrest = goType.AddOption(SignetTypeExtensions.ToDisplayString(SignetType.Crest));
            goType.Get();
            if (goType.CommandResult() != Result.Success) return goType.CommandResult();

            SignetType signetType;
            int opt = goType.Option().Index;
            // An index that matches none of the three saved options returns Cancel.
            if (opt == iOval) signetType = SignetType.Oval;
            else if (opt == iRect) signetType = SignetType.Rectangle;
            else if (opt == iCrest) signetType = SignetType.Crest;
            else return Result.Cancel;

            // Bottom offset
            var goBottom = new GetNumber();
            goBottom.SetCommandPrompt("Bottom offset (mm) (0=ring bottom)");
            // The accepted bottom offset is 0.3–10 mm with both ends included, and the default is
            // 1.6 mm.
            goBottom.SetDefaultNumber(1.6);
            goBottom.SetLowerLimit(0.3, false);
            goBottom.SetUpperLimit(10, false);
            goBottom.Get();
            if (goBottom.CommandResult() != Result.Success) return goBottom.CommandResult();
            var bottom = goBottom.Number();

            // Face width
            var goWidth = new GetNumber();
            goWidth.SetCommandPrompt("Face width (mm) (left-right)");
            // The default width is 10 mm for Crest and 12 mm for Oval and Rectangle.
            goWidth.SetDefaultNumber(signetType == SignetType.Crest ? 10.0 : 12.0);
            goWidth.SetLowerLimit(2, false);
            goWidth.SetUpperLimit(30, false);
            goWidth.Get();
            if (goWidth.CommandResult() != Result.Success) return goWidth.CommandResult();
            var width = goWidth.Number();

            // Dynamic height based on type
            var height = width * 0.75; // default, overridden for Oval/Rectangle
            if (signetType != SignetType.Crest)
            {
                var goHeight = new GetNumber();
                goHeight.SetCommandPrompt("Face height (mm) (front-back)");
                // Rectangle's default height equals the chosen width, giving a square face, while
                // Oval defaults to 10 mm.
                goHeight.SetDefaultNumber(signetType == SignetType.Rectangle ? width : 10.0);
                goHeight.SetLowerLimit(1.5, false);
                goHeight.SetUpperLimit(30, false);
                goHeight.Get();
                if (goHeight.CommandResult() != Result.Success) return goHeight.CommandResult();
                height = goHeight.Number();
            }

            // Face offset
            var goOffset = new GetNumber();
            goOffset.SetCommandPrompt("Face offset (mm) (height above ring top)");
            // The face offset defaults to 4 mm and is limited to 1–20 mm.
            goOffset.SetDefaultNumber(4.0);
            goOffset.SetLowerLimit(1.0, false);
            goOffset.SetUpperLimit(20, false);
            goOffset.Get();
            if (goOffset.CommandResult() != Result.Success) return goOffset.CommandResult();
            var offset = goOffset.Number();

            // Fillet (Rectangle only)
            var fillet = Constants.DefaultFilletMm;
            if (signetType == SignetType.Rectangle)
            {
                var goFillet = new GetNumber();
                goFillet.SetCommandPrompt("Corner fillet (mm) (rounded corners)");
                goFillet.SetDefaultNumber(Constants.DefaultFilletMm);
                goFillet.SetLowerLimit(0.0, false);
                // The fillet can be 0–5 mm, so 0 is accepted.
                goFillet.SetUpperLimit(5, false);
                goFillet.Get();
                if (goFillet.CommandResult() != Result.Success) return goFillet.CommandResult();
                fillet = goFillet.Number();
            }

            var parameters = new SignetGuidesParameters
            {
                SignetType = signetType,
                BottomOffsetMm = bottom,
                FaceWidthMm = width,
                FaceHeightMm = height,
                FaceOffsetMm = offset,
                FilletMm = fillet
            };

            var result = JewelKitLogic.CreateSignetGuides(doc, parameters);
            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_SignetGuides: {result.Message}");
                return Result.Failure;
            }
            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
