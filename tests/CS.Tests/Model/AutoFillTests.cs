/*
 * Checks AutoFill and the layout rules around it on transits built from TestCatalogue. Most tests
 * follow the same steps: make a project, add a transit by frame index, rows and columns, add cable
 * groups, run Execute with the project's UseTypeModule, then inspect the result. The checks cover
 * placement flags, sealing, packing through TestCatalogue.AssertPacked, anchor plates, frame
 * resizing and project-level auto-fit. Placement and packing are only checked after Execute or
 * SetFrame has laid the modules out.
 */
using System.Linq;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;
using Xunit;

namespace CS.Tests.Model
{
    public class AutoFillTests
    {
        [Fact]
        public void Execute_PlacesEveryCableAndFillsTheRestWithStubsOfTheChosenType()
        {
            var project = TestCatalogue.NewProject();
            project.UseSealModules = true;
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            var group = TestCatalogue.AddCables(transit, 20, 3);
            // A 20 mm cable falls in the 40x40 module's range of 10..26 and outside the 20x20
            // range of 3..10, so the group takes 40x40.
            Assert.Equal("40x40", group.Template.PK);
            // A count of 3 gives three separate cables, each needing its own module.
            Assert.Equal(3, transit.Cables.Count);

            // The test expects UseTypeModule to follow the UseSealModules flag set above, so the
            // stubs it creates come out as Sealing.
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));

