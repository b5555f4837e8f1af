/*
 * Checks the localized names that transits give for the specification. Frame, return frame and
 * anchor plate names gain a suffix only where the transit departs from the defaults. Narrow cap
 * modules are merged into section rows before they are listed.
 */
using System.Linq;
using CS.BusinessLayer.Model;
using CS.Engine.Geometry;
using Xunit;

namespace CS.Tests.Model
{
    public class SpecificationNamesTests
    {
        [Fact]
        public void FrameRvoAndAnchorNames_InBothLanguages()
        {
            var project = TestCatalogue.NewProject();
            var plain = TestCatalogue.AddTransit(project, 0, 1, 2);
            // A marginX of 30 differs from the template's 20, so this transit has a custom 30x25
            // flange.
            var custom = TestCatalogue.AddTransit(project, 0, 1, 2, 30);
            // Stainless is the default material of no product, so it appears in the names.
            var aisi = TestCatalogue.Material(false);
            custom.IsFlangeHoles = false;
            custom.FrameMaterial = custom.RVOMaterial = custom.AnchorsMaterial = aisi;
            custom.DepthRVO = 100;

            // Default materials, holes, the template's flange and depth add nothing.
            Assert.Equal("Рама РВМ2x1", plain.GetFrameName(true, TestCatalogue.Ru));
            Assert.Equal("РВО 1.2.1", plain.GetRVOName(true, TestCatalogue.Ru));
            Assert.Equal("Anchor plate 120", plain.GetAnchorName(true, TestCatalogue.En));

            // Suffixes come in a fixed order: missing holes, material, depth, then flange.
            Assert.Equal("Рама РВМ2x1 без отверстий нерж., фланец 30x25", custom.GetFrameName(true, TestCatalogue.Ru));
            Assert.Equal("Frame MCT2x1 without holes stainless, flange 30x25", custom.GetFrameName(true, TestCatalogue.En));
            // With false the name has no suffixes at all.
            Assert.Equal("Frame MCT2x1", custom.GetFrameName(false, TestCatalogue.En));
            Assert.Equal("РВО 1.2.1 без отверстий нерж., глубина 100, фланец 30x25", custom.GetRVOName(true, TestCatalogue.Ru));
            Assert.Equal("Return frame 1.2.1 without holes stainless, depth 100, flange 30x25", custom.GetRVOName(true, TestCatalogue.En));
            // The anchor plate name shows only the material; it has no holes, depth or flange
            // part.
            Assert.Equal("Анкерная плита 120 нерж.", custom.GetAnchorName(true, TestCatalogue.Ru));
            Assert.Equal("Anchor plate 120", custom.GetAnchorName(false, TestCatalogue.En));
        }

        [Fact]
        public void GetModulesForSpec_MergesNarrowModulesIntoSectionRows()
        {
            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            TestCatalogue.AddCables(transit, 20, 1);
            // The 10x10 template is the catalogue's cap.
            var cap = project.Templates.ModuleTemplates.Single(t => t.PK == "10x10");
            // Thirteen 10 mm caps: a full row of 120 and one more, which starts a second row.
            for (int i = 0; i < 13; i++)
                transit.SetModule(new Module(cap), new Position(i % 12 * 10d, i / 12 * 10d));
            // The cabled 40x40 module goes at y 20, clear of the two cap rows below it.
            transit.SetModule(transit.Modules.First(m => m.IsWithCable), new Position(0d, 20d));
            // This cap is never placed, and the expected list has no entry for it.
            transit.Modules.Add(new Module(cap));

            var ru = transit.GetModulesForSpec(TestCatalogue.Ru);
            Assert.Equal(new[] { "Модуль 10x10 заглушка", "Модуль 10x10 заглушка", "Модуль 40x40" }, ru.Select(m => m.SpecFullName).OrderBy(x => x));
            // WeightCAP for a 10 mm module is 0.01 x 10 = 0.1, so twelve caps weigh 1.2. The
            // second row holds only one cap but also weighs 1.2, so each merged entry is priced as
            // a full 120 mm row.
            Assert.All(ru.Where(m => m.IsCap), m => Assert.Equal(1.2m, m.WeightForSpec));
            // WeightSealing for 40x40 is 0.02 x 40 = 0.8.
            Assert.Equal(0.8m, ru.Single(m => !m.IsCap).WeightForSpec);
            Assert.Equal(new[] { "Module 10x10 cap", "Module 10x10 cap", "Module 40x40" },
                transit.GetModulesForSpec(TestCatalogue.En).Select(m => m.SpecFullName).OrderBy(x => x));
        }
    }
}
