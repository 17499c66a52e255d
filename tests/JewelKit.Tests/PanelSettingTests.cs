using System.Linq;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>The panel's prong setting (J15) and shank step status (J16).</summary>
    public class PanelSettingTests
    {
        /// <summary>Opens the panel and places a gem of the shape with the panel's sizes.</summary>
        private static HostScript PanelWithGem(string shape)
        {
            // A new host with an open panel; the shape is picked, then the gem is placed with the
            // panel's default sizes.
            var host = new HostScript();
            host.Run("JewelKitPanel");
            host.Run($"set {HostScript.ItemAfter("[Gem Library]")} {shape}");
            host.Run($"click {HostScript.Item("Place gem at origin.")}");
            return host;
        }

        private static string Prongs(HostScript host, string style, string count) =>
            host.Run($"set {HostScript.Item("Setting style")} {style}", $"set {HostScript.Item("Number of prongs")} {count}",
                $"click {HostScript.Item("Create prong setting")}");

        /// <summary>
        /// Names come in document order, so earlier settings stay first.
        /// </summary>
        private static string[] ProngNames(HostScript host) => host.OnLayer("JK_Prongs").Select(o => o.Attributes.Name).ToArray();

        [Fact]
        public void ProngButtonWithoutAGemSaysSo()
        {
            var host = new HostScript();
            host.Run("JewelKitPanel");
            var output = host.Run($"click {HostScript.Item("Create prong setting")}");
            Assert.Contains("[JewelKit] No gem found. Place a gem first.", output);
            Assert.Empty(host.OnLayer("JK_Prongs"));
        }

        [Fact]
        public void ProngButtonBuildsBasketAndMartiniAroundARoundGem()
        {
            var host = PanelWithGem("Round");
            // Four prongs plus a girdle rail and a base rail: six objects.
            var output = Prongs(host, "Basket", "4");
            Assert.Contains("Round basket setting: 4 prong(s)", output);
            Assert.Equal(new[] { "JK_Prong_1", "JK_Prong_2", "JK_Prong_3", "JK_Prong_4", "JK_Prong_GirdleRail", "JK_Prong_BaseRail" },
                ProngNames(host));
            Assert.All(host.OnLayer("JK_Prongs"), o => Assert.Equal("Prongs", o.Attributes.GetUserString("JK_Type")));

            Prongs(host, "Basket", "6");
            // 6 earlier + 6 prongs + 2 rails = 14.
            Assert.Equal(14, ProngNames(host).Length);
            output = Prongs(host, "Martini", "3");
            Assert.Contains("Martini setting: 3 prong(s)", output);
            // Skip(14) keeps only the new Martini parts: prong names restart at 1, and there is a
            // girdle rail but no base rail.
            Assert.Equal(new[] { "JK_Prong_1", "JK_Prong_2", "JK_Prong_3", "JK_Prong_GirdleRail" }, ProngNames(host).Skip(14));
        }

        [Fact]
        public void ProngButtonBuildsPrincessBasketAndShowsTheLogicsRefusals()
        {
            var host = PanelWithGem("Princess");
            Prongs(host, "Basket", "4");
            Assert.Equal(6, ProngNames(host).Length);

            // The message names Princess and 4; the count stays at 6, so nothing was added.
            var output = Prongs(host, "Basket", "6");
            Assert.Matches("\\[JewelKit\\] .*Princess.*4", output);
            Assert.Equal(6, ProngNames(host).Length);

            host.Run($"set {HostScript.ItemAfter("[Gem Library]")} Emerald");
            host.Run($"click {HostScript.Item("Place gem at origin.")}");
            output = Prongs(host, "Basket", "4");
            Assert.Contains("[JewelKit] Emerald-cut prong settings are not yet implemented.", output);
        }

        [Fact]
        public void StepStatusFollowsRailProfileAndBand()
        {
            var host = new HostScript();
            host.Run("JewelKitPanel");
            // The status is the single listing line holding "Rail: ".
            string Status() => Rhino.StandIn.TextScreen.Listing().Split('\n').Single(l => l.Contains("Rail: ")).Trim();
            Assert.EndsWith("Rail: None | Profile: None | Bands: 0", Status());

            // The rail name takes the second answer, "US 7".
            host.Run("JK_CreateRingRail", "17.3", "US 7");
            Assert.EndsWith("Rail: JK_Rail_US 7 | Profile: None | Bands: 0", Status());
            // The shape and "Top" answers make up the profile name; the two empty lines take
            // defaults.
            host.Run("JK_CreateShankProfile", "Rectangle", "", "", "Top");
            Assert.EndsWith("Rail: JK_Rail_US 7 | Profile: JK_Profile_Rectangle_Top | Bands: 0", Status());
            // No answers follow, and the band count goes from 0 to 1.
            host.Run("JK_CreateShankSolid");
            Assert.EndsWith("Rail: JK_Rail_US 7 | Profile: JK_Profile_Rectangle_Top | Bands: 1", Status());
        }
    }
}
