/*
 * Asks for a ring inner diameter between 10 mm and 25 mm and an optional size name. It passes both
 * as RingRailParameters to JewelKitLogic.CreateRingRail and prints the returned message.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates a ring rail for the given inner diameter.
    /// </summary>
    public class JK_CreateRingRail : Command
    {
        public override string EnglishName => "JK_CreateRingRail";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Get diameter
            var go = new GetNumber();
            go.SetCommandPrompt("Ring inner diameter in mm");
            go.SetDefaultNumber(Constants.DefaultRingDiameterMm);
            go.SetLowerLimit(10, false);
            go.SetUpperLimit(25, false);
            go.Get();

            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            var diameterMm = go.Number();

            // Optional ring size name
            var goSize = new GetString();
            goSize.SetCommandPrompt("Ring size name (optional, press Enter to skip)");
            // Enter is accepted as an answer, so the name prompt can finish without any text.
            goSize.AcceptNothing(true);
            goSize.Get();

            // If the name prompt does not report Success, sizeName stays null and the rail is
            // still created. Cancelling this prompt does not cancel the command.
            string sizeName = null;
            if (goSize.CommandResult() == Result.Success)
            {
                sizeName = goSize.StringResult();
            }

            var railParams = new RingRailParameters
            {
                DiameterMm = diameterMm,
                SizeName = sizeName
            };

            // The diameter has already been limited to 10–25 mm inclusive by the getter above.
            var result = JewelKitLogic.CreateRingRail(doc, railParams);

            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_CreateRingRail: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
