/*
 * Hosts an Eto panel inside Rhino that runs a ring-making workflow: shank rails and profiles,
 * signet guides and solids, finger-hole cutting, gem placement, bezel and prong settings, weight,
 * a manufacturing checklist and print meshes. Most button handlers read the active document and
 * the panel's input controls, pack the values into a parameter object, and call JewelKitLogic
 * inside an undo record. They then report the outcome on the command line or in a message box. The
 * constructor builds the layout before anything else, because the handlers and the step-status
 * refresh read control fields that only the Build* methods assign. It then subscribes to static
 * document events so the Rail/Profile/Bands status line follows changes on those layers, and
 * Dispose removes those subscriptions. Private geometry helpers build profile curves, rounded
 * rectangles, swept bands and guide curves in model units, and they locate the newest ring rail
 * and profile in the document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace JewelKit
{
    /// <summary>
    /// The fixed Guid gives this panel class a stable identifier that does not change between
    /// builds; anything that looks the panel up by id sees a different panel if the value is
    /// changed.
    /// </summary>
    [Guid("8F3A9F35-1C2C-4E68-9E41-6E5F4C3C9A11")]
    public class JewelKitPanelControl : Panel
    {
        /// <summary>
        /// Singleton size service shared by the drop-down filler and the size lookup.
        /// PopulateRingSizes lists its ordered sizes and SizeApplyButton_Click looks keys up in its
        /// table, so both must use the same key strings.
        /// </summary>
        private readonly RingSizeService _ringSizeService = RingSizeService.Instance;

        // Input controls
        private ComboBox ringSizeInput;
        /// <summary>
        /// Chooses the ring size system. Its selected display text is parsed back into a
        /// RingSizeSystem, and a change of selection refills ringSizeInput.
        /// </summary>
        private ComboBox ringSystemSelector;
        /// <summary>
        /// Top profile type. It is read through GetSelectedProfileType, which falls back to
        /// HalfRound when nothing matches.
        /// </summary>
        private ComboBox profileTypeInput;
        /// <summary>
        /// Top profile width in mm. It also seeds the default face and crest widths offered by the
        /// signet prompts.
        /// </summary>
        private NumericStepper widthInput;
        /// <summary>
        /// Top profile thickness in mm. It also seeds the default bottom and face offsets offered
        /// by the signet prompts.
        /// </summary>
        private NumericStepper thicknessInput;
        private ComboBox bottomProfileTypeInput;   // ← 底部プロファイル用
        private NumericStepper bottomWidthInput;   // ← 底部プロファイル用
        private NumericStepper bottomThicknessInput; // ← 底部プロファイル用
        private Button createBandButton;
        private Button signetButton;
        private Button signetSolidButton;
        private Button cutHoleButton;
        private Button signetCutterButton;
        private Button signetRectButton;
        private Button signetCrestButton;
        private Button wearCheckButton;
        private Button weightButton;
        /// <summary>
        /// Created in BuildSignetToolsGroup and wired to CreateStlButton_Click; the handler name
        /// differs from the field name.
        /// </summary>
        private Button createMeshButton;   // 3D printing mesh creation
        /// <summary>
        /// One-line summary written only by UpdateAllStepStatus. It is created in
        /// BuildShankToolsGroup, so no status refresh may run before the layout is built.
        /// </summary>
        private Label stepStatusLabel;

        // ── Stone shape + single gem import ──────────────────────────
        private ComboBox gemShapeInput;
        /// <summary>
        /// Used only when the selected stone shape is Round; the other shapes read gemLengthInput
        /// and gemWidthInput instead.
        /// </summary>
        private NumericStepper gemDiameterInput;
        private NumericStepper gemLengthInput;
        private NumericStepper gemWidthInput;
        /// <summary>
        /// Container whose Content is swapped between the two sub-panels below by
        /// UpdateGemDimensionPanel, so only the inputs that fit the chosen shape are visible.
        /// </summary>
        private Panel _gemDimPanel;
        private StackLayout _gemDiameterSubPanel;
        private StackLayout _gemFancySubPanel;
        private Button placeGemButton;
        private Button interactiveBezelButton;   // interactive gem-driven bezel

        // ── Bezel settings ────────────────────────────────────────────
        private NumericStepper bezelWallInput;
        private NumericStepper bezelGapInput;
        /// <summary>
        /// While checked, the CheckedChanged handler set up in BuildStoneSettingToolsGroup keeps
        /// bezelHeightInput disabled.
        /// </summary>
        private CheckBox bezelAutoHeightCheck;
        private NumericStepper bezelHeightInput;
        private Button createBezelButton;

        // ── Prong settings ────────────────────────────────────────────
        private Button createProngsButton;
        /// <summary>
        /// Item 0 is "Basket" and item 1 is "Martini". CreateProngButton_Click chooses the builder
        /// by index, so the item order carries meaning.
        /// </summary>
        private ComboBox settingStyleDropDown;
        /// <summary>
        /// Holds the prong counts as text items, which CreateProngButton_Click turns into an int
        /// with int.Parse.
        /// </summary>
        private ComboBox prongCountInput;
        private NumericStepper prongDiameterInput;
        private NumericStepper prongHeightInput;

        /// <summary>
        /// Hands the bezel work to the _JK_CreateBezel command through the script runner, with echo
        /// off. The document check only skips the script when no document is open.
        /// </summary>
        private void BezelButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;
            RhinoApp.RunScript("_JK_CreateBezel", false);
        }

        /// <summary>
        /// Builds the swept shank from the rail and profiles already in the document; JewelKitLogic
        /// decides which of them it uses. On success the message goes to the command line and the
        /// status label is refreshed so the band count follows the new solid.
        /// </summary>
        private void CreateBandButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            // The record wraps only the logic call and is closed before any message box opens.
            // Everything the logic adds is therefore undone as one step, and no dialog runs while
            // the record is open.
            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Band");
            var result = JewelKitLogic.CreateSweptBandResult(doc);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
                UpdateAllStepStatus();
            }
            else
            {
                if (result.Success == false)
                {
                    MessageBox.Show(result.Message, "JewelKit");
                }
            }
        }

        /// <summary>
        /// Asks for one ring Brep and then one cutter Brep, in that order, and passes only their
        /// ids to JewelKitLogic.CutHole. Cancelling either prompt, or ending with anything other
        /// than exactly one object, returns before an undo record is opened, so nothing in the
        /// document changes.
        /// </summary>
        private void CutHoleButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            // Interactive selection: ring solid + cutter cylinder
            var getRing = new Rhino.Input.Custom.GetObject();
            getRing.SetCommandPrompt("Select ring solid to cut.");
            getRing.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            getRing.SubObjectSelect = false;
            // Pre-selection is turned off and unsuitable pre-selected objects are ignored, so an
            // object selected before the click is not taken as the ring without a pick.
            getRing.EnablePreSelect(false, true);
            if (getRing.Get() != Rhino.Input.GetResult.Object || getRing.ObjectCount != 1) return;
            var ringId = getRing.Object(0).ObjectId;

            var getCutter = new Rhino.Input.Custom.GetObject();
            getCutter.SetCommandPrompt("Select cutter cylinder.");
            getCutter.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            getCutter.SubObjectSelect = false;
            getCutter.EnablePreSelect(false, true);
            // The same checks apply to the cutter pick; the ring id from the first prompt is kept
            // only in a local, so leaving here discards it.
            if (getCutter.Get() != Rhino.Input.GetResult.Object || getCutter.ObjectCount != 1) return;
            var cutterId = getCutter.Object(0).ObjectId;

            var parameters = new CutHoleParameters
            {
                RingId = ringId,
                CutterId = cutterId
            };

            uint undoRecord = doc.BeginUndoRecord("JewelKit Cut Hole");
            var result = JewelKitLogic.CutHole(doc, parameters);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
            }
            else
            {
                if (result.Success == false)
                {
                    MessageBox.Show(result.Message, "JewelKit");
                }
            }
        }

        /// <summary>
        /// Creates a finger-hole cutter. The panel supplies only the default length from Constants,
        /// and JewelKitLogic.CreateCutter finds everything else. The status line is not refreshed
        /// because cutters are not counted by any step.
        /// </summary>
        private void CutterButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            var parameters = new CutterParameters
            {
                LengthMm = Constants.DefaultCutterLengthMm
            };

            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Cutter");
            var result = JewelKitLogic.CreateCutter(doc, parameters);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
            }
            else
            {
                if (result.Success == false)
                {
                    MessageBox.Show(result.Message, "JewelKit");
                }
            }
        }

        /// <summary>
        /// Creates the top shank profile from the panel's type, width and thickness, with IsBottom
        /// set to false. BandProfileValidator runs before the undo record opens, so a rejected
        /// input leaves no empty undo step. A failed logic call shows nothing in the panel; only
        /// success is reported.
        /// </summary>
        private void ProfileGenerateButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            // GetSelectedProfileType turns the combo's display text back into the enum, and
            // unmatched text becomes HalfRound.
            var profileParams = new BandProfileParameters
            {
                ProfileType = GetSelectedProfileType(profileTypeInput),
                WidthMm = widthInput.Value,
                ThicknessMm = thicknessInput.Value,
                IsBottom = false
            };

            var validation = BandProfileValidator.Validate(profileParams);
            if (validation.Success == false)
            {
                MessageBox.Show(validation.Message, "JewelKit");
                return;
            }

            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Profile");
            var result = JewelKitLogic.CreateBandProfile(doc, profileParams);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
                UpdateAllStepStatus();
            }
        }

        /// <summary>
        /// Follows the same path as ProfileGenerateButton_Click, but reads the three bottom
        /// controls and sets IsBottom to true. That flag is the only value besides the numbers that
        /// tells the logic which of the two profiles it is making.
        /// </summary>
        private void BottomProfileGenerateButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            var profileParams = new BandProfileParameters
            {
                ProfileType = GetSelectedProfileType(bottomProfileTypeInput),
                WidthMm = bottomWidthInput.Value,
                ThicknessMm = bottomThicknessInput.Value,
                IsBottom = true
            };

            var validation = BandProfileValidator.Validate(profileParams);
            if (validation.Success == false)
            {
                MessageBox.Show(validation.Message, "JewelKit");
                return;
            }

            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Bottom Profile");
            var result = JewelKitLogic.CreateBandProfile(doc, profileParams);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
                UpdateAllStepStatus();
            }
        }

        /// <summary>
        /// Turns the selected drop-down entry into a size key, finds its diameter in the active
        /// system's table, and asks JewelKitLogic for a ring rail with that diameter and the key as
        /// its name. On success the status line shows the new rail.
        /// </summary>
        private void SizeApplyButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            string selected = ringSizeInput.SelectedValue?.ToString();
            if (string.IsNullOrWhiteSpace(selected))
            {
                MessageBox.Show("Please select a ring size.");
                return;
            }

            // 「US 7 (17.35 mm)」などの文字列から「(」の手前までを切ってサイズ名を取得
            int parenIndex = selected.IndexOf("(");
            // Items are written by PopulateRingSizes as "key (diameter mm)". For example, "7
            // (17.35 mm)" has '(' at index 2 and gives the key "7". The test is > 0, so text that
            // starts with '(' is used whole and then fails the lookup below.
            string sizeKey = parenIndex > 0 ? selected.Substring(0, parenIndex).Trim() : selected.Trim();

            var currentTable = GetActiveRingSizeTable();
            // A key missing from the current table returns with no message and no undo record;
            // this can happen after the ring system changes between filling and reading.
            if (!currentTable.TryGetValue(sizeKey, out var diameter))
            {
                return;
            }

            var railParams = new RingRailParameters
            {
                DiameterMm = diameter,
                SizeName = sizeKey
            };

            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Rail");
            var result = JewelKitLogic.CreateRingRail(doc, railParams);
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
                UpdateAllStepStatus();
            }
        }

        /// <summary>
        /// Collects three values through command-line prompts, each pre-filled with a default from
        /// the panel, then asks JewelKitLogic for crest guides. Escape at any prompt returns before
        /// the undo record opens. Values go to the logic as typed, and a returned count of zero is
        /// reported to the user as a missing ring rail.
        /// </summary>
        private void SignetCrestButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            // thicknessInput cannot go below 0.5, so in practice the default is the current
            // thickness, for example 1.6; the 0.3 floor only applies if that minimum is lowered.
            double bottomOffset = Math.Max(0.3, thicknessInput.Value);
            if (RhinoGet.GetNumber("Bottom offset (mm) (0=ring bottom)", false, ref bottomOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }

            // Width times 1.4, but at least 10. For example, width 4 gives 5.6 and the prompt
            // offers 10, while width 8 gives 11.2.
            double crestWidth = Math.Max(widthInput.Value * 1.4, 10.0);
            if (RhinoGet.GetNumber("Crest width (mm) (shield width)", false, ref crestWidth) != Rhino.Commands.Result.Success)
            {
                return;
            }

            // Thickness times 2, but at least 3. For example, 1.6 gives 3.2, while 1.2 gives 2.4
            // and the prompt offers 3.
            double faceOffset = Math.Max(thicknessInput.Value * 2.0, 3.0);
            if (RhinoGet.GetNumber("Face offset (mm) (height above ring top)", false, ref faceOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }

            uint undoRecord = doc.BeginUndoRecord("JewelKit Signet Crest Guides");
            int count = JewelKitLogic.CreateSignetCrestGuides(doc, bottomOffset, crestWidth, faceOffset);
            doc.EndUndoRecord(undoRecord);
            if (count > 0)
            {
                doc.Views.Redraw();
            }
            else
            {
                MessageBox.Show("Failed to create signet crest guides. Create a ring rail first.", "JewelKit");
            }
        }

        /// <summary>
        /// Prompts for the oval signet guides in the order bottom offset, face width, face height,
        /// face offset, then calls JewelKitLogic.CreateSignetOvalGuides. The bottom offset is
        /// checked right after its prompt, so a zero or negative value stops the command before the
        /// face prompts. The three face values are checked together once all are entered.
        /// </summary>
        private void SignetBandButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            double bottomOffset = Math.Max(0.3, thicknessInput.Value);
            if (RhinoGet.GetNumber("Bottom offset (mm) (0=ring bottom)", false, ref bottomOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }
            if (bottomOffset <= 0.0)
            {
                MessageBox.Show("Bottom offset must be greater than zero.", "JewelKit");
                return;
            }

            // Width times 1.4, but at least 2. For example, width 4 gives 5.6, and the stepper
            // minimum of 1 gives 1.4, which the floor raises to 2.
            double faceWidth = Math.Max(widthInput.Value * 1.4, 2.0);
            if (RhinoGet.GetNumber("Face width (mm) (left-right)", false, ref faceWidth) != Rhino.Commands.Result.Success)
            {
                return;
            }
            // Width times 0.8, but at least 1.5. For example, width 4 gives 3.2, and any width
            // below 1.875 gives the 1.5 floor.
            double faceHeight = Math.Max(widthInput.Value * 0.8, 1.5);
            if (RhinoGet.GetNumber("Face height (mm) (front-back)", false, ref faceHeight) != Rhino.Commands.Result.Success)
            {
                return;
            }
            double faceOffset = Math.Max(thicknessInput.Value * 2.0, 3.0);
            if (RhinoGet.GetNumber("Face offset (mm) (height above ring top)", false, ref faceOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }

            // All three face values must be strictly positive before any geometry is made, so zero
            // cannot reach the guide builder.
            if (faceWidth <= 0.0 || faceHeight <= 0.0 || faceOffset <= 0.0)
            {
                MessageBox.Show("Face width, height and offset must be greater than zero.", "JewelKit");
                return;
            }

            uint undoRecord = doc.BeginUndoRecord("JewelKit Signet Oval Guides");
            int count = JewelKitLogic.CreateSignetOvalGuides(doc, bottomOffset, faceWidth, faceHeight, faceOffset);
            doc.EndUndoRecord(undoRecord);

            if (count > 0)
            {
                doc.Views.Redraw();
            }
            else
            {
                MessageBox.Show("Failed to create signet guides. Create a ring rail first.", "JewelKit");
            }
        }

        /// <summary>
        /// Same prompts and checks as the oval signet, plus a corner fillet radius for the
        /// rounded-rectangle face, then calls JewelKitLogic.CreateSignetRectGuides. Escape at any
        /// prompt returns before the undo record opens.
        /// </summary>
        private void SignetRectangleButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            double bottomOffset = Math.Max(0.3, thicknessInput.Value);
            if (RhinoGet.GetNumber("Bottom offset (mm) (0=ring bottom)", false, ref bottomOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }
            if (bottomOffset <= 0.0)
            {
                MessageBox.Show("Bottom offset must be greater than zero.", "JewelKit");
                return;
            }

            double faceWidth = Math.Max(widthInput.Value * 1.4, 2.0);
            if (RhinoGet.GetNumber("Face width (mm) (left-right)", false, ref faceWidth) != Rhino.Commands.Result.Success)
            {
                return;
            }
            double faceHeight = Math.Max(widthInput.Value * 0.8, 1.5);
            if (RhinoGet.GetNumber("Face height (mm) (front-back)", false, ref faceHeight) != Rhino.Commands.Result.Success)
            {
                return;
            }
            double faceOffset = Math.Max(thicknessInput.Value * 2.0, 3.0);
            if (RhinoGet.GetNumber("Face offset (mm) (height above ring top)", false, ref faceOffset) != Rhino.Commands.Result.Success)
            {
                return;
            }
            if (faceWidth <= 0.0 || faceHeight <= 0.0 || faceOffset <= 0.0)
            {
                MessageBox.Show("Face width, height and offset must be greater than zero.", "JewelKit");
                return;
            }

            double filletRadius = Constants.DefaultFilletMm;
            if (RhinoGet.GetNumber("Corner fillet (mm) (rounded corners)", false, ref filletRadius) != Rhino.Commands.Result.Success)
            {
                return;
            }
            // A negative fillet is clamped to zero rather than rejected, which gives sharp
            // corners. Fillets that are too large are left for the logic to handle.
            if (filletRadius < 0.0)
            {
                filletRadius = 0.0;
            }

            uint undoRecord = doc.BeginUndoRecord("JewelKit Signet Rect Guides");
            int count = JewelKitLogic.CreateSignetRectGuides(doc, bottomOffset, faceWidth, faceHeight, faceOffset, filletRadius);
            doc.EndUndoRecord(undoRecord);

            if (count > 0)
            {
                doc.Views.Redraw();
            }
            else
            {
                MessageBox.Show("Failed to create signet rectangle guides. Create a ring rail first.", "JewelKit");
            }
        }

        /// <summary>
        /// Returns a closed rectangle centred on the plane origin, with sizes given in millimetres
        /// and converted to model units, and its corners rounded by Curve.CreateFilletCornersCurve.
        /// If the rounding fails or the radius is within tolerance, it returns the sharp rectangle,
        /// so callers always get a closed curve.
        /// </summary>
        private Rhino.Geometry.Curve CreateRoundedRectangleCurve(RhinoDoc doc, Rhino.Geometry.Plane plane, double widthMm, double heightMm, double filletMm)
        {
            // UnitScale gives the factor from millimetres to the model's unit. In a centimetre
            // model it is 0.1, so a 10 mm width becomes 1.0.
            double mu = Rhino.RhinoMath.UnitScale(Rhino.UnitSystem.Millimeters, doc.ModelUnitSystem);

            double w = widthMm * mu;
            double h = heightMm * mu;
            double r = filletMm * mu;

            // The radius is capped just under half the shorter side, so the two fillets on that
            // side cannot meet or overlap. For example, in mm with width 10, height 6, fillet 4
            // and tolerance 0.001, maxR is 2.999 and r becomes 2.999.
            double maxR = 0.5 * Math.Min(w, h) - doc.ModelAbsoluteTolerance;
            // Sides shorter than two tolerances would make the cap negative; zero then sends the
            // code down the sharp-corner path below.
            if (maxR < 0.0) maxR = 0.0;
            if (r > maxR) r = maxR;

            double halfW = 0.5 * w;
            double halfH = 0.5 * h;

            // Rectangle in the given plane: X along plane.XAxis, Y along plane.YAxis
            Rhino.Geometry.Point3d p1 = plane.PointAt(-halfW, -halfH);
            Rhino.Geometry.Point3d p2 = plane.PointAt(+halfW, -halfH);
            Rhino.Geometry.Point3d p3 = plane.PointAt(+halfW, +halfH);
            Rhino.Geometry.Point3d p4 = plane.PointAt(-halfW, +halfH);

            var poly = new Rhino.Geometry.Polyline(new Rhino.Geometry.Point3d[] { p1, p2, p3, p4, p1 });
            var sharpCurve = poly.ToNurbsCurve();
            sharpCurve.MakeClosed(doc.ModelAbsoluteTolerance);

            // A radius at or below model tolerance would make fillets smaller than the document
            // can resolve, so the sharp curve is returned. This also covers a zero fillet and the
            // clamped case above.
            if (r <= doc.ModelAbsoluteTolerance)
            {
                return sharpCurve;
            }

            double tol = doc.ModelAbsoluteTolerance;
            double angleTol = doc.ModelAngleToleranceRadians;

            Rhino.Geometry.Curve rounded = Rhino.Geometry.Curve.CreateFilletCornersCurve(
                sharpCurve, r, tol, angleTol);

            // CreateFilletCornersCurve may return null or an invalid curve; the sharp rectangle is
            // the fallback so the caller still gets usable geometry.
            if (rounded != null && rounded.IsValid)
            {
                rounded.MakeClosed(tol);
                return rounded;
            }

            return sharpCurve;
        }

        /// <summary>
        /// Builds the signet solid from the guide curves already in the document. All the work is
        /// in JewelKitLogic.CreateSignetSolid, which returns how many solids it made; zero is
        /// treated as missing guides.
        /// </summary>
        private void SignetSolidButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            uint undoRecord = doc.BeginUndoRecord("JewelKit Signet Solid");
            int count = JewelKitLogic.CreateSignetSolid(doc);
            doc.EndUndoRecord(undoRecord);

            if (count > 0)
            {
                RhinoApp.WriteLine($"JewelKit: Created {count} signet solid(s) from current guides.");
                doc.Views.Redraw();
            }
            else
            {
                MessageBox.Show("Failed to create signet solid.\nCreate signet guides first with the Signet buttons.", "JewelKit");
            }
        }

        /// <summary>
        /// Converts one or more picked Breps or meshes, with group members included, into print
        /// meshes. It makes one JewelKitLogic.CreatePrintMesh call per object with the default
        /// offset, all inside a single undo record. Failed objects are only left out of the count,
        /// and the final message reports how many succeeded.
        /// </summary>
        private void CreateStlButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                RhinoApp.WriteLine("JewelKit: No active document.");

                return;
            }

            // Zero means no record is open yet. The catch block relies on this to close the record
            // only when BeginUndoRecord has already run.
            uint undoRecord = 0;
            try
            {
                // Prompt user to select rings to convert to mesh
                var go = new Rhino.Input.Custom.GetObject();
                go.SetCommandPrompt("Select the rings to convert to mesh");
                go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Mesh;
                go.SubObjectSelect = false;
                go.EnablePreSelect(false, true);
                // Objects already selected are kept when more are picked, and GroupSelect picks
                // whole groups, so a grouped ring is added as all its members.
                go.DeselectAllBeforePostSelect = false;
                go.GroupSelect = true;

                // At least one object and no upper limit, since a maximum of 0 means unlimited.
                var selectResult = go.GetMultiple(1, 0);

                if (selectResult == Rhino.Input.GetResult.Cancel)
                {
                    RhinoApp.WriteLine("JewelKit: Cancelled by user.");
                    return;
                }

                if (selectResult != Rhino.Input.GetResult.Object || go.ObjectCount == 0)
                {
                    RhinoApp.WriteLine("JewelKit: No objects selected.");

                    return;
                }

                undoRecord = doc.BeginUndoRecord("JewelKit Create Mesh");
                int createdCount = 0;

                for (int i = 0; i < go.ObjectCount; i++)
                {
                    // A null object reference turns into Guid.Empty and is skipped, so one bad
                    // entry does not stop the loop.
                    var selectedId = go.Object(i)?.ObjectId ?? Guid.Empty;
                    if (selectedId == Guid.Empty)
                        continue;

                    var parameters = new PrintMeshParameters
                    {
                        SourceObjectId = selectedId,
                        OffsetMm = Constants.DefaultMeshOffsetMm
                    };

                    var result = JewelKitLogic.CreatePrintMesh(doc, parameters);

                    if (result.Success)
                    {
                        createdCount++;
                    }
                }

                // The record closes after the loop; an exception from the logic closes it in the
                // catch.
                doc.EndUndoRecord(undoRecord);

                if (createdCount > 0)
                {
                    doc.Views.Redraw();
                    MessageBox.Show($"Successfully created {createdCount} mesh(es) for 3D printing.", "JewelKit");
                }
                else
                {
                    MessageBox.Show("No meshes were created. Please check the selected objects.", "JewelKit");
                }
            }
            catch (Exception ex)
            {
                if (undoRecord != 0) doc.EndUndoRecord(undoRecord);
                RhinoApp.WriteLine($"JewelKit: Mesh export error - {ex.Message}");
                MessageBox.Show($"An error occurred: {ex.Message}", "JewelKit - Error");
            }
        }

        /// <summary>
        /// Places one gem at the world origin. Round stones use the single-diameter ImportGem
        /// overload, and every other shape passes width then length from the fancy inputs. Each
        /// branch opens and closes its own undo record around the import only. On success the
        /// status line is refreshed; on failure a warning box shows the logic's message.
        /// </summary>
        private void PlaceGemButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            var shape = GetSelectedStoneShape(gemShapeInput);

            OperationResult<Guid> result;
            if (shape == StoneShape.Round)
            {
                var dia = gemDiameterInput.Value;
                uint undo = doc.BeginUndoRecord("JewelKit Place Gem");
                result = JewelKitLogic.ImportGem(doc, shape, dia, Point3d.Origin);
                doc.EndUndoRecord(undo);
            }
            else
            {
                var len = gemLengthInput.Value;
                var wid = gemWidthInput.Value;
                uint undo = doc.BeginUndoRecord("JewelKit Place Gem");
                // The overload takes width before length, so the width stepper (X axis) is passed
                // first and the length stepper (Y axis) second.
                result = JewelKitLogic.ImportGem(doc, shape, wid, len, Point3d.Origin);
                doc.EndUndoRecord(undo);
            }

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
                UpdateAllStepStatus();
            }
            else
            {
                MessageBox.Show(result.Message, "Gem Import Failed", MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Runs the same bezel command as BezelButton_Click, with no document check, and then
        /// refreshes the status line once the script call returns.
        /// </summary>
        private void CreateBezelButton_Click(object sender, EventArgs e)
        {
            RhinoApp.RunScript("_JK_CreateBezel", false);
            UpdateAllStepStatus();
        }

        // ──────────────────────────────────────────────────────────────
        // Find any gem object: selected objects first, then all on JK_Gems layer
        // ──────────────────────────────────────────────────────────────
        private static Guid FindGemObject(RhinoDoc doc)
        {
            // 1) Check currently selected objects first
            foreach (var obj in doc.Objects.GetSelectedObjects(false, false))
            {
                // The first selected object tagged as a gem wins, so selecting a gem before
                // clicking picks it over any others on the gem layer.
                if (ObjectMetadata.IsType(obj, "Gem"))
                    return obj.Id;
            }

            // 2) Look for any gem on JK_Gems layer
            var layer = doc.Objects.FindByLayer("JK_Gems");
            if (layer == null || layer.Length == 0) return Guid.Empty;

            var gems = layer.Where(o => ObjectMetadata.IsType(o, "Gem")).ToArray();
            // With one or more tagged gems on the layer, the last entry of the array that
            // FindByLayer returned is used; which gem that is depends on that array's order.
            if (gems.Length == 1) return gems[0].Id;
            if (gems.Length > 1) return gems[gems.Length - 1].Id; // most recent
            return Guid.Empty;
        }

        /// <summary>
        /// Maps the combo's display text back to a StoneShape. A null combo, no selection or text
        /// that FromDisplayString does not know all give Round. Items must be built from
        /// ToDisplayString for the round trip to work.
        /// </summary>
        private static StoneShape GetSelectedStoneShape(ComboBox combo)
        {
            if (combo == null || combo.SelectedIndex < 0)
                return StoneShape.Round;

            var display = combo.Items[combo.SelectedIndex].Text;
            return StoneShapeExtensions.FromDisplayString(display) ?? StoneShape.Round;
        }
        /// <summary>
        /// Reads the gem's shape from its "JK_Params" user string, a comma-separated list of
        /// key=value pairs. For example, "A=1, Shape=Pear" splits into "A=1" and " Shape=Pear", the
        /// second trims and matches, and "Pear" goes to FromDisplayString. It returns null when the
        /// object is missing, the string is empty, there is no Shape key, or the value is not
        /// recognised.
        /// </summary>
        private static StoneShape? ReadGemShape(RhinoDoc doc, Guid gemId)
        {
            var obj = doc.Objects.FindId(gemId);
            if (obj == null) return null;
            var data = obj.Attributes.GetUserString("JK_Params");
            if (string.IsNullOrEmpty(data)) return null;

            // Parse Shape=X from key=value pairs
            var pairs = data.Split(',');
            foreach (var pair in pairs)
            {
                var trimmed = pair.Trim();
                // The key test ignores case and the first Shape pair found wins; any later Shape
                // pairs are ignored.
                if (trimmed.StartsWith("Shape=", StringComparison.OrdinalIgnoreCase))
                {
                    var shapeStr = trimmed.Substring("Shape=".Length).Trim();
                    return StoneShapeExtensions.FromDisplayString(shapeStr);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a gem (a selected one first), reads its shape from metadata with Round as the
        /// fallback, and builds prong parameters from the panel. JewelKitLogic only returns
        /// geometry; this handler adds each piece as a Brep on the prong layer and stamps its
        /// metadata. One undo record covers both the logic call and every add, so the whole setting
        /// is undone as one step.
        /// </summary>
        private void CreateProngButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            var gemId = FindGemObject(doc);
            if (gemId == Guid.Empty)
            {
                MessageBox.Show("No gem found. Place a gem first.", "JewelKit");
                return;
            }

            var parameters = new ProngParameters
            {
                GemId = gemId,
                Shape = ReadGemShape(doc, gemId) ?? StoneShape.Round,
                ProngCount = int.Parse(prongCountInput.Items[prongCountInput.SelectedIndex].Text),
                ProngDiameterMm = prongDiameterInput.Value,
                ProngHeightMm = prongHeightInput.Value
            };

            uint undoRecord = doc.BeginUndoRecord("JewelKit Create Prongs");
            // Index 1 is "Martini". That builder also receives the gem's accurate world bounding
            // box, while the basket builder works only from the parameters.
            var result = settingStyleDropDown.SelectedIndex == 1
                ? JewelKitLogic.BuildMartiniSetting(doc, doc.Objects.FindId(gemId).Geometry.GetBoundingBox(true), parameters)
                : JewelKitLogic.CreateProngs(doc, parameters);
            if (result.Success)
            {
                int layer = EnsureLayer(doc, Constants.Prongs);
                foreach (var item in result.Value)
                {
                    // The item index picks the name: 0 gives the girdle rail name, -1 the base
                    // rail name, and any other value appends the index to the prong prefix, so
                    // index 3 gives ProngPrefix + "3".
                    string name = item.Index == 0 ? Constants.ProngGirdleRailName
                        : item.Index == -1 ? Constants.ProngBaseRailName
                        : Constants.ProngPrefix + item.Index;
                    var id = doc.Objects.AddBrep(item.Geometry, new ObjectAttributes { LayerIndex = layer, Name = name });
                    ObjectMetadata.Stamp(doc, id, ObjectMetadata.TypeProngs, item.Metadata);
                }
            }
            // Closed only after the adds, so the objects added here join the same undo step as the
            // logic call.
            doc.EndUndoRecord(undoRecord);

            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
                doc.Views.Redraw();
            }
            else
            {
                MessageBox.Show(result.Message, "JewelKit");
            }
        }

        /// <summary>
        /// Runs a four-part manufacturing checklist on objects the user picks. Part 1 is the
        /// automated pre-print check, which can add a reference solid and a text dot to the
        /// document. Parts 2–4 are yes/no prompts whose "No" answers are collected into
        /// failedItems. A thickness warning from part 1 ends the command after showing it, and
        /// escape at any prompt ends it without a summary. Otherwise the results are printed to the
        /// command line.
        /// </summary>
        private void WearCheckButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
                return;

            RhinoApp.WriteLine("JewelKit: Starting manufacturing checklist...");

            // ── CHECK 0: Object Selection ──
            // Present object selection window (multi-select with groups)
            var getObj = new Rhino.Input.Custom.GetObject();
            getObj.SetCommandPrompt("Select objects to analyse before proceeding with the checklist");
            getObj.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            getObj.GroupSelect = true;
            getObj.SubObjectSelect = false;
            // At least one object with no upper limit. Unlike the mesh picker, pre-selection is
            // left at its defaults here, and the outcome is read through CommandResult below.
            getObj.GetMultiple(1, 0);  // At least 1 object

            if (getObj.CommandResult() != Rhino.Commands.Result.Success || getObj.ObjectCount == 0)
            {
                RhinoApp.WriteLine("JewelKit: No objects selected. Checklist cancelled.");
                return;
            }

            // Collect all selected RhinoObjects into a list
            var selectedObjs = new List<Rhino.DocObjects.RhinoObject>(getObj.ObjectCount);
            for (int i = 0; i < getObj.ObjectCount; i++)
                selectedObjs.Add(getObj.Object(i).Object());

            // Run pre-print check with selected objects
            var preCheckResult = JewelKitLogic.RunPrePrintCheck(doc, selectedObjs);

            if (!preCheckResult.Success)
            {
                RhinoApp.WriteLine($"JewelKit: Pre-print check failed - {preCheckResult.Message}");
                return;
            }

            // The tuple carries the reference solid, its label dot and the dimensional check
            // message, in that order.
            var refBrep = preCheckResult.Value.Item1;
            var refDot = preCheckResult.Value.Item2;
            var checkMsg = preCheckResult.Value.Item3;

            // Add reference solid and tag
            if (refBrep != null && refBrep.IsValid)
            {
                // One attribute set serves both the solid and the dot, so they share the name and
                // the dark orange object colour and can be found together by name.
                var attrs = new Rhino.DocObjects.ObjectAttributes
                {
                    Name = "PrePrint_Reference_Tool",
                    ObjectColor = System.Drawing.Color.DarkOrange,
                    ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject
                };

                // Add the solid
                doc.Objects.AddBrep(refBrep, attrs);

                // Add the text dot with same attributes
                if (refDot != null)
                    doc.Objects.AddTextDot(refDot, attrs);

                doc.Views.Redraw();
            }

            // CHECK 1: Dimensional validation - abort if a thickness warning was reported
            if (checkMsg != null && checkMsg.Contains("WARNING"))
            {
                Rhino.UI.Dialogs.ShowMessage(checkMsg, "Advisory: Thickness Deficiency");
                RhinoApp.WriteLine("JewelKit: Command aborted due to insufficient thickness. Correct the model and try again.");
                return;
            }

            // Also show successful dimension check in dialog
            Rhino.UI.Dialogs.ShowMessage(checkMsg, "Pre-Print Check: Passed");

            var failedItems = new List<string>();

            // CHECK 2: Holes existence and diameter
            bool hasHoles = false;
            // GetBool shows "No" for false and "Yes" for true, starting from false. Cancelling
            // returns before the summary, so no partial results are printed.
            if (RhinoGet.GetBool("Checklist 2/4: Does your model have holes or openings?", false, "No", "Yes", ref hasHoles) != Rhino.Commands.Result.Success)
            {
                RhinoApp.WriteLine("JewelKit: Checklist cancelled.");
                return;
            }

            bool holeDiameterChecked = false;
            // The diameter question is asked only when holes were confirmed. Otherwise
            // holeDiameterChecked stays false, but it is not counted as a failed item.
            if (hasHoles)
            {
                // If holes exist, ask about diameter check
                if (RhinoGet.GetBool("Checklist 2b/4: Did you check hole diameters?", false, "No", "Yes", ref holeDiameterChecked) != Rhino.Commands.Result.Success)
                {
                    RhinoApp.WriteLine("JewelKit: Checklist cancelled.");
                    return;
                }
                if (!holeDiameterChecked)
                {
                    failedItems.Add("Hole diameters not checked");
                }
            }

            // CHECK 3: Sharp edges on finger contact surface
            bool sharpEdgesCheckedOk = false;
            if (RhinoGet.GetBool("Checklist 3/4: Did you check for sharp edges that could be uncomfortable?", false, "No", "Yes", ref sharpEdgesCheckedOk) != Rhino.Commands.Result.Success)
            {
                RhinoApp.WriteLine("JewelKit: Checklist cancelled.");
                return;
            }
            if (!sharpEdgesCheckedOk)
            {
                failedItems.Add("Sharp edges not checked");
            }

            // CHECK 4: Wearability/comfort after 3D printing and casting
            bool wearabilityOk = false;
            if (RhinoGet.GetBool("Checklist 4/4: After 3D printing + casting, is wearability/comfort ensured?", false, "No", "Yes", ref wearabilityOk) != Rhino.Commands.Result.Success)
            {
                RhinoApp.WriteLine("JewelKit: Checklist cancelled.");
                return;
            }

            if (!wearabilityOk)
            {
                failedItems.Add("Wearability not confirmed");
            }

            // ── RESULT SUMMARY ──
            RhinoApp.WriteLine("-----------------------------------------");
            RhinoApp.WriteLine("JewelKit: Manufacturing Checklist Results");
            RhinoApp.WriteLine("-----------------------------------------");

            // Check 1 result (already validated before reaching here)
            RhinoApp.WriteLine($" 1. Automated Dimensional Check: COMPLETED (See Reference Block)");

            // Check 2 result
            if (hasHoles)
            {
                RhinoApp.WriteLine($" 2. Holes exist: YES, Diameters checked: {(holeDiameterChecked ? "YES" : "NO")}");
            }
            else
            {
                RhinoApp.WriteLine($" 2. Holes exist: NO (skipped diameter check)");
            }

            // Check 3 result
            RhinoApp.WriteLine($" 3. Sharp edges checked: {(sharpEdgesCheckedOk ? "YES" : "NO")}");

            // Check 4 result
            RhinoApp.WriteLine($" 4. Wearability confirmed: {(wearabilityOk ? "YES" : "NO")}");

            RhinoApp.WriteLine("-----------------------------------------");

            // Summary message
            if (failedItems.Count == 0)
            {
                RhinoApp.WriteLine("JewelKit: Checklist complete - All items confirmed!");
            }
            else
            {
                RhinoApp.WriteLine($"JewelKit: {failedItems.Count} item(s) need attention:");
                foreach (var item in failedItems)
                {
                    RhinoApp.WriteLine($"   - {item}");
                }
                RhinoApp.WriteLine("Please review before manufacturing.");
            }
        }

        /// <summary>
        /// Gets a metal from a modal dialog, maps it to a display name and a density, then asks for
        /// one Brep or mesh and passes the id, name and density to JewelKitLogic.CalculateWeight.
        /// The weight itself is worked out by the logic; the panel only prints its message or shows
        /// its error.
        /// </summary>
        private void WeightButton_Click(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            // Ask user to pick material using a dropdown dialog
            var dlg = new WeightMaterialDialog();
            var selected = dlg.ShowModal(RhinoEtoApp.MainWindow);
            // ShowModal returns the dialog's Result, which is null after Cancel or when the window
            // is closed.
            if (selected == null) return; // cancelled
            var material = selected.Value;

            // Map to density table
            double density;
            string matName;
            // The cases follow the same WeightMaterial values that the dialog's drop-down indices
            // map to. The numbers go on as DensityGPerCm3, and an unmapped value returns without
            // measuring.
            switch (material)
            {
                case WeightMaterial.Silver925:
                    matName = "925 S/S"; density = 10.3; break;
                case WeightMaterial.Gold9ctYG:
                    matName = "9ct YG"; density = 11.2; break;
                case WeightMaterial.Gold9ctRG:
                    matName = "9ct RG"; density = 11.1; break;
                case WeightMaterial.Gold9ctWG:
                    matName = "9ct WG"; density = 12.3; break;
                case WeightMaterial.Gold18ctYG:
                    matName = "18ct YG"; density = 15.6; break;
                case WeightMaterial.Gold18ctRG:
                    matName = "18ct RG"; density = 15.3; break;
                case WeightMaterial.Gold18ctWG:
                    matName = "18ct WG"; density = 14.9; break;
                case WeightMaterial.Gold24ctFine:
                    matName = "24ct Fine Gold"; density = 19.32; break;
                case WeightMaterial.Platinum950:
                    matName = "Platinum 950"; density = 20.7; break;
                default:
                    return;
            }

            // Select a solid object
            var getObj = new Rhino.Input.Custom.GetObject();
            getObj.SetCommandPrompt("Select solid to measure weight.");
            getObj.GeometryFilter = Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Mesh;
            getObj.SubObjectSelect = false;
            // Unlike the other pickers, pre-selection is allowed here, so one object selected
            // before the click is measured without another prompt.
            getObj.EnablePreSelect(true, true);
            getObj.DeselectAllBeforePostSelect = false;
            if (getObj.Get() != Rhino.Input.GetResult.Object || getObj.ObjectCount != 1)
                return;

            Guid id = getObj.Object(0).ObjectId;

            var measuredObj = doc.Objects.FindId(id);
            if (measuredObj != null)
            {
                // Selects the measured object and redraws, so the user can see which object the
                // printed weight belongs to.
                measuredObj.Select(true);
            }

            doc.Views.Redraw();

            var param = new WeightCalculationParameters
            {
                ObjectId = id,
                MaterialName = matName,
                DensityGPerCm3 = density
            };

            var result = JewelKitLogic.CalculateWeight(doc, param);
            if (result.Success)
            {
                RhinoApp.WriteLine(result.Message);
            }
            else
            {
                MessageBox.Show(result.Message, "JewelKit");
            }
        }

        /// <summary>
        /// The order matters: BuildLayout assigns the controls, including stepStatusLabel, which
        /// UpdateAllStepStatus writes to. The events are subscribed before the first status update,
        /// so an object added later is not missed.
        /// </summary>
        public JewelKitPanelControl()
        {
            BuildLayout();
            SubscribeDocumentEvents();
            UpdateAllStepStatus();
        }

        /// <summary>
        /// The document events are static, so their delegates keep this panel reachable until they
        /// are removed. Removing them when disposing lets the control be collected and stops
        /// updates to a disposed label.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeDocumentEvents();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// These static events fire for objects in any open document, not only the active one. The
        /// handler filters by layer name.
        /// </summary>
        private void SubscribeDocumentEvents()
        {
            RhinoDoc.AddRhinoObject += OnDocumentObjectChanged;
            RhinoDoc.DeleteRhinoObject += OnDocumentObjectChanged;
            RhinoDoc.UndeleteRhinoObject += OnDocumentObjectChanged;
        }

        private void UnsubscribeDocumentEvents()
        {
            RhinoDoc.AddRhinoObject -= OnDocumentObjectChanged;
            RhinoDoc.DeleteRhinoObject -= OnDocumentObjectChanged;
            RhinoDoc.UndeleteRhinoObject -= OnDocumentObjectChanged;
        }

        // Refresh step status when rails, profiles or bands change
        private void OnDocumentObjectChanged(object sender, RhinoObjectEventArgs e)
        {
            if (e.TheObject == null) return;

            int layerIndex = e.TheObject.Attributes.LayerIndex;
            // The layer is resolved in the object's own document, which may not be the active one.
            string layerName = layerIndex >= 0 ? e.TheObject.Document?.Layers[layerIndex]?.Name : null;
            if (layerName == "JK_RingRails" || layerName == "JK_Profiles" || layerName == "JK_Bands")
            {
                // The refresh is queued on the UI thread instead of running inside the document
                // event. Each matching event queues one refresh, and the refresh reads the active
                // document when it runs.
                Eto.Forms.Application.Instance.AsyncInvoke(() => UpdateAllStepStatus());
            }
        }

        /// <summary>
        /// Opens the manual address through the shell so the system's default browser handles it.
        /// Any failure to start the process is written to the command line instead of being thrown
        /// out of the click handler.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://docs.example/JewelKit-Manual",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"JewelKit: Failed to open manual - {ex.Message}");
            }
        }

        /// <summary>
        /// Sweeps a closed planar profile along a full-circle rail and returns the first result
        /// that is, or becomes after capping, a closed solid. It returns null for a null document
        /// or profile, a profile that is open or not planar, or a sweep with no solid result.
        /// Circle is a struct, so the rail needs no null check.
        /// </summary>
        private Brep BuildBandBrep(RhinoDoc doc, Circle railCircle, Curve profileCurve)
        {
            if (doc == null || profileCurve == null)
            {
                return null;
            }

            double tol = doc.ModelAbsoluteTolerance;

            // Ensure circle is closed curve (as Curve)
            Curve railCurve = new ArcCurve(railCircle);

            // Duplicate profile so original is not affected
            Curve profileDup = profileCurve.DuplicateCurve();
            if (profileDup == null || !profileDup.IsClosed || !profileDup.IsPlanar())
            {
                RhinoApp.WriteLine("JewelKit: Profile curve must be closed & planar.");
                return null;
            }

            // Sweep1 along the closed rail
            var breps = Brep.CreateFromSweep(railCurve, profileDup, true, tol);

            if (breps != null && breps.Length > 0)
            {
                foreach (var b in breps)
                {
                    if (b == null) continue;
                    Brep c = b;

                    if (!c.IsSolid)
                    {
                        // CapPlanarHoles can return null; the null check below moves on to the
                        // next Brep instead of throwing.
                        c = c.CapPlanarHoles(tol);
                    }

                    if (c != null && c.IsSolid)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the index of a layer looked up by full path, or adds a new layer with that name
        /// and returns its index. The -1 argument is the value FindByFullPath returns when nothing
        /// is found, which makes the idx &gt;= 0 test work.
        /// </summary>
        private int EnsureLayer(RhinoDoc doc, string name)
        {
            int idx = doc.Layers.FindByFullPath(name, -1);
            if (idx >= 0) return idx;

            Layer layer = new Layer { Name = name };
            return doc.Layers.Add(layer);
        }

        /// <summary>
        /// Adds five guide curves to the JK_SignetGuides layer: a circle wallThickness larger than
        /// the rail, a smaller circle moved half a wall along the plane's -Y, an ellipse lifted by
        /// `lift` along +Y in a plane parallel to the rail's, and two lines joining them. For
        /// example, a rail radius of 8.5 with a 1.6 wall gives an outer circle of 10.1.
        /// </summary>
        private void CreateSignetGuideCurves(RhinoDoc doc, Circle railCircle, double wallThickness, double faceWidth, double faceHeight, double lift, double smallRadius)
        {
            double tol = doc.ModelAbsoluteTolerance;

            int layer = EnsureLayer(doc, "JK_SignetGuides");
            var attr = new ObjectAttributes { LayerIndex = layer };

            Plane railPlane = railCircle.Plane;

            Circle outerBottomCircle = new Circle(railPlane, railCircle.Center, railCircle.Radius + wallThickness);
            doc.Objects.AddCircle(outerBottomCircle, attr);

            Point3d smallCenter = railCircle.Center - railPlane.YAxis * (wallThickness * 0.5);
            Circle innerBottomCircle = new Circle(railPlane, smallCenter, smallRadius);
            doc.Objects.AddCircle(innerBottomCircle, attr);

            Point3d topCenter = railCircle.Center + railPlane.YAxis * lift;
            Plane topPlane = new Plane(topCenter, railPlane.XAxis, railPlane.YAxis);
            var topEllipse = new Ellipse(topPlane, faceWidth * 0.5, faceHeight * 0.5);
            Curve topCurve = topEllipse.ToNurbsCurve();
            doc.Objects.AddCurve(topCurve, attr);

            double theta1 = 0.5 * Math.PI;
            double theta2 = -0.5 * Math.PI;

            // Circle angles start at the plane's X axis, so π/2 is the +Y point and -π/2 the -Y
            // point of the outer circle.
            var bottomPoint1 = outerBottomCircle.PointAt(theta1);
            var bottomPoint2 = outerBottomCircle.PointAt(theta2);

            Point3d topPoint1, topPoint2;
            {
                Plane localPlane = topPlane;
                // topPoint1 is the ellipse's -X end and topPoint2 its +X end. So railCurve1 runs
                // from the +Y bottom point to the -X top end, and railCurve2 from the -Y bottom
                // point to the +X top end.
                topPoint1 = localPlane.PointAt(-faceWidth * 0.5, 0.0);
                topPoint2 = localPlane.PointAt(faceWidth * 0.5, 0.0);
            }

            var railCurve1 = new LineCurve(bottomPoint1, topPoint1);
            var railCurve2 = new LineCurve(bottomPoint2, topPoint2);

            doc.Objects.AddCurve(railCurve1, attr);
            doc.Objects.AddCurve(railCurve2, attr);

            RhinoApp.WriteLine("JewelKit: Signet guide curves created — outer bottom circle, small bottom circle,\ntop ellipse, and left/right rail curves.");
        }

        private Curve CreateProfileByType(ProfileType type, Plane plane, double width, double thickness)
        {
            // Chooses a profile builder by type. Rectangles get 0.2 fillets. The soft knife edge
            // is rescaled afterwards because its rounded peak sits below the full thickness. Any
            // other type falls through to the half-round profile.
            return type switch
            {
                ProfileType.Rectangle => FilletAllCorners(CreateRectangleProfile(plane, width, thickness), 0.2),
                ProfileType.KnifeEdge => AdjustProfileThickness(plane, CreateKnifeEdgeProfileSoft(plane, width, thickness), thickness), // use soft knife edge to avoid hard sharp edges
                _ => CreateHalfRoundProfileSimple(plane, width, thickness)
            };
        }

        /// <summary>
        /// Builds a closed rectangle whose bottom edge lies on the plane's X axis, centred on the
        /// origin, and rises by `thickness` along +Y.
        /// </summary>
        private Curve CreateRectangleProfile(Plane plane, double width, double thickness)
        {
            double halfWidth = width * 0.5;
            Point3d p1 = plane.PointAt(-halfWidth, 0.0);
            Point3d p2 = plane.PointAt(+halfWidth, 0.0);
            Point3d p3 = plane.PointAt(+halfWidth, thickness);
            Point3d p4 = plane.PointAt(-halfWidth, thickness);

            var poly = new Polyline(new[] { p1, p2, p3, p4, p1 });
            return poly.ToNurbsCurve();
        }

        /// <summary>
        /// Builds a closed curve from a straight base along the plane X axis plus an arc through
        /// the two base corners and the top centre. With width 4 and thickness 2 the arc is a
        /// semicircle of radius 2. A thinner profile gives a flatter arc and a thicker one gives
        /// more than half a circle.
        /// </summary>
        private Curve CreateHalfRoundProfileSimple(Plane plane, double width, double thickness)
        {
            double halfWidth = width * 0.5;

            Point3d leftBottom = plane.PointAt(-halfWidth, 0.0);
            Point3d rightBottom = plane.PointAt(+halfWidth, 0.0);
            Point3d topCenter = plane.PointAt(0.0, thickness);

            var arc = new ArcCurve(new Arc(rightBottom, topCenter, leftBottom));
            var line = new Line(leftBottom, rightBottom);
            var pc = new PolyCurve();
            pc.Append(new LineCurve(line));
            pc.Append(arc);
            // The line runs left to right and the arc right to left, so the pieces already join
            // end to end. MakeClosed only closes any gap of up to 0.01.
            pc.MakeClosed(0.01);
            return pc.ToNurbsCurve();
        }

        /// <summary>
        /// Builds an isosceles triangle over the base and replaces its peak with an arc of radius
        /// 0.1, giving a base line, two sloped sides and the rounded tip. It falls back to the
        /// sharp triangle whenever the rounding geometry cannot be built.
        /// </summary>
        private Curve CreateKnifeEdgeProfileSoft(Plane plane, double width, double thickness)
        {
            double halfWidth = width * 0.5;
            const double bevel = 0.1; // fixed rounding radius at the peak

            Point3d leftBottom = plane.PointAt(-halfWidth, 0.0);
            Point3d rightBottom = plane.PointAt(+halfWidth, 0.0);
            Point3d peak = plane.PointAt(0.0, thickness);

            // If thickness too small, fallback to sharp polyline to avoid division by zero
            Vector3d vLeft = leftBottom - peak;
            Vector3d vRight = rightBottom - peak;
            if (!vLeft.Unitize() || !vRight.Unitize())
            {
                var poly0 = new Polyline(new[] { leftBottom, peak, rightBottom, leftBottom });
                var nurbs0 = poly0.ToNurbsCurve();
                nurbs0.MakeClosed(0.01);
                return nurbs0;
            }

            // VectorAngle returns the full apex angle between the two unit sides; the fallback
            // below turns the peak into a sharp corner when that angle is under one degree.
            double apexAngle = Vector3d.VectorAngle(vLeft, vRight);
            if (apexAngle < RhinoMath.ToRadians(1.0))
            {
                var poly0 = new Polyline(new[] { leftBottom, peak, rightBottom, leftBottom });
                var nurbs0 = poly0.ToNurbsCurve();
                nurbs0.MakeClosed(0.01);
                return nurbs0;
            }

            // Half the apex angle is the angle between each side and the bisector, so the tangent
            // points sit bevel / tan(apexAngle/2) from the peak. For a 2.4 wide, 1.6 thick profile
            // the apex angle is about 73.7°, so d is about 0.1 / tan(36.9°), roughly 0.13.
            double d = bevel / Math.Tan(apexAngle * 0.5);

            // Each cut point lies d along its side from the peak. With the 2.4 × 1.6 example the
            // unit sides are (∓0.6, −0.8), so each cut sits about 0.133 down its side.
            Point3d leftCut = peak + vLeft * d;
            Point3d rightCut = peak + vRight * d;

            // Bisector direction from peak
            Vector3d bis = vLeft + vRight;
            // The sum of the two unit sides points straight down the bisector. Its length is zero
            // only if the sides are opposite, and the -Y fallback covers that case.
            if (!bis.Unitize()) bis = -Vector3d.YAxis;

            // Distance to bevel center
            double dMid = bevel / Math.Sin(apexAngle * 0.5);
            Point3d center = peak + bis * dMid;

            // Fillet curve between cut points
            Vector3d aLeft = leftCut - center;
            Vector3d aRight = rightCut - center;
            if (!aLeft.Unitize() || !aRight.Unitize())
            {
                var poly0 = new Polyline(new[] { leftBottom, peak, rightBottom, leftBottom });
                var nurbs0 = poly0.ToNurbsCurve();
                nurbs0.MakeClosed(0.01);
                return nurbs0;
            }
            Vector3d mid = aLeft + aRight;
            if (!mid.Unitize()) mid = (peak - center);
            // The arc's middle point is bevel from the centre toward the peak. In the example it
            // ends about 0.067 below the peak, which is why CreateProfileByType rescales the
            // result back to the full thickness.
            Point3d arcMid = center + mid * bevel;

            var arcCurve = new ArcCurve(new Arc(leftCut, arcMid, rightCut));

            var pc = new PolyCurve();
            pc.Append(new LineCurve(leftBottom, leftCut));
            pc.Append(arcCurve);
            pc.Append(new LineCurve(rightCut, rightBottom));
            // The last segment runs back along the base, which closes the loop before MakeClosed.
            pc.Append(new LineCurve(rightBottom, leftBottom)); // bottom edge
            pc.MakeClosed(0.01);

            return pc.ToNurbsCurve();
        }

        /// <summary>
        /// Rounds every corner with the given radius, using the active document's tolerances, or
        /// 0.001 and 0 when no document is open. If filleting fails or gives an invalid curve, the
        /// input is returned unchanged.
        /// </summary>
        private Curve FilletAllCorners(Curve baseCurve, double radius)
        {
            if (baseCurve == null) return null;

            var doc = RhinoDoc.ActiveDoc;
            double tol = doc?.ModelAbsoluteTolerance ?? 0.001;
            double angleTol = doc?.ModelAngleToleranceRadians ?? 0.0;

            var filleted = Curve.CreateFilletCornersCurve(baseCurve, radius, tol, angleTol);
            if (filleted != null && filleted.IsValid) return filleted;
            return baseCurve;
        }

        /// <summary>
        /// Scales the curve in place along the profile plane's Y axis, so its height in plane
        /// coordinates equals targetThickness. Width and the base line at Y = 0 stay where they
        /// are, because the scale is centred on the plane origin. It returns the same curve object
        /// it was given.
        /// </summary>
        private Curve AdjustProfileThickness(Plane profilePlane, Curve curve, double targetThickness)
        {
            if (curve == null || !curve.IsValid) return curve;

            // Get bounding box in profile plane coordinates
            BoundingBox bbox = curve.GetBoundingBox(profilePlane);
            // The box is taken in the plane's own coordinates, so Y here means height above the
            // profile's base whatever the plane's orientation in the world.
            double currentThickness = bbox.Max.Y - bbox.Min.Y; // Y-axis in profile plane

            if (currentThickness <= RhinoMath.ZeroTolerance) return curve;

            // Calculate scale factor for Y-axis only
            double scaleFactor = targetThickness / currentThickness;

            // Differences under 0.1% skip the transform, so a curve that is already close is not
            // rebuilt.
            if (Math.Abs(scaleFactor - 1.0) < 0.001) return curve; // No adjustment needed

            // Scale only in Y direction (thickness), keeping X (width) unchanged
            Transform xform = Transform.Scale(profilePlane, 1.0, scaleFactor, 1.0);
            curve.Transform(xform);
            return curve;
        }

        /// <summary>
        /// Finds the ring rail circle. First it searches the JK_RingRails layer from its last
        /// object backward for a curve that is a circle. If none is found, it scans every active
        /// curve in the document for a closed circle with a radius from 5 to 13 mm in model units,
        /// and prefers the one whose normal lies closest to world Y. Callers get circle only when
        /// it returns true.
        /// </summary>
        private bool TryGetLastRingRail(RhinoDoc doc, out Circle circle)
        {
            circle = Circle.Unset;

            var railObjects = doc.Objects.FindByLayer("JK_RingRails");
            if (railObjects != null && railObjects.Length > 0)
            {
                for (int i = railObjects.Length - 1; i >= 0; i--)
                {
                    // TryGetCircle here uses its default tolerance, which is stricter than the
                    // model tolerance the fallback below uses.
                    if (railObjects[i].Geometry is Curve railCurve &&
                        railCurve.TryGetCircle(out circle))
                    {
                        return true;
                    }
                }
            }

            // Layer 名が変わっても拾えるようフォールバック (従来の輪郭探索)
            var allCurves = doc.Objects.GetObjectList(new ObjectEnumeratorSettings
            {
                ObjectTypeFilter = ObjectType.Curve,
                DeletedObjects = false,
                ActiveObjects = true
            });

            double tol = doc.ModelAbsoluteTolerance;
            double toMm = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
            // Both limits are converted into model units, so in a centimetre model the accepted
            // radius range is 0.5 to 1.3.
            double minRadiusMm = 5.0 * toMm;
            double maxRadiusMm = 13.0 * toMm;

            Circle bestCircle = Circle.Unset;
            double bestScore = double.MaxValue;

            foreach (var obj in allCurves)
            {
                if (!(obj.Geometry is Curve c)) continue;
                if (!c.IsClosed) continue;
                if (!c.TryGetCircle(out Circle cand, tol)) continue;
                if (cand.Radius < minRadiusMm || cand.Radius > maxRadiusMm) continue;

                // Prefer circles whose plane normal is aligned with world Y-axis
                double dot = Math.Abs(cand.Normal * Vector3d.YAxis);
                double score = 1.0 - dot; // smaller is better
                if (score < bestScore)
                {
                    bestScore = score;
                    bestCircle = cand;
                }
            }

            // Circle.Unset is invalid, so this is true only if at least one candidate passed every
            // filter.
            if (bestCircle.IsValid)
            {
                circle = bestCircle;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a duplicate of the last valid curve on the JK_Profiles layer, searching
        /// backward, so the caller can change it without touching the document object.
        /// </summary>
        private bool TryGetLastProfileCurve(RhinoDoc doc, out Curve profile)
        {
            profile = null;

            var profileObjects = doc.Objects.FindByLayer("JK_Profiles");
            if (profileObjects == null || profileObjects.Length == 0)
            {
                return false;
            }

            for (int i = profileObjects.Length - 1; i >= 0; i--)
            {
                if (!(profileObjects[i].Geometry is Curve c)) continue;
                profile = c.DuplicateCurve();
                if (profile != null && profile.IsValid)
                {
                    return true;
                }
            }

            return false;
        }

        // ── Step status checkers (Rail/Profile/Band) ──────────────────
        private bool IsStep1Completed(out string railName)
        {
            railName = "None";
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;

            if (TryGetLastRingRail(doc, out var circle))
            {
                // Get the object name from the rail
                var objs = doc.Objects.FindByLayer("JK_RingRails");
                if (objs != null && objs.Length > 0)
                {
                    for (int i = objs.Length - 1; i >= 0; i--)
                    {
                        if (objs[i].Geometry is Curve c && c.TryGetCircle(out _))
                        {
                            railName = objs[i].Attributes.Name ?? "JK_Rail";
                            return true;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports the profile step as done when the JK_Profiles layer has a valid curve. The name
        /// comes from the last one, searching backward, and "JK_Profile" stands in for a null name.
        /// </summary>
        private bool IsStep2Completed(out string profileName)
        {
            profileName = "None";
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;

            var profileObjs = doc.Objects.FindByLayer("JK_Profiles");
            if (profileObjs == null || profileObjs.Length == 0)
                return false;

            for (int i = profileObjs.Length - 1; i >= 0; i--)
            {
                if (profileObjs[i].Geometry is Curve c && c.IsValid)
                {
                    profileName = profileObjs[i].Attributes.Name ?? "JK_Profile";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts only closed solid Breps on the JK_Bands layer. Open Breps and meshes there are
        /// not counted, so the step can read 0 while the layer has objects.
        /// </summary>
        private bool IsStep3Completed(out int solidCount)
        {
            solidCount = 0;
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;

            var bandObjs = doc.Objects.FindByLayer("JK_Bands");
            if (bandObjs == null || bandObjs.Length == 0)
                return false;

            // Count Brep solids
            foreach (var obj in bandObjs)
            {
                if (obj.Geometry is Brep b && b.IsSolid)
                {
                    solidCount++;
                }
            }

            return solidCount > 0;
        }


        /// <summary>
        /// The three return values are not used; the out values carry the default "None" or 0 when
        /// a step is incomplete. An empty document shows "Rail: None | Profile: None | Bands: 0".
        /// </summary>
        private void UpdateAllStepStatus()
        {
            IsStep1Completed(out var railName);
            IsStep2Completed(out var profileName);
            IsStep3Completed(out var solidCount);
            stepStatusLabel.Text = $"Rail: {railName} | Profile: {profileName} | Bands: {solidCount}";
        }

        /// <summary>
        /// These fonts are shared by every control the panel builds, so changing the size here
        /// changes the whole panel.
        /// </summary>
        private static readonly Eto.Drawing.Font StandardFont = new Eto.Drawing.Font(SystemFont.Default, 9f);
        private static readonly Eto.Drawing.Font HeaderFont = new Eto.Drawing.Font(SystemFont.Bold, 11f);

        /// <summary>
        /// Builds the header and the three tool groups with shared pixel sizes, stacks them
        /// vertically, and places the stack in a Scrollable. The Scrollable stretches the content
        /// to the panel width but not its height, so a short panel scrolls vertically. The Build*
        /// calls also assign the control fields that the handlers use.
        /// </summary>
        private void BuildLayout()
        {
            // Width constants:
            const int sysComboWidth = 84;
            const int ringSizeWidth = 140;
            const int profileComboWidth = 84;
            const int numericWidth = 62;
            const int smallButtonSize = 20;
            const int createBandW = 215;
            const int labelWidth = 85;
            const int groupBoxWidth = 372;
            const int signetBoxPadding = 2;
            const int signetBoxSpacing = 4;

            var header = BuildHeader();
            var sizeGroup = BuildShankToolsGroup(sysComboWidth, ringSizeWidth, profileComboWidth, numericWidth, smallButtonSize, createBandW, labelWidth, groupBoxWidth);
            var signetGroup = BuildSignetToolsGroup(groupBoxWidth, signetBoxPadding, signetBoxSpacing);
            var stoneSettingGroup = BuildStoneSettingToolsGroup(groupBoxWidth, signetBoxPadding, signetBoxSpacing);

            var root = new StackLayout
            {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Padding(6),
                Spacing = 4,
                Items =
                {
                    header,
                    new Panel { Height = 4 },
                    sizeGroup,
                    signetGroup,
                    stoneSettingGroup
                }
            };

            Content = new Scrollable
            {
                Border = BorderType.None,
                ExpandContentWidth = true,
                ExpandContentHeight = false,
                Content = root
            };
        }

        // ----------------------------------------------------
        // ヘッダー部分
        // ----------------------------------------------------
        private StackLayout BuildHeader()
        {
            var titleLabel = new Label
            {
                Text = "JewelKit",
                Font = HeaderFont,
                VerticalAlignment = VerticalAlignment.Center
            };

            var helpButton = new Button
            {
                Text = "ℹ",
                Width = 22,
                Height = 22,
                ToolTip = "Open JewelKit Manual",
                Font = new Eto.Drawing.Font(SystemFont.Bold, 9f)
            };
            helpButton.Click += HelpButton_Click;

            return new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 3,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items =
                {
                    titleLabel,
                    helpButton
                }
            };
        }

        // ----------------------------------------------------
        // Ring Size Tools グループ
        // ----------------------------------------------------
        private GroupBox BuildShankToolsGroup(
            int sysComboWidth,
            int ringSizeWidth,
            int profileComboWidth,
            int numericWidth,
            int smallButtonSize,
            int createBandW,
            int labelWidth,
            int groupBoxWidth)
        {
            ringSystemSelector = new ComboBox { Width = sysComboWidth, Height = 22, Font = StandardFont };
            foreach (RingSizeSystem system in Enum.GetValues(typeof(RingSizeSystem)))
            {
                ringSystemSelector.Items.Add(system.ToDisplayString());
            }
            // The index is set before the handler is attached, so this assignment does not fill
            // the sizes. The explicit PopulateRingSizes call below does that once ringSizeInput
            // exists.
            ringSystemSelector.SelectedIndex = 0;
            ringSystemSelector.SelectedIndexChanged += (s, e) => PopulateRingSizes();

            ringSizeInput = new ComboBox { Width = ringSizeWidth, Height = 22, Font = StandardFont };
            PopulateRingSizes();

            profileTypeInput = new ComboBox { Width = profileComboWidth, Height = 22, Font = StandardFont };
            foreach (ProfileType type in Enum.GetValues(typeof(ProfileType)))
            {
                profileTypeInput.Items.Add(type.ToDisplayString());
            }
            profileTypeInput.SelectedIndex = 0;

            // Width runs from 1 to 15 and thickness from 0.5 to 10, in 0.1 steps shown to two
            // decimals. The signet prompt defaults are derived from these values.
            widthInput = new NumericStepper { Width = numericWidth, Height = 22, MinValue = 1.0, MaxValue = 15.0, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultWidthMm, Font = StandardFont };
            thicknessInput = new NumericStepper { Width = numericWidth, Height = 22, MinValue = 0.5, MaxValue = 10.0, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultThicknessMm, Font = StandardFont };

            bottomProfileTypeInput = new ComboBox { Width = profileComboWidth, Height = 22, Font = StandardFont };
            foreach (ProfileType type in Enum.GetValues(typeof(ProfileType)))
            {
                bottomProfileTypeInput.Items.Add(type.ToDisplayString());
            }
            bottomProfileTypeInput.SelectedIndex = 0;

            bottomWidthInput = new NumericStepper { Width = numericWidth, Height = 22, MinValue = 1.0, MaxValue = 15.0, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultBottomWidthMm, Font = StandardFont, ToolTip = "Shank Bottom parameters for tapered shank." };
            bottomThicknessInput = new NumericStepper { Width = numericWidth, Height = 22, MinValue = 0.5, MaxValue = 10.0, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultBottomThickMm, Font = StandardFont, ToolTip = "Shank Bottom parameters for tapered shank." };

            var sizeApplyButton = new Button
            {
                Width = smallButtonSize,
                Height = smallButtonSize,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create ring rail at the selected finger size."
            };
            sizeApplyButton.Click += SizeApplyButton_Click;

            var profileGenerateButton = new Button
            {
                Width = smallButtonSize,
                Height = smallButtonSize,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create top shank profile."
            };
            profileGenerateButton.Click += ProfileGenerateButton_Click;

            var bottomProfileGenerateButton = new Button
            {
                Width = smallButtonSize,
                Height = smallButtonSize,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create bottom shank profile."
            };
            bottomProfileGenerateButton.Click += BottomProfileGenerateButton_Click;

            createBandButton = new Button
            {
                Width = createBandW,
                Height = 28,
                Image = LoadIcon("JewelKit.Resources.Icons.JK_CreateShank_01.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Generate Shank from rail and profiles.",
            };
            createBandButton.Click += CreateBandButton_Click;

            var sizeLabel = new Label { Text = "Ring Size", Width = labelWidth, VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var topProfileLabel = new Label { Text = "Shank Top", Width = labelWidth, VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var bottomProfileLabel = new Label { Text = "Shank Bottom", Width = labelWidth, VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var bandLabel = new Label { Text = "Create Shank", Width = labelWidth, VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var statusLabel = new Label { Text = "Status", Width = labelWidth, VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            stepStatusLabel = new Label { VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };

            var wLabel = new Label { Text = "W", VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var tLabel = new Label { Text = "T", VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var bottomWLabel = new Label { Text = "W", VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };
            var bottomTLabel = new Label { Text = "T", VerticalAlignment = VerticalAlignment.Center, Font = StandardFont };

            var sizeLayout = new TableLayout
            {
                Padding = new Padding(0, 4),
                Spacing = new Size(1, 1),
                Rows =
                {
                    new TableRow(
                        new TableCell(sizeLabel, false),
                        new TableCell(new StackLayout
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 3,
                            Items = {
                            ringSystemSelector,
                            new Panel { Width = 11 },
                            ringSizeInput
                        }
                        }, true),
                        new TableCell(new Panel { Width = 5 }, false),
                        new TableCell(sizeApplyButton, false)
                    ),

                    new TableRow(
                        new TableCell(topProfileLabel, false),
                        new TableCell(new StackLayout
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 3,
                            Items = {
                            profileTypeInput,
                            wLabel,
                            new Panel{ Content = widthInput, Width = numericWidth },
                            tLabel,
                            new Panel{ Content = thicknessInput, Width = numericWidth }
                        }
                        }, true),
                        new TableCell(new Panel { Width = 5 }, false),
                        new TableCell(profileGenerateButton, false)
                    ),

                    new TableRow(
                        new TableCell(bottomProfileLabel, false),
                        new TableCell(new StackLayout
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 3,
                            Items = {
                            bottomProfileTypeInput,
                            bottomWLabel,
                            new Panel{ Content = bottomWidthInput, Width = numericWidth },
                            bottomTLabel,
                            new Panel{ Content = bottomThicknessInput, Width = numericWidth }
                        }
                        }, true),
                        new TableCell(new Panel { Width = 5 }, false),
                        new TableCell(bottomProfileGenerateButton, false)
                    ),

                    new TableRow(
                        new TableCell(bandLabel, false),
                        new TableCell(createBandButton, true)
                    ),

                    new TableRow(
                        new TableCell(statusLabel, false),
                        new TableCell(stepStatusLabel, true)
                    )
                }
            };

            return new GroupBox
            {
                Text = "Shank Tools",
                Padding = new Padding(4),
                Font = StandardFont,
                Content = sizeLayout,
                Width = groupBoxWidth
            };
        }

        // ----------------------------------------------------
        // Signet guides グループ
        // ----------------------------------------------------
        private GroupBox BuildSignetToolsGroup(int groupBoxWidth, int signetBoxPadding, int signetBoxSpacing)
        {
            signetButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.oval.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create guide curves for a 2-rail signet ring."
            };
            // The oval guide button uses the handler named SignetBandButton_Click.
            signetButton.Click += SignetBandButton_Click;

            signetRectButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.rect.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create signet guides with a rounded-rectangle face."
            };
            signetRectButton.Click += SignetRectangleButton_Click;

            signetCrestButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.crest.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create guide curves for a crest signet face."
            };
            signetCrestButton.Click += SignetCrestButton_Click;

            var signetGroup = new GroupBox
            {
                Text = "Signet Guides",
                Padding = new Padding(signetBoxPadding),
                Font = StandardFont,
                Content = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = signetBoxSpacing,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Items =
                    {
                        signetButton,
                        signetRectButton,
                        signetCrestButton
                    }
                }
            };

            signetSolidButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.build.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Use Sweep2 with the signet rails (guides) to build a solid."
            };
            signetSolidButton.Click += SignetSolidButton_Click;

            signetCutterButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.drill.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create a cutter cylinder for finger-hole BooleanDifference."
            };
            signetCutterButton.Click += CutterButton_Click;

            cutHoleButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.solid.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Cut finger hole using BooleanDifference."
            };
            cutHoleButton.Click += CutHoleButton_Click;

            var signetBuilderBox = new GroupBox
            {
                Text = "Signet Builder",
                Padding = new Padding(signetBoxPadding),
                Font = StandardFont,
                Content = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = signetBoxSpacing,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Items =
                    {
                        signetSolidButton,
                        signetCutterButton,
                        cutHoleButton
                    }
                }
            };

            wearCheckButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.checklist.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Manufacturing checklist."
            };
            wearCheckButton.Click += WearCheckButton_Click;

            weightButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.scale.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Estimate weight of a solid."
            };
            weightButton.Click += WeightButton_Click;

            createMeshButton = new Button
            {
                Width = 27,
                Height = 27,
                Image = LoadIcon("JewelKit.Resources.Icons.create_mesh.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create a mesh(es) for 3D printing."
            };
            createMeshButton.Click += CreateStlButton_Click;

            var analysisBox = new GroupBox
            {
                Text = "Analysis && Mesh",
                Padding = new Padding(signetBoxPadding),
                Font = StandardFont,
                Content = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = signetBoxSpacing,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Items =
                    {
                        wearCheckButton,
                        weightButton,
                        createMeshButton
                    }
                }
            };

            var signetComboLayout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Padding = new Padding(4),
                Items =
                {
                    new StackLayoutItem(signetGroup, expand: true),
                    new StackLayoutItem(signetBuilderBox, expand: true),
                    new StackLayoutItem(analysisBox, expand: true)
                }
            };

            return new GroupBox
            {
                Text = "Signet Tools",
                Padding = new Padding(4),
                Font = StandardFont,
                Content = signetComboLayout,
                Width = groupBoxWidth
            };
        }

        // ----------------------------------------------------
        // グループ：Stone Setting Tools
        // ----------------------------------------------------
        private GroupBox BuildStoneSettingToolsGroup(int groupBoxWidth, int boxPadding, int boxSpacing)
        {
            // ── Stone shape + preset buttons ──────────────────────────
            gemShapeInput = new ComboBox { Height = 26, Font = StandardFont };
            // The items follow the enum's declaration order, and GetSelectedStoneShape maps them
            // back through their display strings.
            foreach (StoneShape shape in Enum.GetValues(typeof(StoneShape)))
                gemShapeInput.Items.Add(shape.ToDisplayString());
            gemShapeInput.SelectedIndex = 0;
            gemShapeInput.SelectedIndexChanged += (s, e) => UpdateGemDimensionPanel();

            gemDiameterInput = new NumericStepper { Width = 54, Height = 26, MinValue = 0.5, MaxValue = 20, Increment = 0.5, DecimalPlaces = 2, Value = 5.0, Font = StandardFont, ToolTip = "Diameter (mm)" };
            gemLengthInput = new NumericStepper { Width = 48, Height = 26, MinValue = 0.5, MaxValue = 30, Increment = 0.5, DecimalPlaces = 2, Value = 6.0, Font = StandardFont, ToolTip = "Length (Y axis, mm)" };
            gemWidthInput = new NumericStepper { Width = 48, Height = 26, MinValue = 0.5, MaxValue = 30, Increment = 0.5, DecimalPlaces = 2, Value = 4.0, Font = StandardFont, ToolTip = "Width (X axis, mm)" };

            _gemDiameterSubPanel = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 3,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items = { new Label { Text = "ø", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center }, gemDiameterInput }
            };
            _gemFancySubPanel = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 3,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items = {
                    new Label { Text = "L", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center }, gemLengthInput,
                    new Label { Text = "W", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center }, gemWidthInput
                }
            };
            // Starts with the diameter inputs; UpdateGemDimensionPanel swaps the content only when
            // the selection changes after this.
            _gemDimPanel = new Panel { Content = _gemDiameterSubPanel };

            placeGemButton = new Button
            {
                Width = 26,
                Height = 26,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Place gem at origin."
            };
            placeGemButton.Click += PlaceGemButton_Click;

            var gemRow = new TableRow(
                new TableCell(gemShapeInput, true),
                new TableCell(_gemDimPanel, false),
                new TableCell(placeGemButton, false)
            )
            { ScaleHeight = false };

            var libraryBox = new GroupBox
            {
                Text = "Gem Library",
                Padding = new Padding(5, 2),
                Font = StandardFont,
                Content = new TableLayout
                {
                    Spacing = new Size(5, 0),
                    Rows = { gemRow }
                }
            };

            // ── Interactive bezel creation (gem-driven) ──────────────────
            interactiveBezelButton = new Button
            {
                Width = 24,
                Height = 24,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Select a gem to match and create a bezel interactively"
            };
            interactiveBezelButton.Click += BezelButton_Click;

            // ── Bezel settings ──────────────────────────────────────────
            bezelWallInput = new NumericStepper { Width = 48, Height = 22, MinValue = Constants.DefaultBezelWallMinMm, MaxValue = Constants.DefaultBezelWallMaxMm, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultBezelWallMm, Font = StandardFont, ToolTip = "Wall thickness (mm)" };
            // The minimum comes from Constants and, as the tooltip says, a negative gap sets the
            // stone's girdle into the bezel wall.
            bezelGapInput = new NumericStepper { Width = 48, Height = 22, MinValue = Constants.BezelGapMinMm, MaxValue = 1.0, Increment = 0.02, DecimalPlaces = 2, Value = Constants.DefaultBezelGapMm, Font = StandardFont, ToolTip = "Per-side gap (mm) — negative embeds stone girdle into bezel wall" };
            bezelAutoHeightCheck = new CheckBox { Text = "Auto Height", Checked = true, Font = StandardFont, ToolTip = "Auto-calculate bezel height from gem bounding box." };
            bezelHeightInput = new NumericStepper { Width = 48, Height = 22, MinValue = 0.5, MaxValue = 15.0, Increment = 0.5, DecimalPlaces = 1, Value = 3.0, Font = StandardFont, ToolTip = "Manual bezel height (mm)", Enabled = false };

            // GetValueOrDefault treats an undetermined check state as unchecked, which enables the
            // manual height input.
            bezelAutoHeightCheck.CheckedChanged += (s, ev) =>
                bezelHeightInput.Enabled = !(bezelAutoHeightCheck.Checked.GetValueOrDefault());

            createBezelButton = new Button
            {
                Text = "Create Bezel for Selection",
                Height = 28,
                ToolTip = "Create bezel around the gem in the scene."
            };
            createBezelButton.Click += CreateBezelButton_Click;

            var bezelWallLabel = new Label { Text = "Wall (mm)", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var bezelGapLabel = new Label { Text = "Gap (mm)", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var bezelHeightLabel = new Label { Text = "Height", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var bezelBox = new GroupBox
            {
                Text = "Bezel Setting",
                Padding = new Padding(6),
                Font = StandardFont,
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Spacing = 5,
                    Items =
                {
                    new StackLayoutItem(new TableLayout
                    {
                        Spacing = new Size(10, 5),
                        Rows =
                        {
                            new TableRow(
                                new TableCell(bezelWallLabel, false),
                                new TableCell(bezelWallInput, false),
                                new TableCell(bezelGapLabel, false),
                                new TableCell(bezelGapInput, true)),
                            new TableRow(
                                new TableCell(bezelAutoHeightCheck, false),
                                new TableCell(new Panel(), true),
                                new TableCell(bezelHeightLabel, false),
                                new TableCell(bezelHeightInput, false))
                        }
                    }, true),
                    new StackLayoutItem(createBezelButton, true)
                }
                }
            };

            // ── Prong settings ────────────────────────────────────────────
            settingStyleDropDown = new ComboBox { Height = 22, Font = StandardFont, ToolTip = "Setting style" };
            // CreateProngButton_Click treats index 1 as Martini, so any new style must be added
            // after these two or the index test must change.
            settingStyleDropDown.Items.Add("Basket");
            settingStyleDropDown.Items.Add("Martini");
            settingStyleDropDown.SelectedIndex = 0;

            prongCountInput = new ComboBox { Width = 44, Height = 22, Font = StandardFont, ToolTip = "Number of prongs" };
            prongCountInput.Items.Add("3");
            prongCountInput.Items.Add("4");
            prongCountInput.Items.Add("6");
            // Index 1 selects "4" prongs by default.
            prongCountInput.SelectedIndex = 1;

            prongDiameterInput = new NumericStepper { Width = 48, Height = 22, MinValue = 0.3, MaxValue = 2.0, Increment = 0.1, DecimalPlaces = 2, Value = Constants.DefaultProngDiameterMm, Font = StandardFont, ToolTip = "Prong diameter (mm)" };
            prongHeightInput = new NumericStepper { Width = 48, Height = 22, MinValue = 1.0, MaxValue = 8.0, Increment = 0.5, DecimalPlaces = 1, Value = Constants.DefaultProngHeightMm, Font = StandardFont, ToolTip = "Prong height (mm)" };

            createProngsButton = new Button
            {
                Width = 24,
                Height = 24,
                Image = LoadIcon("JewelKit.Resources.Icons.add.png"),
                ImagePosition = ButtonImagePosition.Overlay,
                ToolTip = "Create prong setting around the gem in the scene."
            };
            createProngsButton.Click += CreateProngButton_Click;

            var prongCountLabel = new Label { Text = "C", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var prongDiaLabel = new Label { Text = "D", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var prongHeightLabel = new Label { Text = "H", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            var prongStyleLabel = new Label { Text = "Style", Font = StandardFont, VerticalAlignment = VerticalAlignment.Center };
            // Empty panels pad the style row to the same seven cells as the parameter row, so the
            // columns of the two rows line up.
            var prongBox = new GroupBox
            {
                Text = "Prong Setting",
                Padding = new Padding(2),
                Font = StandardFont,
                Content = new TableLayout
                {
                    Spacing = new Size(5, 4),
                    Rows =
                    {
                        new TableRow(
                            new TableCell(prongStyleLabel, false),
                            new TableCell(settingStyleDropDown, true),
                            new TableCell(new Panel(), false),new TableCell(new Panel(), false),
                            new TableCell(new Panel(), false),new TableCell(new Panel(), false),new TableCell(new Panel(), false)
                        ),
                        new TableRow(
                            new TableCell(prongCountLabel, false), new TableCell(prongCountInput, false),
                            new TableCell(prongDiaLabel, false), new TableCell(prongDiameterInput, false),
                            new TableCell(prongHeightLabel, false), new TableCell(prongHeightInput, true),
                            new TableCell(createProngsButton, false)
                        )
                    }
                }
            };

            // The prong box follows the bezel box.
            var settingLayout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Spacing = 4,
                Padding = new Padding(2),
                Items =
                {
                    new StackLayoutItem(libraryBox, false),
                    new StackLayoutItem(bezelBox, false),
                    new StackLayoutItem(prongBox, false)
                }
            };

            return new GroupBox
            {
                Text = "Stone Setting Tools",
                Padding = new Padding(4),
                Font = StandardFont,
                Content = settingLayout,
                Width = groupBoxWidth
            };
        }

        // ------------------------------------------------------------------
        // JewelKitリボン用UI
        // ------------------------------------------------------------------
        internal RingSizeSystem GetSelectedRingSizeSystem()
        {
            if (ringSystemSelector == null || ringSystemSelector.SelectedIndex < 0)
                return RingSizeSystem.AuUk;
            var display = ringSystemSelector.Items[ringSystemSelector.SelectedIndex].Text;
            return RingSizeSystemExtensions.FromDisplayString(display);
        }

        internal Dictionary<string, double> GetActiveRingSizeTable()
        {
            return _ringSizeService.GetTable(GetSelectedRingSizeSystem());
        }

        /// <summary>
        /// Refills the size list for the current system using the format "key (diameter mm)" with
        /// two decimals, which is the same format SizeApplyButton_Click parses. The null guard
        /// covers the call that can come before ringSizeInput is created.
        /// </summary>
        private void PopulateRingSizes()
        {
            if (ringSizeInput == null)
            {
                return;
            }

            ringSizeInput.Items.Clear();
            foreach (var kv in _ringSizeService.GetOrderedSizes(GetSelectedRingSizeSystem()))
            {
                ringSizeInput.Items.Add($"{kv.Key} ({kv.Value:F2} mm)");
            }

            // Index 14 is the default entry. Lists with fewer than 15 sizes select their last
            // entry instead, for example index 9 for ten sizes.
            ringSizeInput.SelectedIndex = Math.Min(14, Math.Max(0, ringSizeInput.Items.Count - 1));
        }

        /// <summary>
        /// Maps a profile combo's display text to ProfileType, falling back to HalfRound for a null
        /// combo, no selection or unknown text.
        /// </summary>
        internal ProfileType GetSelectedProfileType(ComboBox combo)
        {
            if (combo == null || combo.SelectedIndex < 0)
                return ProfileType.HalfRound;
            var display = combo.Items[combo.SelectedIndex].Text;
            return ProfileTypeExtensions.FromDisplayString(display) ?? ProfileType.HalfRound;
        }

        /// <summary>
        /// Loads an embedded image by its manifest resource name. It returns null when the resource
        /// is missing or anything throws, so a bad icon name leaves a blank button instead of
        /// stopping the panel from building.
        /// </summary>
        private Bitmap LoadIcon(string resourceName)
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                using (Stream s = asm.GetManifestResourceStream(resourceName))
                {
                    if (s == null) return null;
                    return new Bitmap(s);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Shows the inputs that match the chosen shape and resets them to shape defaults,
        /// replacing any values typed before. Round resets the diameter to 5. The listed fancy
        /// shapes set a length and width pair, and any other fancy shape keeps its current values.
        /// </summary>
        private void UpdateGemDimensionPanel()
        {
            if (_gemDimPanel == null) return;
            var shape = GetSelectedStoneShape(gemShapeInput);
            bool isRound = shape == StoneShape.Round;
            _gemDimPanel.Content = isRound ? _gemDiameterSubPanel : _gemFancySubPanel;

            // Set typical defaults per shape
            if (isRound)
            {
                gemDiameterInput.Value = 5.0;
                return;
            }

            switch (shape)
            {
                case StoneShape.Princess:
                    gemLengthInput.Value = 5.0; gemWidthInput.Value = 5.0; break;
                case StoneShape.Pear:
                    gemLengthInput.Value = 6.0; gemWidthInput.Value = 4.0; break;
                case StoneShape.Emerald:
                    gemLengthInput.Value = 6.0; gemWidthInput.Value = 4.5; break;
                case StoneShape.Baguette:
                    gemLengthInput.Value = 6.0; gemWidthInput.Value = 3.72; break;
            }
        }

        // Simple modal dialog for picking the metal used in weight estimation
        private sealed class WeightMaterialDialog : Dialog<WeightMaterial?>
        {
            private readonly DropDown _materialDropDown;

            public WeightMaterialDialog()
            {
                Title = "Select Material";
                Padding = 10;
                Resizable = false;

                var materialDropDown = new DropDown();
                materialDropDown.Items.Add("925 S/S");
                materialDropDown.Items.Add("9ct YG");
                materialDropDown.Items.Add("9ct RG");
                materialDropDown.Items.Add("9ct WG");
                materialDropDown.Items.Add("18ct YG");
                materialDropDown.Items.Add("18ct RG");
                materialDropDown.Items.Add("18ct WG");
                materialDropDown.Items.Add("24ct Fine Gold");
                materialDropDown.Items.Add("Platinum 950");
                materialDropDown.SelectedIndex = 0;
                _materialDropDown = materialDropDown;

                var okButton = new Button { Text = "OK" };
                okButton.Click += (s, e) =>
                {
                    Result = SelectedMaterial();
                    Close();
                };

                var cancelButton = new Button { Text = "Cancel" };
                cancelButton.Click += (s, e) =>
                {
                    Result = null;
                    Close();
                };

                var layout = new StackLayout { Spacing = 8 };
                layout.Items.Add(new Label { Text = "Material" });
                layout.Items.Add(_materialDropDown);
                layout.Items.Add(new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Items = { okButton, cancelButton }
                });
                Content = layout;
            }

            /// <summary>
            /// Maps the drop-down index to a material; index 0 matches the first entry added, and
            /// an index outside 0–8 gives null.
            /// </summary>
            private WeightMaterial? SelectedMaterial()
            {
                switch (_materialDropDown.SelectedIndex)
                {
                    case 0: return WeightMaterial.Silver925;
                    case 1: return WeightMaterial.Gold9ctYG;
                    case 2: return WeightMaterial.Gold9ctRG;
                    case 3: return WeightMaterial.Gold9ctWG;
                    case 4: return WeightMaterial.Gold18ctYG;
                    case 5: return WeightMaterial.Gold18ctRG;
                    case 6: return WeightMaterial.Gold18ctWG;
                    case 7: return WeightMaterial.Gold24ctFine;
                    case 8: return WeightMaterial.Platinum950;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The explicit values equal the dialog's drop-down indices, so reordering either one
        /// without the other changes which metal is used.
        /// </summary>
        private enum WeightMaterial
        {
            Silver925 = 0,
            Gold9ctYG = 1,
            Gold9ctRG = 2,
            Gold9ctWG = 3,
            Gold18ctYG = 4,
            Gold18ctRG = 5,
            Gold18ctWG = 6,
            Gold24ctFine = 7,
            Platinum950 = 8,
        }
    }
}
