/*
 * Takes no input from the user. It calls JewelKitLogic.CreateSweptBandResult with only the
 * document and prints the returned message. On failure the message gets the command prefix and the
 * command returns Failure.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates a swept band solid from the ring rail and band profiles.
    /// </summary>
    public class JK_CreateShankSolid : Command
    {
        public override string EnglishName => "JK_CreateShankSolid";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("JK_CreateShankSolid: Creating swept band from rail and profiles...");

            // Only the document is passed, so the rail and the profiles are not chosen here.
            var result = JewelKitLogic.CreateSweptBandResult(doc);

            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_CreateShankSolid: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
