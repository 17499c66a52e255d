/*
 * Rhino command that lets the user pick one or more objects and hands them to
 * JewelKitLogic.RunPrePrintCheck. It adds the returned reference block and optional text dot to
 * the document with shared orange attributes, then writes the report text to the command line and
 * shows it in a dialog. A failed check stops before anything is added. If adding either object
 * fails, the command only prints a warning and still returns Success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

namespace JewelKit.Commands
{
    [CommandStyle(Style.ScriptRunner)]
    public class JK_PrePrintCheck : Command
    {
        public override string EnglishName => "JK_PrePrintCheck";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Native object pick: lets the user pick the ring / model to check.
            var go = new GetObject();
            go.SetCommandPrompt("Select objects for pre-print check");
            go.GeometryFilter = ObjectType.AnyObject;
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            // A minimum of 1 and a maximum of 0, where 0 means there is no upper limit on the
            // number of objects picked.
            go.GetMultiple(1, 0);
            // A cancel or any other non-success result from the pick is passed back unchanged, so
            // Rhino sees the user's cancel.
            if (go.CommandResult() != Result.Success)
            {
                return go.CommandResult();
            }

            var objects = new List<RhinoObject>(go.ObjectCount);
            for (int i = 0; i < go.ObjectCount; i++)
            {
                objects.Add(go.Object(i).Object());
            }

            // Delegate to shared testable routine
            var result = JewelKitLogic.RunPrePrintCheck(doc, objects);
            if (!result.Success)
            {
                RhinoApp.WriteLine("Pre-print check failed: " + result.Message);
                return Result.Failure;
            }

            var (block, textDot, textDotText) = result.Value!;

            // Add reference block (orange)
            var attr = new ObjectAttributes
            {
                ObjectColor = Color.DarkOrange,
                Name = "PrePrint_Reference_Tool"
            };
            // Without ColorFromObject, the objects would draw in their layer color and the
            // DarkOrange set above would not show.
            attr.ColorSource = ObjectColorSource.ColorFromObject;
            var blockResult = doc.Objects.AddBrep(block, attr);
            if (blockResult == Guid.Empty)
            {
                RhinoApp.WriteLine("Warning: could not add the reference block to the document.");
            }

            // Add text dot for user display
            if (textDot != null)
            {
                var textDotResult = doc.Objects.AddTextDot(textDot, attr);
                if (textDotResult == Guid.Empty)
                {
                    RhinoApp.WriteLine("Warning: could not add the reference TextDot to the document.");
                }
            }

            doc.Views.Redraw();

            // Write full report to command line history
            RhinoApp.WriteLine(string.Empty);
            RhinoApp.WriteLine("=== Pre-Print Check Report ===");
            // The report text is split on newlines so that each line goes to the command history
            // as its own entry.
            foreach (var line in textDotText.Split('\n'))
            {
                RhinoApp.WriteLine(line);
            }
            RhinoApp.WriteLine(result.Message);
            RhinoApp.WriteLine("==============================");

            // Display full report in a modal dialog (user-facing)
            Rhino.UI.Dialogs.ShowMessage(textDotText, "Pre-Print Check");

            return Result.Success;
        }
    }
}
