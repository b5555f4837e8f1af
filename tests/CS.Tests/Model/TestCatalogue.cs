/*
 * Builds the shared test catalogue and the helpers that set up transits as the windows do. Create
 * puts the frames in a fixed order, so tests select them with templateIndex 0, 1 or 2. AddTransit
 * and AddCables each follow a window's steps, and AssertPacked is the common check of geometric
 * layout. Ru and En are static, so the same Language objects are used when names are stored and
 * when they are read.
 */
using System;
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Utility;

namespace CS.Tests.Model
{
    /// <summary>
    /// A small catalogue on the 10 mm grid: two normal frames (sections 120x120 and 120x240), one
    /// frame with R20 rounding, sealing modules, caps, the R20 corner module and two materials.
    /// </summary>
    public static class TestCatalogue
    {
        public static readonly Language Ru = new Language("ru-RU");
        public static readonly Language En = new Language("en-US");

        public static Templates Create()
        {
            var block = new BlockTemplate { PK = "Б120", Width = 120, Height = 20, Weight = 0.5m, Bolts = 3 };
            name(block, "Блок 120", "Block 120");
            var t = new Templates { BlockTemplates = { block } };
            // The list position is the templateIndex used by tests: 0 is F1, 1 is F2 and 2 is the
            // rounded F3.
            t.FrameTemplates.Add(frame(1, FrameTemplate.TypeFrame.Normal, 120, block, 0));
            t.FrameTemplates.Add(frame(2, FrameTemplate.TypeFrame.Normal, 240, block, 0));
            t.FrameTemplates.Add(frame(3, FrameTemplate.TypeFrame.RoundingStrength, 120, block, 20));
            // The two cable modules split diameters at 10: 3..10 goes to 20x20 and 10..26 to
            // 40x40.
            t.ModuleTemplates.Add(module(20, 20, 3, 10, 3));
            t.ModuleTemplates.Add(module(40, 40, 10, 26, 3));
            // A range of 0..0 keeps cables off the cap and the corner module.
            t.ModuleTemplates.Add(module(10, 10, 0, 0, 1));
            var corner = module(20, 20, 0, 0, 1);
            corner.PK = "R20";
            corner.RoundingRadius = 20;
            t.ModuleTemplates.Add(corner);
            return t;
        }

        public static Project NewProject()
        {
            return new Project { Templates = Create() };
        }

        /// <summary>
        /// Steel is the default material of every product; stainless of none.
        /// </summary>
        public static Material Material(bool isDefault)
        {
            var m = new Material { Id = isDefault ? 1 : 2, PK = isDefault ? "steel" : "aisi", DefaultProducts = isDefault ? 127 : 0 };
            name(m, isDefault ? "сталь" : "нерж.", isDefault ? "steel" : "stainless");
            return m;
        }

        /// <summary>
        /// A transit made as MainWindow.CreateTransitExecuted makes it.
        /// </summary>
        public static Transit AddTransit(Project project, int templateIndex, int rows, int columns, decimal? marginX = null)
        {
            var template = project.Templates.FrameTemplates[templateIndex];
            var steel = Material(true);
            // Without marginX the transit takes the template's left margin; the bottom margin
            // always comes from the template.
            var transit = new Transit(project, template, rows, columns, marginX ?? template.Margin.Left, template.Margin.Bottom)
            {
                FrameMaterial = steel, RVOMaterial = steel, AnchorsMaterial = steel, BlocksMaterial = steel, IsFlangeHoles = true
            };
            project.AddTransit(transit);
            return transit;
        }

        /// <summary>
        /// One cable row as TransitCablesWindow edits it: a new group, then its Diameter and Count.
        /// </summary>
        public static CableGroup AddCables(Transit transit, decimal diameter, int count)
        {
            // AddNewCablesGroup adds a group with no template yet, and the next line finds it by
            // that null.
            transit.AddNewCablesGroup();
            var group = transit.CableGroups.First(g => g.Template == null);
            group.Diameter = diameter;
            group.Count = count;
            // The group is found again by diameter, so when two groups share a diameter the
            // earlier one is returned.
            return transit.CableGroups.First(g => g.Diameter == diameter);
        }

