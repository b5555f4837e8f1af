/*
 * Checks DXF drawing export by reading the written file back as a flat list of entities. The sheet
 * frame file is parsed the same way, so the output must begin with the sheet's entities unchanged.
 * The entities after them are counted by type against the project, kept inside the drawing area,
 * and checked for scale and a filled title block. A landscape A4 sheet checks the rotated title
 * block, and a missing sheet file must make Save return false without creating a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.DataLayer.Drawings;
using CS.Tests.Data;
using Xunit;

namespace CS.Tests.Excel
{
    [Collection("Data")]
    public class DxfTests
    {
        readonly DbFixture db;
        readonly Language ru = new Language("ru-RU");

        public DxfTests(DbFixture db)
        {
            this.db = db;
        }

        /// <summary>
        /// The entities of a DXF file, each as its group codes and values ("0" holds the type).
        /// </summary>
        static List<Dictionary<string, string>> entities(string file)
        {
            // Group codes and values alternate line by line; trimming removes the padding around
            // them.
            var lines = File.ReadAllLines(file).Select(x => x.Trim()).ToList();
            var list = new List<Dictionary<string, string>>();
            // Reading starts after the ENTITIES name and stops when the next value line is ENDSEC.
            // Each code 0 opens a new entity, and a code repeated within one entity keeps only its
            // last value.
            for (int i = lines.IndexOf("ENTITIES") + 1; lines[i + 1] != "ENDSEC"; i += 2)
            {
                if (lines[i] == "0")
                    list.Add(new Dictionary<string, string>());
                list.Last()[lines[i]] = lines[i + 1];
            }
            return list;
        }

        static double number(Dictionary<string, string> entity, string code)
        {
            return double.Parse(entity[code], CultureInfo.InvariantCulture);
        }

        static string escaped(string text)
        {
            // Characters above ASCII are written as \U+ and four hex digits, so Cyrillic text is
            // matched in that form; for example Ж (U+0416) becomes \U+0416.
            return string.Concat(text.Select(ch => ch < 128 ? ch.ToString() : string.Format("\\U+{0:X4}", (int)ch)));
        }

        static void assertInside(Dictionary<string, string> entity, double left, double bottom, double right, double top)
        {
            // Codes 10/20 are the first point (a line's start or a circle's centre) and 11/21 a
            // line's end; radii and angles are not checked.
            foreach (var code in new[] { "10", "11" }.Where(entity.ContainsKey))
            {
                Assert.InRange(number(entity, code), left, right);
                Assert.InRange(number(entity, code == "10" ? "20" : "21"), bottom, top);
            }
        }

        [Fact]
        public void Drawing_HoldsTheSheet_TheTransitsAtOneScale_AndTheFilledTitleBlock()
        {
            var project = ProjectSerializerTests.NewProject(db, DbFixture.Unique("dxf"));
            project.SetString(ru, StringType.DEV, 0, "Петров");
            var filled = project.Transits[1];
            project.AddTransit(new Transit(project, db.Templates.FrameTemplates.Single(x => x.IsRound && !x.RoundHasFlange), 1, 1, 0, 0), true, true);
            var sheet = entities(Path.Combine(DxfSerializer.FRAMES_FOLDER, "a3_h.dxf"));
            var file = ExcelTests.TempFile(".dxf");

            Assert.True(new DxfSerializer(db.Engine) { Language = ru }.Save(file, project, new DrawingFrame("A3", "a3_h.dxf", false)));

            var all = entities(file);
            // The copied sheet entities come first and in the same order, compared by their values
            // joined with commas.
            Assert.Equal(sheet.Select(x => string.Join(",", x.Values)), all.Take(sheet.Count).Select(x => string.Join(",", x.Values)));
            var drawn = all.Skip(sheet.Count).Where(x => x["0"] != "TEXT").ToList();
            var texts = all.Where(x => x["0"] == "TEXT").Select(x => x["1"]).ToList();
            // Outline, sections, blocks and modules have four sides each, cables and holes are circles,
            // and the rounded frame has 4 outer, 4 inner and 4 corner-module arcs.
            Assert.Equal(project.Transits.Where(t => t.Template.IsRectangle).Sum(t => 4 * (1 + t.Sections.Count + t.Blocks.Count + t.Modules.Count(m => m.IsPlaced))), drawn.Count(x => x["0"] == "LINE"));
            // Circles: 2 cables, the welded round frame's outline, and the holes the screen shows: the 1x2
            // normal frame's 4 corners and one between its columns on each long side (the welded frame's
            // holes have no diameter and are left out).
            Assert.Equal(2 + 1 + 6, drawn.Count(x => x["0"] == "CIRCLE"));
            Assert.All(drawn.Where(x => x["0"] == "CIRCLE"), x => Assert.True(number(x, "40") > 0));
            Assert.Equal(12, drawn.Count(x => x["0"] == "ARC"));
            // All drawn geometry lies within the sheet's drawing area, above the title-block band
            // that starts at y 60.
            Assert.All(drawn, x => assertInside(x, 20, 60, 415, 292));
            var denominator = int.Parse(texts.Single(x => x.StartsWith("1:")).Substring(2));
            Assert.Contains(drawn, x => x["0"] == "LINE" && x["20"] == x["21"] && Math.Abs(number(x, "11") - number(x, "10") - filled.SizeX / denominator) < 0.01);
            foreach (var name in project.Transits.Select(x => x.Name).Append(project.Name))
                Assert.Contains(escaped(name), texts);

            // The developer name set on the project lands in the title-block band at the lower
            // right of the A3 sheet.
            assertInside(all.Single(x => x.ContainsKey("1") && x["1"] == escaped("Петров")), 230, 5, 415, 60);
            Assert.Contains(escaped("Разраб."), texts);
            Assert.Contains(escaped("Инв. N дубл."), texts);

            // A landscape A4 sheet is a portrait one turned left: the title block stands at the right.
            Assert.True(new DxfSerializer(db.Engine) { Language = ru }.Save(file, project, new DrawingFrame("A4", "a4_h.dxf", true)));
            all = entities(file);
            // On landscape A4 the title-block text is rotated 90 degrees (code 50) and placed in
            // the right-hand strip, with the drawing kept to its left.
            var dev = all.Single(x => x.ContainsKey("1") && x["1"] == escaped("Петров"));
            Assert.Equal("90", dev["50"]);
            assertInside(dev, 237, 20, 292, 205);
            Assert.All(all.Skip(sheet.Count).Where(x => x["0"] != "TEXT"), x => assertInside(x, 5, 20, 237, 205));
        }

        [Fact]
        public void TheEightSheetsAreShipped_AndAMissingSheetGivesFalse()
        {
            foreach (var size in new[] { "a4", "a3", "a2", "a1" })
                foreach (var orientation in new[] { "_v", "_h" })
                    Assert.True(File.Exists(Path.Combine(DxfSerializer.FRAMES_FOLDER, size + orientation + ".dxf")));
            var file = ExcelTests.TempFile(".dxf");

            // No a0_h.dxf is among the shipped sheets, so Save returns false and no output file
            // appears.
            Assert.False(new DxfSerializer(db.Engine) { Language = ru }.Save(file, new Project { Templates = db.Templates }, new DrawingFrame("A0", "a0_h.dxf", false)));

            Assert.False(File.Exists(file));
        }
    }
}
