/*
 * Exercises the commands that build, cut, weigh, mesh and check solids, mostly from a 17.3 mm rail
 * with a default rectangle profile at its top. Commands run in order within one host, and each
 * finds objects made earlier by name or layer. A command whose inputs are missing prints a message
 * and adds nothing. Several tests recompute the expected value from the same geometry, such as the
 * swept volume or the weight from a Brep's volume, instead of hard-coding it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>The jobs that make or measure solids (J4, J6–J8, J10–J12, J14 on a Brep gem).</summary>
    public class SolidJobsTests
    {
        /// <summary>A 17.3 mm rail and a 2.4 × 1.6 rectangle profile at its top.</summary>
        private static HostScript RailAndProfile()
        {
            var host = new HostScript();
            // The empty answers take the default width and thickness.
            host.Run("JK_CreateRingRail", "17.3", "", "JK_CreateShankProfile", "Rectangle", "", "", "Top");
            return host;
        }

        [Fact]
        public void ShankSolidCommandSweepsStraightThenTaperedBand()
        {
            var host = new HostScript();
            // The shank is asked for before any profile exists, so the only result is the message
            // about the empty profile layer.
            var output = host.Run("JK_CreateRingRail", "17.3", "", "JK_CreateShankSolid");
            Assert.Contains("No profile curves found on 'JK_Profiles'", output);

            // First sweep: one rectangle profile gives the straight band. Then a knife-edge bottom
            // profile of width 4 and thickness 2 is added, and the second sweep runs over both
            // profiles, recorded as Profiles=2.
            host.Run("JK_CreateShankProfile", "Rectangle", "", "", "Top", "JK_CreateShankSolid",
                "JK_CreateShankProfile", "KnifeEdge", "4", "2", "Bottom", "JK_CreateShankSolid");
            var bands = host.OnLayer("JK_Bands");
            Assert.Equal(new[] { "JK_Band_Straight", "JK_Band_Tapered" }, bands.Select(b => b.Attributes.Name));
            Assert.Equal("Profiles=2", bands[1].Attributes.GetUserString("JK_Params"));
            var straight = Assert.IsType<Brep>(bands[0].Geometry);
            Assert.True(straight.IsSolid);
            // The 2.4 × 1.6 profile with 0.2 mm corner fillets swept round the ring: area × 2π ×
            // the profile centre's radius.
            double expected = (2.4 * 1.6 - (4 - Math.PI) * 0.2 * 0.2) * 2 * Math.PI * (8.65 + 0.8);
            // Worked: area 3.84 − 0.8584 × 0.04 ≈ 3.8057 mm², times 2π × 9.45 ≈ 59.376, gives
            // about 225.97 mm³. The tolerance is 0.2 % of that.
            Assert.Equal(expected, VolumeMassProperties.Compute(straight).Volume, expected * 0.002);
            var tapered = bands[1].Geometry.GetBoundingBox(true);
            // The tapered band is 4 wide in Y, the width of the wider knife-edge profile.
            Assert.Equal(4, tapered.Max.Y - tapered.Min.Y, 2);
        }

        [Fact]
        public void CutterAndCutHoleCommandsReplaceTheBand()
        {
            var host = RailAndProfile();
            host.Run("JK_CreateShankSolid", "JK_CreateCutter", "4", "35");
            var cutter = host.Named("JK_Cutter_Hole");
            Assert.Equal("Length=35.0mm", cutter.Attributes.GetUserString("JK_Params"));
            // The cutter runs 35 along the rail's axis in Y and matches the rail's 17.3 diameter
            // in X.
            var box = cutter.Geometry.GetBoundingBox(true);
            Assert.Equal(35, box.Max.Y - box.Min.Y, 6);
            Assert.Equal(17.3, box.Max.X - box.Min.X, 2);
            Assert.True(((Brep)cutter.Geometry).IsSolid);

            var band = host.Named("JK_Band_Straight");
            // Cutting deletes both inputs and adds one solid. It keeps the band's name, has its
            // type changed to Ring, and ends its params with the cutter's id.
            var output = host.Run("JK_CutHole", band.Attributes.Name, "JK_Cutter_Hole");
            Assert.Contains("JewelKit: Cut hole completed — 1 result solid(s)", output);
            Assert.Null(host.Doc.Objects.FindId(band.Id));
            Assert.Null(host.Doc.Objects.FindId(cutter.Id));
            var ring = Assert.Single(host.OnLayer("JK_Bands"));
            Assert.Equal("JK_Band_Straight", ring.Attributes.Name);
            Assert.Equal("Ring", ring.Attributes.GetUserString("JK_Type"));
            Assert.EndsWith(";CutterId=" + cutter.Id, ring.Attributes.GetUserString("JK_Params"));

            // With no rail, a drawn circle off the origin in the XY plane is used: the cutter
            // stands on that circle, along its normal.
            var drawn = new HostScript();
            drawn.Doc.Objects.AddCircle(new Circle(new Plane(new Point3d(30, 5, 0), Vector3d.ZAxis), 8), new ObjectAttributes());
            Assert.Contains("(used circle from layer", drawn.Run("JK_CreateCutter", "20"));
            var drawnBox = drawn.Named("JK_Cutter_Hole").Geometry.GetBoundingBox(true);
            // The box centre lands on (30, 5, 0), and the 20 mm answer becomes the height along
            // the circle's Z normal.
            Assert.True(drawnBox.Center.DistanceTo(new Point3d(30, 5, 0)) < 1e-6);
            Assert.Equal(20, drawnBox.Max.Z - drawnBox.Min.Z, 6);
        }

        [Theory]
        [InlineData("Oval", 5)]
        [InlineData("Rectangle", 6)]
        [InlineData("Crest", 4)]
        public void SignetSolidCommandSweepsTheGuides(string type, int answers)
        {
            var host = new HostScript();
            // With no guides, the message names the missing guide layer and no solid is added.
            var output = host.Run("JK_SignetSolid");
            Assert.Empty(host.OnLayer("JK_SignetSolids"));
            Assert.Contains("JK_SignetGuides", output);

            var lines = new[] { "JK_CreateRingRail", "17.3", "", "JK_SignetGuides", type }
                .Concat(Enumerable.Repeat("", answers - 1)).Append("JK_SignetSolid");
            host.Run(lines.ToArray());
            var solid = Assert.Single(host.OnLayer("JK_SignetSolids"));
            Assert.Equal("JK_SignetSolid", solid.Attributes.Name);
            Assert.True(Assert.IsType<Brep>(solid.Geometry).IsSolid);
            // Unlike the bands and meshes, the signet solid carries no JK_Type user string.
            Assert.Null(solid.Attributes.GetUserString("JK_Type"));
        }

        [Fact]
        public void WeightCommandPrintsVolumeTimesDensityAndRefusesCurves()
        {
            var host = RailAndProfile();
            host.Run("JK_CreateShankSolid");
            // The "#1" answer is a curve and is refused, and the prompt then takes the band. Grams
            // are mm³ / 1000 × 19.32 g/cm³ for 24ct fine gold.
            var output = host.Run("JK_Weight", "#1", "JK_Band_Straight", "Gold24ctFine");

            Assert.Contains("'#1' is not a Brep, Mesh object.", output);
            var band = (Brep)host.Named("JK_Band_Straight").Geometry;
            double grams = VolumeMassProperties.Compute(band).Volume / 1000.0 * 19.32;
            // Formatting with F2 and the invariant culture matches the message's two decimals on
            // any machine locale.
            Assert.Contains($"JewelKit: 24ct Fine Gold weight = approx. {grams.ToString("F2", CultureInfo.InvariantCulture)} g", output);
        }

        [Fact]
        public void WeightScalesModelUnitsToCubicCentimetres()
        {
            var host = new HostScript();
            host.Doc.ModelUnitSystem = UnitSystem.Inches;
            var cube = new Box(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1))).ToBrep();
            host.Doc.Objects.AddBrep(cube, new ObjectAttributes { Name = "InchCube" });

            // The volume is converted to cm³ from the document's inch units before density
            // applies: 16.387064 × 10.3 = 168.787, printed as 168.79.
            var output = host.Run("JK_Weight", "InchCube", "Silver925");
            // 1 in³ = 16.387064 cm³; × 10.3 g/cm³.
            Assert.Contains("weight = approx. 168.79 g", output);
        }

        [Theory]
        [InlineData("5", 5.0)]
        [InlineData("0", 0.0)]
        public void PrintMeshCommandAddsMovedStampedMesh(string offset, double offsetMm)
        {
            var host = RailAndProfile();
            host.Run("JK_CreateShankSolid");
            // The offset moves the mesh along +X by the source width plus the offset. With an
            // offset of 0 the mesh sits just beside the band, and Z is unchanged.
            var output = host.Run("JK_CreateMesh", "JK_Band_Straight", offset);

            Assert.Contains("JK_CreateMesh: Created 1 high-quality mesh(es)", output);
            var mesh = host.Named("JK_Band_Straight_Mesh");
            Assert.True(Assert.IsType<Mesh>(mesh.Geometry).IsClosed);
            Assert.Equal("PrintMesh", mesh.Attributes.GetUserString("JK_Type"));
            var source = host.Named("JK_Band_Straight").Geometry.GetBoundingBox(true);
            var moved = mesh.Geometry.GetBoundingBox(true);
            Assert.Equal(source.Max.X - source.Min.X + offsetMm, moved.Min.X - source.Min.X, 3);
            Assert.Equal(source.Min.Z, moved.Min.Z, 6);
        }

        [Theory]
        [InlineData("Round", "0")]
        [InlineData("Princess", "0")]
        [InlineData("Emerald", "3")]
        public void BezelCommandBuildsAroundABrepGem(string shape, string height)
        {
            var host = RailAndProfile();
            // A 7 mm cutter on the rail serves as the Brep gem that the bezel is built around.
            host.Run("JK_CreateCutter", "7");
            // Height 0 means auto, while 3 gives a manual height that the params record as 3.0mm.
            var output = host.Run("JK_CreateBezel", "JK_Cutter_Hole", shape, "", "", height);

            Assert.Contains("JK_CreateBezel: Created 1 bezel(s)", output);
            var bezel = host.Named("JK_Bezel_" + shape);
            Assert.Equal("JK_Settings", host.Doc.Layers[bezel.Attributes.LayerIndex].Name);
            Assert.True(Assert.IsType<Brep>(bezel.Geometry).IsSolid);
            Assert.Contains("Height=" + (height == "0" ? "auto" : "3.0mm"), bezel.Attributes.GetUserString("JK_Params"));
            var box = bezel.Geometry.GetBoundingBox(true);
            // The bezel is wider than the 17.3 mm gem and centred on the origin in XY.
            Assert.True(box.Max.X - box.Min.X > 17.3);
            Assert.Equal(0, box.Center.X, 3);
            Assert.Equal(0, box.Center.Y, 3);
        }

        [Fact]
        public void BezelCommandFailsForPearOnABrepGem()
        {
            var host = RailAndProfile();
            host.Run("JK_CreateCutter", "7");
            // Pear is the shape that fails on this Brep gem, so only failure messages appear and
            // the settings layer stays empty.
            var output = host.Run("JK_CreateBezel", "JK_Cutter_Hole", "Pear", "", "", "");

            Assert.Contains("Failed to create bezel geometry.", output);
            Assert.Contains("JK_CreateBezel: No bezels were created.", output);
            Assert.Empty(host.OnLayer("JK_Settings"));
        }

        [Fact]
        public void PanelSolidButtonsRunTheirJobs()
        {
            var host = RailAndProfile();
            host.Run("JewelKitPanel");
            // The panel buttons sweep the band from the existing profile and add the cutter, and
            // the status text then counts one band.
            host.Run($"click {HostScript.Item("Generate Shank")}", $"click {HostScript.Item("cutter cylinder")}");
            Assert.Single(host.OnLayer("JK_Bands"));
            Assert.Single(host.OnLayer("JK_Cutters"));
            Assert.Contains("Bands: 1", Rhino.StandIn.TextScreen.Listing());

            // Choosing 18ct RG in the panel's metal selector is reflected in the weight message.
            var output = host.Run($"click {HostScript.Item("Estimate weight")}", "set 1 18ct RG", "click 2", "JK_Band_Straight");
            Assert.Contains("JewelKit: 18ct RG weight = approx.", output);

            output = host.Run($"click {HostScript.Item("Create a mesh(es)")}", "JK_Band_Straight");
            Assert.Contains("[JewelKit] Successfully created 1 mesh(es) for 3D printing.", output);

            // Cutting from the panel consumes the cutter and changes the band's type to Ring.
            host.Run($"click {HostScript.Item("Cut finger hole")}", "JK_Band_Straight", "JK_Cutter_Hole");
            Assert.Empty(host.OnLayer("JK_Cutters"));
            Assert.Equal("Ring", host.Named("JK_Band_Straight").Attributes.GetUserString("JK_Type"));

            // The oval guides take default answers, and the Sweep2 button then builds a single
            // signet solid from them.
            host.Run("JK_SignetGuides", "Oval", "", "", "", "", $"click {HostScript.Item("Use Sweep2")}");
            Assert.Single(host.OnLayer("JK_SignetSolids"));
        }

        [Fact]
        public void ChecklistAsksFourQuestionsAfterAPassedCheck()
        {
            var host = RailAndProfile();
            host.Run("JK_CreateShankSolid", "JewelKitPanel");
            // After the check passes on the band, four answers are given, including a No and an
            // empty one. The results must flag wearability as not done or needing attention;
            // Singleline lets .* cross line breaks.
            var output = host.Run($"click {HostScript.Item("Manufacturing checklist.")}", "JK_Band_Straight", "Yes", "No", "Yes", "");

            Assert.Contains("[Pre-Print Check: Passed]", output);
            Assert.Contains("Checklist 2b/4: Did you check hole diameters?", output);
            Assert.Contains("JewelKit: Manufacturing Checklist Results", output);
            Assert.Matches(new Regex("Wearability.*(NOT|attention)", RegexOptions.IgnoreCase | RegexOptions.Singleline), output);
        }

        [Fact]
        public void ChecklistStopsOnAThinModel()
        {
            var host = RailAndProfile();
            host.Run("JewelKitPanel");
            // Measuring "#1" here reports a thickness deficiency, and the checklist stops before
            // asking its questions.
            var output = host.Run($"click {HostScript.Item("Manufacturing checklist.")}", "#1");

            Assert.Contains("WARNING", output);
            Assert.Contains("[Advisory: Thickness Deficiency]", output);
            Assert.DoesNotContain("Checklist 2/4", output);
        }
    }
}
