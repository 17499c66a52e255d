/*
 * Asks for a cutter length and passes it in CutterParameters to JewelKitLogic.CreateCutter. It
 * then prints the returned message, adding the command-name prefix only on failure.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates a cylindrical cutter for boolean subtraction from ring shanks.
    /// </summary>
    public class JK_CreateCutter : Command
    {
        public override string EnglishName => "JK_CreateCutter";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetNumber();
            go.SetCommandPrompt("Cutter cylinder length in mm");
            go.SetDefaultNumber(Constants.DefaultCutterLengthMm);
            // The false argument allows the limit value itself, so the accepted length runs from 5
            // mm to 100 mm inclusive.
            go.SetLowerLimit(5, false);
            go.SetUpperLimit(100, false);
            go.Get();

            // The getter's own result is returned, so a cancelled prompt ends as Cancel rather
            // than Failure.
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            var lengthMm = go.Number();

            var cutterParams = new CutterParameters
            {
                LengthMm = lengthMm
            };

            var result = JewelKitLogic.CreateCutter(doc, cutterParams);

            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_CreateCutter: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
