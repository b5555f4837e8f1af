/*
 * Checks how a new transit lays out its grid of sections, blocks and outer sizes. It also checks
 * how corner modules on a rounded frame follow the grid when SetFrame grows or shrinks it.
 * assertCorners holds the expected geometry for any grid on the R20 frame.
 */
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.Engine.Geometry;
using Xunit;

namespace CS.Tests.Model
{
    public class TransitTests
    {
        [Fact]
        public void CreateTransit_BuildsSectionGridBlocksAndSizes()
        {
            var project = TestCatalogue.NewProject();
            // This is a grid of 2 rows and 3 columns with a custom 30 mm flange.
            var transit = TestCatalogue.AddTransit(project, 0, 2, 3, 30);

            Assert.Same(transit, project.Transits[0]);
            Assert.Equal(string.Format(CS.BusinessLayer.Properties.Resources.NEW_TRANSIT_NAME_FORMAT, 1), transit.Name);
            Assert.True(project.IsModifiedLocally);
            Assert.Equal(6, transit.Sections.Count);
            foreach (var pair in transit.Sections)
            {
                // Sections 120x120, 20 apart in a row, 30 apart in a column; the first one at (0,0).
                Assert.Equal(new Position(pair.Key.X * 140d, pair.Key.Y * 150d), pair.Value.LeftBottom);
                Assert.Equal(0, pair.Value.AngularPosition);
                // Each block sits 100 above its section's bottom, that is, 20 below the 120 mm
                // top.
                Assert.Single(transit.Blocks, b => b.LeftBottom == new Position(pair.Key.X * 140d, pair.Key.Y * 150d + 100));
            }
            Assert.Equal(6, transit.Blocks.Count);
            Assert.Empty(transit.Modules);
            // A custom flange of 30 on a normal frame changes the outer size, not the apertures.
            Assert.True(transit.IsCustomFlange);
            Assert.Equal(new Position(-30d, -25d), transit.LeftBottom);
            // Width is 3 x 120 + 2 x 20 + 2 x 30 = 460, and height is 2 x 120 + 30 + 2 x 25 = 320.
            Assert.Equal(460m, transit.Width);
            Assert.Equal(320m, transit.Height);
            Assert.Equal((460d, 320d), (transit.SizeX, transit.SizeY));
            Assert.Equal(445m, transit.ApertureSizeX);
            Assert.Equal(320m, transit.ApertureSizeY);
            Assert.Equal(435m, transit.ApertureRVOSizeX);
            Assert.Equal(310m, transit.ApertureRVOSizeY);
        }

        [Fact]
        public void RoundedFrame_CornerModulesFollowTheGridAsItGrowsAndShrinks()
        {
            var project = TestCatalogue.NewProject();
            // The requested flange of 99 is ignored on this frame, as the next assertion shows.
            var transit = TestCatalogue.AddTransit(project, 2, 1, 2, 99);
            var template = transit.Template;
            // A frame with rounding takes the template's flange, whatever was asked.
            Assert.Equal(template.Margin, transit.Margin);
            assertCorners(transit, 1, 2);

            transit.SetFrame(template, 2, 2, 0, 0);
            assertCorners(transit, 2, 2);

            transit.SetFrame(template, 1, 1, 0, 0);
            assertCorners(transit, 1, 1);
            // A single section holds every corner, so all corner flags land on it.
            Assert.Equal((int)CornersFlag.All, transit.Sections.Values.Single().AngularPosition);
        }

        static void assertCorners(Transit transit, int rows, int columns)
        {
            // For two columns, w = 2 x 140 - 20 = 260, and for one row, h = 150 - 30 = 120.
            double w = columns * 140 - 20, h = rows * 150 - 30;
            var expected = new[]
            {
                (CornersFlag.LeftBottom, 0d, 0d), (CornersFlag.LeftTop, 0d, h - 20),
                (CornersFlag.RightTop, w - 20, h - 20), (CornersFlag.RightBottom, w - 20, 0d)
            };
            var corners = transit.Modules.Where(m => m.Template.RoundingRadius == 20)
                .Select(m => ((CornersFlag)m.RoundingCorners, m.LeftBottom.X, m.LeftBottom.Y));
            Assert.Equal(expected.OrderBy(x => x.Item1), corners.OrderBy(x => x.Item1));
            // With no cables, the four corner modules are the only modules.
            Assert.Equal(4, transit.Modules.Count);
            Assert.Equal(rows * columns, transit.Sections.Count);
            Assert.Equal(rows * columns, transit.Blocks.Count);
            foreach (var s in transit.Sections.Values)
            {
                // In a section with a rounded top corner the block sits a radius lower.
                var top = s.LeftTop.Y - 20 - (s.IsAngularT ? 20 : 0);
                // In a 0..120 section with a rounded top corner, the block starts at 120 - 20 - 20
                // = 80.
                Assert.Single(transit.Blocks, b => b.LeftBottom == new Position(s.LeftBottom.X, top));
            }
            TestCatalogue.AssertPacked(transit);
        }
    }
}
