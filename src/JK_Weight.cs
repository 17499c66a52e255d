/*
 * Lets the user pick one Brep or mesh and choose an alloy from a fixed option list. It then passes
 * the object id, the alloy label and its density to JewelKitLogic.CalculateWeight and prints the
 * returned message. Cancelling either prompt ends the command early. A failed calculation prints
 * its message prefixed with the command name and returns Failure.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace JewelKit
{
    /// <summary>
    /// Select solid, choose alloy, and compute metal weight.
    /// </summary>
    public class JK_Weight : Command
    {
        public override string EnglishName => "JK_Weight";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select one solid or mesh
            var go = new GetObject();
            go.SetCommandPrompt("Select solid to calculate weight");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Mesh;
            go.SubObjectSelect = false;
            // Preselection is turned off, so the user must pick the object at this prompt.
            go.EnablePreSelect(false, true);
            var sel = go.Get();
            // Any outcome other than exactly one picked object, including Escape, cancels the
            // command.
            if (sel != GetResult.Object || go.ObjectCount != 1)
                return Result.Cancel;

            var objId = go.Object(0).ObjectId;

            // Material selection
            var go2 = new GetOption();
            go2.SetCommandPrompt("Select material");

            // AddOption returns each option's index. These indexes are kept and compared after
            // Get, so the mapping does not depend on a fixed position.
            int iSilver = go2.AddOption("Silver925");
            int iAu9 = go2.AddOption("Gold9ctYG");
            int iAu18 = go2.AddOption("Gold18ctYG");
            int iAu24 = go2.AddOption("Gold24ctFine");
            int iPt = go2.AddOption("Platinum950");

            go2.Get();
            // Escape or any other non-success outcome is returned to Rhino unchanged.
            if (go2.CommandResult() != Result.Success)
                return go2.CommandResult();

            MaterialType mat;
            int idx = go2.Option().Index;
            // The chosen index is mapped back to its enum member. An index matching none of them
            // cancels the command.
            if (idx == iSilver) mat = MaterialType.Silver925;
            else if (idx == iAu9) mat = MaterialType.Gold9ctYG;
            else if (idx == iAu18) mat = MaterialType.Gold18ctYG;
            else if (idx == iAu24) mat = MaterialType.Gold24ctFine;
            else if (idx == iPt) mat = MaterialType.Platinum950;
            else return Result.Cancel;

            // The label and the density both come from the same enum value, so the printed name
            // and the weight always refer to one alloy.
            var parameters = new WeightCalculationParameters
            {
                ObjectId = objId,
                MaterialName = mat.ToDisplayName(),
                DensityGPerCm3 = mat.Density(),
            };

            var result = JewelKitLogic.CalculateWeight(doc, parameters);
            if (!result.Success)
            {
                RhinoApp.WriteLine($"JK_Weight: {result.Message}");
                return Result.Failure;
            }

            RhinoApp.WriteLine(result.Message);
            return Result.Success;
        }
    }
}
