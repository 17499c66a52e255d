/*
 * Collects four values through four prompts in order: the profile type, the width, the thickness,
 * and whether the profile goes at the top or the bottom. It passes them as BandProfileParameters
 * to JewelKitLogic.CreateBandProfile. If any prompt is cancelled, the command ends with that
 * prompt's own result before anything is created. On failure the logic's message is printed with
 * the command prefix.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates a band profile.
    /// </summary>
    public class JK_CreateShankProfile : Command
    {
        public override string EnglishName => "JK_CreateShankProfile";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select profile type
            var goType = new GetOption();
            goType.SetCommandPrompt("Select profile type");
            var iHalfRound = goType.AddOption("HalfRound");
            var iRectangle = goType.AddOption("Rectangle");
            var iKnifeEdge = goType.AddOption("KnifeEdge");
            goType.Get();

            if (goType.CommandResult() != Result.Success)
                return goType.CommandResult();

            // profileType is assigned only in the matching branches below. An index that matches
            // no saved option returns Cancel rather than falling back to a default type.
            ProfileType profileType;
            int opt = goType.Option().Index;
            if (opt == iHalfRound) profileType = ProfileType.HalfRound;
            else if (opt == iRectangle) profileType = ProfileType.Rectangle;
            else if (opt == iKnifeEdge) profileType = ProfileType.KnifeEdge;
            else return Result.Cancel;

            // Get width
            var goWidth = new GetNumber();
            goWidth.SetCommandPrompt("Profile width in mm");
            goWidth.SetDefaultNumber(Constants.DefaultWidthMm);
            // The false flags include the limits themselves, so the width can be 1–15 mm and the
            // thickness below can be 0.5–10 mm.
            goWidth.SetLowerLimit(1, false);
            goWidth.SetUpperLimit(15, false);
            goWidth.Get();

            if (goWidth.CommandResult() != Result.Success)
                return goWidth.CommandResult();

            var widthMm = goWidth.Number();

            // Get thickness
            var goThick = new GetNumber();
            goThick.SetCommandPrompt("Profile thickness in mm");
            goThick.SetDefaultNumber(Constants.DefaultThicknessMm);
            goThick.SetLowerLimit(0.5, false);
            goThick.SetUpperLimit(10, false);
            goThick.Get();

            if (goThick.CommandResult() != Result.Success)
                return goThick.CommandResult();

            var thicknessMm = goThick.Number();

            // Top or bottom
            var goSide = new GetOption();
            goSide.SetCommandPrompt("Profile location");
            // The Top option's index is not kept. Any chosen index other than iBottom counts as
            // Top.
            goSide.AddOption("Top");
            var iBottom = goSide.AddOption("Bottom");
            goSide.Get();

            if (goSide.CommandResult() != Result.Success)
                return goSide.CommandResult();

            // Example: choosing Bottom makes isBottom true, and choosing Top makes it false.
            bool isBottom = goSide.Option().Index == iBottom;

            var profileParams = new BandProfileParameters
            {
                ProfileType = profileType,
                WidthMm = widthMm,
                ThicknessMm = thicknessMm,
                IsBottom = isBottom
            };

            var result = JewelKitLogic.CreateBandProfile(doc, profileParams);

            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_CreateShankProfile: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
