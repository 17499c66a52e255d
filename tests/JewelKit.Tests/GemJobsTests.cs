using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>Gems placed from the master models (J13) and bezels around them (J14, mesh path).</summary>
    public class GemJobsTests
    {
        /// <summary>
        /// Each row is a shape, its size answers, the expected name, width, length and printed auto
        /// depth; an empty answer takes the command's default size, e.g. Round with "" gives
        /// Round_6.00x6.00mm.
        /// </summary>
        [Theory]
        [InlineData("Round", new[] { "" }, "Round_6.00x6.00mm", 6, 6, 3.66)]
        [InlineData("Princess", new[] { "4" }, "Princess_4.00x4.00mm", 4, 4, 2.8)]
        [InlineData("Emerald", new[] { "", "" }, "Emerald_5.00x7.00mm", 5, 7, 3.25)]
        [InlineData("Pear", new[] { "3", "5" }, "Pear_3.00x5.00mm", 3, 5, 1.8)]
        [InlineData("Baguette", new[] { "", "" }, "Baguette_2.00x4.00mm", 2, 4, 1.3)]
        public void ImportGemCommandPlacesTheScaledMaster(string shape, string[] sizes, string name, double w, double l, double depth)
        {
            var host = new HostScript();
            // The command name and shape come first, then the size answers; when the lines run
            // out, the next prompt reads end of input, which counts as cancel.
            var output = host.Run(new[] { "JK_ImportGem", shape }.Concat(sizes).ToArray());

            Assert.Contains($"JewelKit: {name} (Mesh, depth auto: {depth:F2}mm) placed on layer 'JK_Gems'.", output);
            var gem = Assert.Single(host.OnLayer("JK_Gems"));
            Assert.Equal(name, gem.Attributes.Name);
            Assert.True(Assert.IsType<Mesh>(gem.Geometry).IsClosed);
            Assert.Equal($"Shape={shape}, Width={w:F2}mm, Length={l:F2}mm, Depth={depth:F2}mm", gem.Attributes.GetUserString("JK_Params"));
            var box = gem.Geometry.GetBoundingBox(true);
            // Rounding to 6 places lets the exact expected sizes compare equal to the box
            // diagonal: width on X, length on Y, depth on Z.
            Assert.Equal(new[] { w, l, depth }, new[] { box.Diagonal.X, box.Diagonal.Y, box.Diagonal.Z }.Select(d => System.Math.Round(d, 6)));
            Assert.Equal(0, box.Center.X, 6);
            Assert.Equal(0, box.Center.Y, 6);
        }

        [Fact]
        public void ImportGemRefusesAZeroSize()
        {
            var host = new HostScript();
            // The logic is called directly with size 0, so its own check gives the refusal, and no
            // gem is added.
            var result = JewelKitLogic.ImportGem(host.Doc, StoneShape.Round, 0, Point3d.Origin);
            Assert.False(result.Success);
            Assert.Equal("Dimensions must be positive numbers.", result.Message);
            Assert.Empty(host.OnLayer("JK_Gems"));
        }

        [Fact]
        public void PanelPlacesRoundAndFancyGemsWithItsSizes()
        {
            var host = new HostScript();
            host.Run("JewelKitPanel");
            // The listing shows the open panel; the button line carries its caption.
            Assert.Contains("Place gem at origin. — [icon]", Rhino.StandIn.TextScreen.Listing());
            // ItemAfter gives the first numbered item below the "[Gem Library]" header, which
            // takes the shape name.
            host.Run($"set {HostScript.ItemAfter("[Gem Library]")} Round");
            // Both lines go in one Run, so the diameter is set before the click reads it.
            host.Run($"set {HostScript.Item("Diameter (mm)")} 7", $"click {HostScript.Item("Place gem at origin.")}");
            host.Run($"set {HostScript.ItemAfter("[Gem Library]")} Pear");
            host.Run($"click {HostScript.Item("Place gem at origin.")}");

            // The Pear gem is expected as 4x6 though the diameter was set to 7, so the diameter
            // field does not size it.
            Assert.Equal(new[] { "Round_7.00x7.00mm", "Pear_4.00x6.00mm" }, host.OnLayer("JK_Gems").Select(g => g.Attributes.Name));
        }

        [Theory]
        [InlineData("Round", new[] { "6" })]
        [InlineData("Emerald", new[] { "5", "7" })]
        public void BezelCommandWrapsAPlacedGemByItsShape(string shape, string[] sizes)
        {
            var host = new HostScript();
            host.Run(new[] { "JK_ImportGem", shape }.Concat(sizes).ToArray());
            // "#1" is the short id of the gem, the document's only object; the three empty lines
            // take the defaults.
            var output = host.Run("JK_CreateBezel", "#1", "", "", "");

            // The bezel takes the shape from the gem, so it asks no shape.
            Assert.DoesNotContain("Select stone shape", output);
            var bezel = host.Named("JK_Bezel_Smart");
            Assert.True(Assert.IsType<Brep>(bezel.Geometry).IsSolid);
            Assert.Equal("Bezel", bezel.Attributes.GetUserString("JK_Type"));
            // sizes[0] and sizes.Last() are the same entry for Round, so "6" gives
            // Round_6.00x6.00mm.
            var gem = host.Named($"{shape}_{sizes[0]}.00x{sizes.Last()}.00mm").Geometry.GetBoundingBox(true);
            var box = bezel.Geometry.GetBoundingBox(true);
            // The wall (0.6 mm by default) stands round the stone on every side, and no further.
            foreach (var (outer, stone) in new[] { (box.Diagonal.X, gem.Diagonal.X), (box.Diagonal.Y, gem.Diagonal.Y) })
                Assert.InRange(outer - stone, 0.6, 2.5);
        }

        [Fact]
        public void PanelBezelButtonRunsTheBezelCommand()
        {
            var host = new HostScript();
            host.Run("JK_ImportGem", "Round", "");
            host.Run("JewelKitPanel");
            // The click starts the bezel command, which reads "#1" and the empty answers from the
            // same input.
            var output = host.Run($"click {HostScript.Item("Create Bezel for Selection")}", "#1", "", "", "");

            Assert.Contains("JK_CreateBezel: Created 1 bezel(s).", output);
            Assert.Single(host.OnLayer("JK_Settings"));
        }
    }
}
