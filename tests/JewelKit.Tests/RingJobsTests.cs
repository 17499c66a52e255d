/*
 * Drives the plug-in through a scripted host. Each test makes a fresh HostScript, passes command
 * names and prompt answers as lines to Run, and checks the printed output and the objects found by
 * layer or by name. A value that breaks a limit is refused with a message and the prompt is asked
 * again, so a test can send a bad value and then a good one. Later commands in the same Run read
 * objects made by earlier ones, as the shank profile does with the rail.
 */
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>The ring jobs that build curves (J1–J3, J5) and the pre-print check (J9).</summary>
    public class RingJobsTests
    {
        [Fact]
        public void PlugInLoadsAndPanelCommandOpensThePanel()
        {
            var host = new HostScript();
            // The load message is expected in Output as soon as the host exists, before any Run
            // call.
            Assert.Contains("JewelKit loaded. PanelId = 8f3a9f35-1c2c-4e68-9e41-6e5f4c3c9a11", host.Output);

            // Opening the panel returns its listing, so section headers, the default ring size
            // label and button tooltips can be matched as text.
            var shown = host.Run("JewelKitPanel");
            Assert.Contains("[Shank Tools]", shown);
            Assert.Contains("\"H (14.90 mm)\" #14", shown);
            Assert.Contains("Create top shank profile.", shown);
        }

        [Fact]
        public void RingRailCommandAddsNamedCircleAndRefusesOutOfRange()
        {
            var host = new HostScript();
            // Trace: 30 is refused because the limit is 25, then 17.3 is taken and named "US 7".
            // The second run takes 18.1 and an empty name, which gives the fallback name built
            // from the diameter and "mm".
            var output = host.Run("JK_CreateRingRail", "30", "17.3", "US 7", "_JK_CreateRingRail", "18.1", "");

            Assert.Contains("Number must be at most 25.", output);
            Assert.Contains("JewelKit: Created ring rail US 7 (ø17.3 mm)", output);
            var rails = host.OnLayer("JK_RingRails");
            Assert.Equal(new[] { "JK_Rail_US 7", "JK_Rail_18.1mm" }, rails.Select(r => r.Attributes.Name));
            Assert.Equal("Rail", rails[0].Attributes.GetUserString("JK_Type"));
            // The rail is a circle of diameter 17.3 standing in the XZ plane: equal X and Z
            // extents and zero Y thickness.
            var box = rails[0].Geometry.GetBoundingBox(true);
            Assert.Equal(17.3, box.Max.X - box.Min.X, 3);
            Assert.Equal(17.3, box.Max.Z - box.Min.Z, 3);
            Assert.Equal(0, box.Max.Y - box.Min.Y, 6);
        }

        [Theory]
        [InlineData("HalfRound", "Top", "JK_Profile_Half-round_Top")]
        [InlineData("Rectangle", "Bottom", "JK_Profile_Rectangle_Bottom")]
        [InlineData("KnifeEdge", "Top", "JK_Profile_Knife-edge_Top")]
        public void ShankProfileCommandAddsClosedProfileOnTheRail(string type, string location, string name)
        {
            var host = new HostScript();
            // The rail has diameter 20, so radius 10. Width 16 is refused (above 15) and asked
            // again as 3, and thickness 0.2 is refused (below 0.5) and asked again as 1.5; the
            // parameters string records 3.00 and 1.50.
            var output = host.Run("JK_CreateRingRail", "20", "",
                "JK_CreateShankProfile", type, "16", "3", "0.2", "1.5", location);

            Assert.Contains("Number must be at most 15.", output);
            Assert.Contains("Number must be at least 0.5.", output);
            var profile = host.Named(name);
            var curve = Assert.IsAssignableFrom<Curve>(profile.Geometry);
            Assert.True(curve.IsClosed);
            Assert.EndsWith(";W=3.00;T=1.50;Loc=" + location, profile.Attributes.GetUserString("JK_Params"));
            var box = curve.GetBoundingBox(true);
            // The Y extent equals the chosen width of 3, so the profile's width runs along the
            // rail's axis, normal to its XZ plane.
            Assert.Equal(3, box.Max.Y - box.Min.Y, 2);
            // The rail has radius 10: a top profile sits on z = 10, a bottom one on z = -10.
            if (location == "Top") Assert.Equal(10, box.Min.Z, 2);
            else Assert.Equal(-10, box.Max.Z, 2);
        }

        [Theory]
        [InlineData("Oval", "JK_Signet_FaceOval", 5)]
        [InlineData("Rectangle", "JK_Signet_FaceRect", 6)]
        [InlineData("Crest", "JK_Signet_FaceCrest", 4)]
        public void SignetGuidesCommandAddsFourNamedCurves(string type, string face, int answers)
        {
            var host = new HostScript();
            // The answers count covers the type plus the numeric prompts: Oval asks 4 numbers,
            // Rectangle 5 and Crest 3. The empty lines make each number take its default.
            var lines = new[] { "JK_CreateRingRail", "17.3", "", "JK_SignetGuides", type }
                .Concat(Enumerable.Repeat("", answers - 1));
            var output = host.Run(lines.ToArray());

            Assert.Contains($"JewelKit: Created 4 {type} signet guide curves.", output);
            var names = host.OnLayer("JK_SignetGuides").Select(o => o.Attributes.Name).ToArray();
            // Both sides are sorted, so only the set of four names is checked and not the order
            // they were added in.
            Assert.Equal(new[] { "JK_Signet_BottomCircle", face, "JK_Signet_Rail_Left", "JK_Signet_Rail_Right" }.OrderBy(n => n),
                names.OrderBy(n => n));
            var left = host.Named("JK_Signet_Rail_Left").Geometry.GetBoundingBox(true);
            var right = host.Named("JK_Signet_Rail_Right").Geometry.GetBoundingBox(true);
            // The side rails mirror each other across X = 0: the right rail's minimum X equals
            // minus the left rail's maximum X.
            Assert.Equal(-left.Max.X, right.Min.X, 6);
        }

        [Fact]
        public void PrePrintCheckReportsAndAddsReferenceBlock()
        {
            var host = new HostScript();
            // The profile is a rectangle with default width and thickness at the top, and the
            // check is answered with "#1,#2" for the objects to measure.
            var output = host.Run("JK_CreateRingRail", "17.3", "", "JK_CreateShankProfile", "Rectangle", "", "", "Top",
                "JK_PrePrintCheck", "#1,#2");

            // X 17.3 is the rail diameter and Y 2.4 the default profile width. Z 18.9 = 17.3 +
            // 1.6, the rail plus the profile thickness standing on its top. The smallest, 2.4, is
            // the reported minimum.
            Assert.Contains("Dimensions  X=17.300 mm,  Y=2.400 mm,  Z=18.900 mm", output);
            Assert.Contains("Minimum dimension: 2.400 mm  (threshold: 0.60 mm)", output);
            Assert.Contains("DISCLAIMER", output);
            var tools = host.Doc.Objects.GetObjectList(new Rhino.DocObjects.ObjectEnumeratorSettings())
                .Where(o => o.Attributes.Name == "PrePrint_Reference_Tool").ToArray();
            // The reference block is found by name across the whole document, and one check leaves
            // exactly two such objects.
            Assert.Equal(2, tools.Length);
            var block = Assert.IsType<Brep>(tools[0].Geometry);
            Assert.True(block.IsSolid);
            var box = block.GetBoundingBox(true);
            Assert.Equal(new[] { 10.0, 10.0, 1.0 }, new[] { box.Max.X - box.Min.X, box.Max.Y - box.Min.Y, box.Max.Z - box.Min.Z }.Select(d => System.Math.Round(d, 6)));
            // The block starts 5 mm beyond X = 8.65, the rail's right edge (half of 17.3), so it
            // sits clear of the checked objects.
            Assert.Equal(8.65 + 5, box.Min.X, 6);

            // A second check with an empty selection must add nothing, so the object counts before
            // and after are compared.
            int count = host.Doc.Objects.GetObjectList(new Rhino.DocObjects.ObjectEnumeratorSettings()).Count();
            host.Run("JK_PrePrintCheck", "");
            Assert.Equal(count, host.Doc.Objects.GetObjectList(new Rhino.DocObjects.ObjectEnumeratorSettings()).Count());
        }

        [Fact]
        public void PanelRingSizeProfileAndSignetButtonsRunTheirJobs()
        {
            var host = new HostScript();
            host.Run("JewelKitPanel");
            // Each control is found by its current label. The system switches from AU/UK to US,
            // then the size becomes US 7 (17.32 mm), and the rail message rounds that to ø17.3.
            var output = host.Run($"set {HostScript.Item("\"AU/UK\"")} US", $"set {HostScript.Item("\"H (14.90 mm)\"")} US 7 (17.32 mm)",
                $"click {HostScript.Item("Create ring rail at the selected finger size.")}");
            Assert.Contains("JewelKit: Created ring rail US 7 (ø17.3 mm)", output);

            // The bottom parameter field is set to 5 before both profile buttons are clicked; the
            // 5 then shows up as the bottom profile's Y extent, the width direction.
            host.Run($"set {HostScript.Item("Shank Bottom parameters")} 5",
                $"click {HostScript.Item("Create top shank profile.")}", $"click {HostScript.Item("Create bottom shank profile.")}");
            Assert.Equal(new[] { "JK_Profile_Half-round_Top", "JK_Profile_Half-round_Bottom" },
                host.OnLayer("JK_Profiles").Select(o => o.Attributes.Name));
            Assert.Equal(5, host.Named("JK_Profile_Half-round_Bottom").Geometry.GetBoundingBox(true).Diagonal.Y, 2);
            // The panel's status text names the newest rail and profile and counts 0 bands, since
            // no shank has been swept.
            Assert.Contains("Rail: JK_Rail_US 7 | Profile: JK_Profile_Half-round_Bottom | Bands: 0", TextScreen());

            // The buttons ask 4, 5 and 3 numbers; empty answers take the panel's defaults.
            host.Run($"click {HostScript.Item("2-rail signet ring")}", "", "", "", "",
                $"click {HostScript.Item("rounded-rectangle face")}", "", "", "", "", "",
                $"click {HostScript.Item("crest signet face")}", "", "", "");
            var names = host.OnLayer("JK_SignetGuides").Select(o => o.Attributes.Name).ToArray();
            // Three button runs make four guide curves each, so the layer holds 12, one face curve
            // of each type.
            Assert.Equal(12, names.Length);
            Assert.Contains("JK_Signet_FaceOval", names);
            Assert.Contains("JK_Signet_FaceRect", names);
            Assert.Contains("JK_Signet_FaceCrest", names);
        }

        /// <summary>
        /// Returns the panel text as listed by the test host's text screen, which the status
        /// assertions search.
        /// </summary>
        private static string TextScreen() => Rhino.StandIn.TextScreen.Listing();
    }
}
