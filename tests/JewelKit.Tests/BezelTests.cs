using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>Bezels built from a Brep gem's box: orientation and the princess outlines.</summary>
    public class BezelTests
    {
        /// <summary>A cutter on a 10 mm rail with length 14 stands as a gem 10 on X and 14 on Y.</summary>
        private static HostScript GemTenByFourteen()
        {
            var host = new HostScript();
            host.Run("JK_CreateRingRail", "10", "", "JK_CreateCutter", "14");
            return host;
        }

        [Theory]
        [InlineData("Princess", "0")]
        [InlineData("Emerald", "3")]
        public void BezelFollowsTheGemsXAndYExtents(string shape, string height)
        {
            var host = GemTenByFourteen();
            host.Run("JK_CreateBezel", "JK_Cutter_Hole", shape, "", "", height);

            var box = host.Named("JK_Bezel_" + shape).Geometry.GetBoundingBox(true);
            double wallX = (box.Max.X - box.Min.X) - 10, wallY = (box.Max.Y - box.Min.Y) - 14;
            Assert.True(wallX > 0);
            Assert.Equal(wallX, wallY, 6);
            Assert.Equal(0, box.Center.X, 6);
            Assert.Equal(0, box.Center.Y, 6);
        }

        [Fact]
        public void PrincessBezelOpensAtTheTopAndTapersBelow()
        {
            var host = GemTenByFourteen();
            host.Run("JK_CreateBezel", "JK_Cutter_Hole", "Princess", "", "", "");

            var brep = (Brep)host.Named("JK_Bezel_Princess").Geometry;
            var box = brep.GetBoundingBox(true);
            var points = brep.Tris.Vertices;
            // The inner outline is the smallest |x| among the vertices of a level.
            double InnerHalfWidth(double z) => points.Where(p => Math.Abs(p.Z - z) < 1e-6).Min(p => Math.Abs(p.X));

            double top = InnerHalfWidth(box.Max.Z), bottom = InnerHalfWidth(box.Min.Z);
            Assert.Equal(5 + 0.08, top, 6);
            Assert.Equal((5 + 0.08) * 0.8, bottom, 6);
        }
    }
}