            Assert.All(transit.Modules, m => Assert.True(m.IsPlaced));
            Assert.All(transit.Cables, c => Assert.True(transit.IsCableSealedAndPacked(c)));
            // Stubs are the modules the fill adds with no cable to close the leftover space.
            var stubs = transit.Modules.Where(m => !m.IsWithCable).ToList();
            Assert.NotEmpty(stubs);
            Assert.All(stubs, m => Assert.Equal(TypeModule.Sealing, m.Type));
            TestCatalogue.AssertPacked(transit);
            Assert.True(transit.IsCorrectPacking);
            Assert.False(group.HasNotSealedOrPacked);
        }

        [Fact]
        public void Execute_WithMoreCablesThanFit_ReportsInsufficientSpace_AndClearEmptiesTheFilling()
        {
            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            // Ten 40x40 modules cannot fit in one 120x120 section whose block starts at height
            // 100.
            TestCatalogue.AddCables(transit, 20, 10);

            Assert.Equal(AutoFill.FillResult.InsufficientSpace, new AutoFill(transit).Execute(project.UseTypeModule));
            // Two rows of three 40x40 modules take the 100 mm under the block.
            Assert.Equal(6, transit.Modules.Count(m => m.IsWithCable && m.IsPlaced));
            Assert.True(transit.HasUnplacedModulesWithCables);
            // The four cabled modules left over form a single group still waiting to be sealed.
            Assert.Equal(4, transit.GetModuleGroupsToSeal(TestCatalogue.En).Single().Modules.Count);
            TestCatalogue.AssertPacked(transit);

            // Clear drops the stubs and unplaces the cabled modules, which leaves the ten cabled
            // modules and the one block.
            new AutoFill(transit).Clear();
            Assert.Equal(10, transit.Modules.Count);
            Assert.All(transit.Modules, m => Assert.False(m.IsPlaced));
            Assert.Single(transit.Blocks);
        }

        [Fact]
        public void Execute_OnAFrameWithRounding_FillsAroundTheCornerModules()
        {
            var project = TestCatalogue.NewProject();
            // Frame index 2 is the R20 frame, laid out here as one row of two sections.
            var transit = TestCatalogue.AddTransit(project, 2, 1, 2);
            TestCatalogue.AddCables(transit, 20, 5);

            // The 20 mm strips between the corners must not take the 40 mm cable modules.
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));
            Assert.All(transit.Modules, m => Assert.True(m.IsPlaced));
            // There is one R20 corner module at each of the four outer corners of the 1x2 grid.
            Assert.Equal(4, transit.Modules.Count(m => m.RoundingCorners != 0));
            TestCatalogue.AssertPacked(transit);
            Assert.True(transit.IsCorrectPacking);
        }

        [Fact]
        public void Execute_TakesNoSameHeightModuleWiderThanTheRowHasLeft()
        {
            var project = TestCatalogue.NewProject();
            // This module takes the same 10..26 diameters as 40x40 and has the same height, but it
            // is 60 mm wide.
            var wide = new ModuleTemplate { PK = "60x40", SizeX = 60, SizeY = 40, OperatingRange = new CS.BusinessLayer.Range(10, 26), AvailableTypes = 3 };
            project.Templates.ModuleTemplates.Add(wide);
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            TestCatalogue.AddCables(transit, 20, 2);
            // The one-cable group is forced onto the wide template after it is created.
            TestCatalogue.AddCables(transit, 21, 1).Template = wide;

            // Two 40 mm modules start the first row; the 60 mm one would end past the section.
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));
            Assert.All(transit.Modules, m => Assert.True(m.IsPlaced));
            TestCatalogue.AssertPacked(transit);
        }

        [Fact]
        public void AnchorPlates_CountTheFullLevelsOnEveryCall_AndNoneWhereABlockCrosses()
        {
            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 0, 1, 1);
            TestCatalogue.AddCables(transit, 20, 6);
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));

            // Plates on the tops of the two 40 mm rows and of the 20 mm stub row under the block.
            var calc = new AnchorPlatesCalc(transit);
            Assert.Equal(3, calc.Calculate());
            // A second call returns the same count, so repeated calls do not add to earlier
            // results.
            Assert.Equal(3, calc.Calculate());
            Assert.True(calc.IsCorrectPlates);

            // A block 2 mm off the grid crosses the stub row's level, which then takes no plate.
            var block = transit.Blocks.Single();
            // The block moves from y 100 to y 98, which puts it across the stub row's top at 100.
            block.Position = block.LeftBottom - new Position(0d, 2d);
            Assert.Equal(2, calc.Calculate());
        }

        [Fact]
        public void CalcSections_LeavesTheCallersModulesAsTheyWere()
        {
            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 2, 1, 1);
            TestCatalogue.AddCables(transit, 20, 3);
            // The clone is the list handed to AutoFill, so its count shows whether CalcSections
            // changed the caller's list.
            var modules = transit.ModulesToSealClone;

            var fill = new AutoFill(transit.Template, modules, project.Templates);
            fill.CalcSections(project, out _, out _);
            // CalcSections runs twice on purpose: the second run must not see anything the first
            // one added.
            fill.CalcSections(project, out _, out _);
            Assert.Equal(3, modules.Count);
        }

        [Fact]
        public void SetFrame_ShrinkUnplacesCabledModulesAndDropsStubsOfRemovedSections()
        {
            var project = TestCatalogue.NewProject();
            var transit = TestCatalogue.AddTransit(project, 0, 1, 2);
            // Nine cables need two sections, since a section holds six 40 mm modules below its
            // block.
            TestCatalogue.AddCables(transit, 20, 9);
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));

            // The margins 20 and 25 repeat the template's own, so only the grid changes, from two
            // columns to one.
            transit.SetFrame(transit.Template, 1, 1, 20, 25);
            Assert.Equal(6, transit.Modules.Count(m => m.IsWithCable && m.IsPlaced));
            // The three cables of the removed section stay in the transit but are unplaced.
            Assert.Equal(3, transit.Modules.Count(m => m.IsWithCable && !m.IsPlaced));
            Assert.All(transit.Modules.Where(m => !m.IsWithCable), m => Assert.True(m.IsPlaced));
            Assert.Single(transit.Blocks);
            TestCatalogue.AssertPacked(transit);

            // Growing back adds a section and its block but does not re-place the three cables.
            transit.SetFrame(transit.Template, 2, 1, 20, 25);
            Assert.Equal(2, transit.Blocks.Count);
            Assert.Equal(6, transit.Modules.Count(m => m.IsWithCable && m.IsPlaced));
            TestCatalogue.AssertPacked(transit);
        }

        /// <summary>
        /// The journal import copies the project and fits each transit: fewest sections wins, the
        /// smaller section on a tie.
        /// </summary>
        [Theory]
        [InlineData(3, "F1", 1)]
        [InlineData(16, "F2", 2)]
        public void ProjectAutoFit_ChoosesTheFrameWithFewestSections(int cables, string frame, int columns)
        {
            // With the block at the top of a section, an F1 section holds six 40 mm modules and an
            // F2 section fifteen. Three cables fit one section of either frame, and the smaller F1
            // wins the tie. Sixteen cables need three F1 sections but only two F2 sections.
            var source = TestCatalogue.NewProject();
            TestCatalogue.AddCables(TestCatalogue.AddTransit(source, 0, 1, 1), 20, cables);
            // AutoFit works on this copy, which is why the source still reports F1 at the end.
            var project = new Project(source);

            project.AutoFit(FrameTemplate.TypeFrame.Normal, FrameTemplate.FrameSubType.NotRounded);

            var transit = project.Transits.Single();
            Assert.Equal(frame, transit.Template.PK);
            Assert.Equal((1, columns), (transit.Rows, transit.Columns));
            Assert.Equal(cables, transit.Modules.Count(m => m.IsWithCable && m.IsPlaced));
            Assert.True(transit.IsCorrectPacking);
            Assert.Equal("F1", source.Transits[0].Template.PK);
        }
    }
}
