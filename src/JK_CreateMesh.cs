/*
 * Collects one or more breps or meshes, asks once for an offset distance, and calls
 * JewelKitLogic.CreatePrintMesh for each object with that same offset. Per-object failures are
 * skipped without a message, and only the number of successes is reported. The command returns
 * Failure only when no mesh was made. No undo record is opened around the loop.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace JewelKit
{
    /// <summary>
    /// Creates mesh approximations of selected objects for 3D printing.
    /// </summary>
    public class JK_CreateMesh : Command
    {
        public override string EnglishName => "JK_CreateMesh";

        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Select objects - allow multiple selection
            var go = new GetObject();
            go.SetCommandPrompt("Select objects to convert to mesh for 3D printing");
            go.GeometryFilter = ObjectType.Brep | ObjectType.Mesh;
            go.SubObjectSelect = false;
            // With the first argument false, objects selected before the command are not taken, so
            // the user picks after the prompt.
            go.EnablePreSelect(false, true);
            // Picking one member of a group selects the whole group.
            go.GroupSelect = true;

            var res = go.GetMultiple(1, 0);
            // Any result other than an object, such as a cancel, ends the command as Cancel.
            if (res != GetResult.Object || go.ObjectCount == 0)
                return Result.Cancel;

            // Prompt for offset distance (how far to move the mesh from original)
            var goOffset = new GetNumber();
            goOffset.SetCommandPrompt("Offset distance in mm (gap between original and mesh)");
            goOffset.SetDefaultNumber(Constants.DefaultMeshOffsetMm);
            // The accepted offset runs from 0 mm to 50 mm with both ends included, so 0 is a valid
            // entry.
            goOffset.SetLowerLimit(0, false);
            goOffset.SetUpperLimit(50, false);
            goOffset.Get();
            if (goOffset.CommandResult() != Result.Success)
                return goOffset.CommandResult();
            var offsetMm = goOffset.Number();

            var successCount = 0;

            // Create mesh for each selected object
            for (var i = 0; i < go.ObjectCount; i++)
            {
                var sourceId = go.Object(i).ObjectId;

                var meshParams = new PrintMeshParameters
                {
                    SourceObjectId = sourceId,
                    OffsetMm = offsetMm
                };

                // The result's message is not used, so a failed object leaves no trace apart from
                // a lower count.
                var result = JewelKitLogic.CreatePrintMesh(doc, meshParams);

                if (result.Success)
                {
                    successCount++;
                }
            }

            // Failure is returned only when no object produced a mesh.
            if (successCount == 0)
            {
                RhinoApp.WriteLine("JK_CreateMesh: No meshes were created.");
                return Result.Failure;
            }

            RhinoApp.WriteLine($"JK_CreateMesh: Created {successCount} high-quality mesh(es) for 3D printing.");
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
