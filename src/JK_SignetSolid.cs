/*
 * Calls JewelKitLogic.CreateSignetSolid with the document alone. A return of 0 counts as failure
 * and prints a hint to run JK_SignetGuides first. Any other value redraws the views and returns
 * Success without printing a message.
 */
using Rhino;
using Rhino.Commands;

namespace JewelKit
{
    public class JK_SignetSolid : Command
    {
        public override string EnglishName => "JK_SignetSolid";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("JK_SignetSolid: Creating signet solid from guide curves...");
            var created = JewelKitLogic.CreateSignetSolid(doc);
            // Only exactly 0 is treated as failure, so any nonzero count counts as success.
            if (created == 0)
            {
                RhinoApp.WriteLine("JK_SignetSolid: Failed. Create signet guides first using JK_SignetGuides.");
                return Result.Failure;
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