        /// <summary>
        /// Every placed module and block lies inside a section and overlaps no other one.
        /// </summary>
        public static void AssertPacked(Transit transit)
        {
            // Placed modules and blocks are checked together, so a module lying on a block also
            // counts as overlap.
            var placed = transit.Modules.Where(m => m.IsPlaced).Cast<DesignEntity>().Concat(transit.Blocks).ToList();
            foreach (var e in placed)
                Xunit.Assert.NotNull(transit.GetContainingSection(e, CS.Engine.Geometry.Position.Zero, false));
            for (int i = 0; i < placed.Count; i++)
                for (int j = i + 1; j < placed.Count; j++)
                {
                    var a = placed[i];
                    var b = placed[j];
                    // Touching edges are allowed: boxes 0..40 and 40..80 give 40 - 40 = 0, which
                    // is not above the 1e-6 tolerance.
                    var overlap = Math.Min(a.RightTop.X, b.RightTop.X) - Math.Max(a.LeftBottom.X, b.LeftBottom.X) > 1e-6
                        && Math.Min(a.RightTop.Y, b.RightTop.Y) - Math.Max(a.LeftBottom.Y, b.LeftBottom.Y) > 1e-6;
                    Xunit.Assert.False(overlap, $"{a.LeftBottom.X},{a.LeftBottom.Y} {a.SizeX}x{a.SizeY} overlaps {b.LeftBottom.X},{b.LeftBottom.Y} {b.SizeX}x{b.SizeY}");
                }
        }

        static FrameTemplate frame(int index, FrameTemplate.TypeFrame type, int sectionHeight, BlockTemplate block, int radius)
        {
            // The frame spacing of 20 by 30 puts a column every 140 and a row every 150 for 120 mm
            // sections.
            var f = new FrameTemplate
            {
                PK = "F" + index, Index = index, Type = type, MaxRows = 3, MaxColumns = 4,
                SubType = radius == 0 ? FrameTemplate.FrameSubType.NotRounded : FrameTemplate.FrameSubType.R20_30,
                InnerRoundingRadius = radius, OuterRoundingRadius = radius == 0 ? 0 : 30,
                SectionTemplate = new SectionTemplate { Width = 120, Height = sectionHeight, BlockTemplate = block, Spacing = new Spacing(125, sectionHeight + 5) },
                Spacing = new Spacing(20, 30), Margin = new Margin(20, 25), OperatingRange = new CS.BusinessLayer.Range(0, 100),
                MarginMountRVM = new Margin(5, 5), MarginMountRVO = new Margin(10, 10)
            };
            // The first placeholder takes the columns and the second the rows, as in "Рама РВМ2x1"
            // for one row of two.
            name(f, "Рама РВМ{0}x{1}", "Frame MCT{0}x{1}");
            return f;
        }

        static ModuleTemplate module(int x, int y, int lower, int upper, int types)
        {
            // The PK is built from the sizes, and the weights scale with width: a 40 mm module
            // gets 0.4 as a cap and 0.8 as a sealing module.
            var m = new ModuleTemplate { PK = x + "x" + y, SizeX = x, SizeY = y, OperatingRange = new CS.BusinessLayer.Range(lower, upper), AvailableTypes = types, WeightCAP = 0.01m * x, WeightSealing = 0.02m * x };
            foreach (var type in new[] { TypeModule.Cap, TypeModule.Sealing })
            {
                var cap = type == TypeModule.Cap;
                // Each spec name is stored under the module type's integer, and the cap name gets
                // its own suffix.
                m.SetString(Ru, StringType.SpecName, (int)type, $"Модуль {m.PK}" + (cap ? " заглушка" : ""));
                m.SetString(En, StringType.SpecName, (int)type, $"Module {m.PK}" + (cap ? " cap" : ""));
            }
            return m;
        }

        static void name(LocalizableEntity entity, string ru, string en)
        {
            entity.SetString(Ru, StringType.SpecName, 0, ru);
            entity.SetString(En, StringType.SpecName, 0, en);
        }
    }
}
