/*
 * Picks a ring brep and a cutter brep in two separate prompts. It asks JewelKitLogic.CutHole to
 * subtract the cutter from the ring, and wraps that one call in an undo record. Cancelling either
 * pick returns Cancel before any record is opened. On failure the logic's message is printed and
 * the command returns Failure.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Performs boolean subtraction of cutter from ring solid.
    /// </summary>
    public class JK_CutHole : Command
    {
        public override string EnglishName => "JK_CutHole";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select ring solid
            var go1 = new GetObject();
            go1.SetCommandPrompt("Select ring solid to cut");
            go1.GeometryFilter = ObjectType.Brep;
            go1.SubObjectSelect = false;
            // Objects selected before the command started are not used, so each brep is picked
            // after its prompt.
            go1.EnablePreSelect(false, true);

            var res1 = go1.Get();
            // The command goes on only if a single object was picked; anything else is treated as
            // a cancel.
            if (res1 != GetResult.Object || go1.ObjectCount != 1)
                return Result.Cancel;

            var ringId = go1.Object(0).ObjectId;

            // Select cutter
            var go2 = new GetObject();
            go2.SetCommandPrompt("Select cutter cylinder");
            go2.GeometryFilter = ObjectType.Brep;
            go2.SubObjectSelect = false;
            go2.EnablePreSelect(false, true);

            var res2 = go2.Get();
            // The cutter pick is checked the same way as the ring pick.
            if (res2 != GetResult.Object || go2.ObjectCount != 1)
                return Result.Cancel;

            var cutterId = go2.Object(0).ObjectId;

            var cutParams = new CutHoleParameters
            {
                RingId = ringId,
                CutterId = cutterId
            };

            // The record is opened only after both picks succeed, so a cancelled pick leaves no
            // record behind.
            var undoRecord = doc.BeginUndoRecord("JewelKit Cut Hole");
            var result = JewelKitLogic.CutHole(doc, cutParams);
            // The record is closed before the result is checked, so it is ended even when the cut
            // fails.
            doc.EndUndoRecord(undoRecord);

            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_CutHole: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
