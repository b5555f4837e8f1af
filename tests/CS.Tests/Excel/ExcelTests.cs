/*
 * Checks spreadsheet import and export with NPOI. write builds a one-sheet workbook from rows of
 * values, read returns the first five formatted cells of every row, and scheme maps column
 * positions onto the import's index, mark, veins, diameter and route fields. The journal facts
 * load cables into a new or saved project, let AutoFit lay out transits and check the collected
 * row errors, while the mark facts write marks to the database. The export facts read back the
 * journal, the mark table and the specification workbook, and check that a deleted transit is left
 * out of both the workbook and the drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CS.BusinessLayer.Excel;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.DataLayer.Drawings;
using CS.DataLayer.Excel;
using CS.Tests.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace CS.Tests.Excel
{
    [Collection("Data")]
    public class ExcelTests
    {
        readonly DbFixture db;

        public ExcelTests(DbFixture db)
        {
            this.db = db;
        }

        /// <summary>
        /// Builds a unique name in the system temp folder; DxfTests uses it too.
        /// </summary>
        internal static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), DbFixture.Unique("cs") + extension);
        }

        /// <summary>
        /// A workbook as a user writes it: strings, numbers, formulas (strings starting with =), and
        /// empty cells for nulls.
        /// </summary>
        static string write(string extension, params object[][] rows)
        {
            // .xls gets the older binary HSSF format, and any other extension gets XSSF.
            IWorkbook book = extension == ".xls" ? new HSSFWorkbook() : new XSSFWorkbook();
            var sheet = book.CreateSheet("journal");
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // A double becomes a numeric cell, a string starting with = becomes a formula
                    // without the sign, and any other string becomes text; null creates no cell,
                    // leaving a gap in the row.
                    if (rows[r][c] is double number)
                        row.CreateCell(c).SetCellValue(number);
                    else if (rows[r][c] is string formula && formula.StartsWith("="))
                        row.CreateCell(c).SetCellFormula(formula.Substring(1));
                    else if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            var file = TempFile(extension);
            using (var stream = File.Create(file))
                book.Write(stream);
            return file;
        }

        static List<string[]> read(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                // The invariant-culture formatter prints numbers with a dot, and a missing row or
                // cell formats as an empty string, so each row comes back as exactly five strings.
                var sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                var formatter = new DataFormatter(System.Globalization.CultureInfo.InvariantCulture);
                return Enumerable.Range(0, sheet.LastRowNum + 1)
                    .Select(i => Enumerable.Range(0, 5).Select(c => formatter.FormatCellValue(sheet.GetRow(i)?.GetCell(c))).ToArray()).ToList();
            }
        }

        MarkCable storedMark(decimal diameter)
        {
            var mark = new MarkCable { Name = DbFixture.Unique("mark"), Veins = "4x2.5", ExternalDiameter = diameter };
            Assert.True(new DBMarkCableSerializer(db.Engine).Update(mark));
            return mark;
        }

        static Scheme scheme(params int?[] positions)
        {
            // A null position leaves that field unmapped; the column's content text is left empty.
            Func<int?, Column> column = p => p.HasValue ? new Column(p.Value, "") : null;
            return new Scheme { Index = column(positions[0]), MarkName = column(positions[1]), MarkVeins = column(positions[2]), Diameter = column(positions[3]), Route = column(positions[4]) };
        }

        [Fact]
        public void JournalFromXlsxAndXls_GivesCablesAndTransits_AndReportsTheBadRow()
        {
            var mark = storedMark(14);
            foreach (var extension in new[] { ".xlsx", ".xls" })
            {
                // Counting sheet rows from 1: the header is row 1, K1's diameter comes from the
                // formula (12.5), and K2 takes 14 from its stored mark. Row 4 is blank, row 5
                // fails on "thick", K4 reads "8,5" as 8.5 and has no route, row 7 fails for lack
                // of an index, and row 8 fails on the unknown mark.
                var file = write(extension,
                    new object[] { "Route", "Index", "Mark", "Veins", "D" },
                    new object[] { "T1 - T2", "K1", null, null, "=10+2.5" },
                    new object[] { "T2", "K2", mark.Name, mark.Veins, null },
                    new object[] { null, null, null, null, null },
                    new object[] { "T1", "K3", null, null, "thick" },
                    new object[] { null, "K4", null, null, "8,5" },
                    new object[] { "T1", null, null, null, 10.0 },
                    new object[] { "T1", "K5", "nosuch", mark.Veins, null });
                var project = new Project { Templates = db.Templates };
                var serializer = new ImportSerializer(db.Engine) { Project = project };

                // With scheme(1,2,3,4,0) the index is column 1, mark 2, veins 3, diameter 4 and
                // route 0; after AutoFit the project holds transits T1 and T2, named after the
                // routes.
                serializer.LoadCables(file, scheme(1, 2, 3, 4, 0));
                project.AutoFit(FrameTemplate.TypeFrame.Normal);

                Assert.Equal(new[] { "K1", "K2", "K4" }, project.Cables.Select(x => x.CableIndex));
                var cables = project.Cables.ToDictionary(x => x.CableIndex);
                Assert.Equal(new[] { 12.5m, 14m, 8.5m }, cables.Values.Select(x => x.Diameter));
                Assert.Equal(mark.Id, cables["K2"].MarkCable.Id);
                Assert.Equal(new[] { "T1", "T2" }, project.Transits.Select(x => x.Name));
                // The spaces around the dash in "T1 - T2" are dropped from the route, and K4 has
                // an empty one.
                Assert.Equal(new[] { "T1-T2", "T2", "" }, cables.Values.Select(project.GetRoute));
                foreach (var transit in project.Transits)
                {
                    var sealing = transit.Modules.Where(x => x.IsWithCable).ToList();
                    Assert.Equal(transit.Cables.Count, sealing.Count);
                    Assert.All(sealing, x => Assert.True(x.IsPlaced && x.IsSealingValid));
                }
                // Errors come in row order and name the row number, plus the bad value where there
                // is one.
                Assert.Equal(3, serializer.Errors.Count);
                Assert.Contains("5", serializer.Errors[0]);
                Assert.Contains("thick", serializer.Errors[0]);
                Assert.Contains("7", serializer.Errors[1]);
                Assert.Contains("8", serializer.Errors[2]);
                Assert.Contains("nosuch", serializer.Errors[2]);
            }
        }

        [Fact]
        public void JournalImportIntoASavedProject_KeepsItsCablesAndSavesWithoutConflict()
        {
            var project = ProjectSerializerTests.NewProject(db, DbFixture.Unique("journal"));
            project.AddCable(new Cable { CableIndex = "K9", Diameter = 6 });
            var projects = new DBProjectSerializer(db.Engine, new Dictionary<string, object> { { "templates", db.Templates } });
            Assert.True(projects.Update(project));
            var opened = (Project)projects.GetEntity(project.Id);

            // MainWindow imports into a copy of the open project.
            var copy = new Project(opened);
            new ImportSerializer(db.Engine) { Project = copy }.LoadCables(write(".xlsx",
                new object[] { "Index", "D", "Route" },
                new object[] { "K7", 10.0, "T7" }), scheme(0, null, null, 1, 2));
            copy.AutoFit(FrameTemplate.TypeFrame.Normal);

            // Saving the copy must not conflict with the opened project: the stored row keeps its
            // create date and all earlier cables, with the unindexed one sorting first as empty,
            // plus K7.
            Assert.True(projects.Update(copy));
            var stored = (Project)projects.GetEntity(project.Id);
            Assert.Equal(opened.CreateDate, stored.CreateDate);
            foreach (var p in new[] { copy, stored })
                Assert.Equal(new[] { "", "K1", "K7", "K9" }, p.Cables.Select(x => x.CableIndex).OrderBy(x => x));
        }

        [Fact]
        public void MarkTable_WritesNewMarksAndChangedDiameters_ToTheDatabase()
        {
            var stored = storedMark(10);
            var name = DbFixture.Unique("mark");
            // Row 2 changes the stored mark's diameter, and rows 3 and 5 give the new mark as the
            // text 6 and then as a formula. Row 4 has no name, and it is the only error, reported
            // by its number.
            var file = write(".xlsx",
                new object[] { "Mark", "Veins", "D" },
                new object[] { stored.Name, stored.Veins, 11.5 },
                new object[] { name, "2x1", "6" },
                new object[] { null, "2x1", 5.0 },
                new object[] { name, "2x1", "=3+4" });
            var serializer = new ImportSerializer(db.Engine);

            serializer.LoadMarks(file, scheme(null, 0, 1, 2, null));

            var marks = new DBMarkCableSerializer(db.Engine).GetMarksCables();
            Assert.Equal(11.5m, marks.Single(x => x.Id == stored.Id).ExternalDiameter);
            // The new mark listed twice is written once, and a formula gives its value.
            Assert.Equal(7m, marks.Single(x => x.Name == name && x.Veins == "2x1").ExternalDiameter);
            Assert.Contains("4", Assert.Single(serializer.Errors));
        }

        [Fact]
        public void ExportedJournalAndMarkTable_AreReadBackByTheImport()
        {
            var mark = storedMark(14);
            var project = new Project { Templates = db.Templates };
            var serializer = new ImportSerializer(db.Engine) { Project = project };
            serializer.LoadCables(write(".xlsx",
                new object[] { "Index", "Mark", "Veins", "D", "Route" },
                new object[] { "K1", null, null, 12.5, "T1-T2" },
                new object[] { "K2", mark.Name, mark.Veins, null, "T2" },
                new object[] { "K3", null, null, 7.0, null }), scheme(0, 1, 2, 3, 4));
            var file = TempFile(".xlsx");
            // The export writes the imported cables under English headings, and LoadHeadingLine
            // returns them with their positions, so they can form the scheme directly.
            var export = new ExportSerializer { Project = project, Language = new Language("en-US") };

            export.SaveCables(file);

            Assert.Equal(file, export.FileName);
            var import = new ImportSerializer(db.Engine) { Project = new Project { Templates = db.Templates } };
            var columns = import.LoadHeadingLine(file);
            Assert.Equal(new[] { "Cable index", "Mark", "Veins", "Diameter, mm", "Route" }, columns.Select(x => x.Content));
            Assert.Equal(new int?[] { 0, 1, 2, 3, 4 }, columns.Select(x => x.Position));
            import.LoadCables(file, new Scheme { Index = columns[0], MarkName = columns[1], MarkVeins = columns[2], Diameter = columns[3], Route = columns[4] });
            // Cables compare by index, diameter, mark id and route; K2 must resolve to the same
            // stored mark both times.
            Func<Project, IEnumerable<string>> journal = p => p.IndexedCables.Select(x => string.Join("/", x.CableIndex, x.Diameter, x.MarkCable?.Id, p.GetRoute(x)));
            Assert.Equal(journal(project), journal(import.Project));
            Assert.Empty(import.Errors);

            var marksFile = TempFile(".xls");
            var newMark = new MarkCable { Name = DbFixture.Unique("mark"), Veins = "5x4", ExternalDiameter = 21.5m };
            // The mark table holds one stored mark and one new mark, and importing it inserts the
            // new one with its diameter.
            export.SaveCablesMarks(marksFile, new[] { mark, newMark });
            Assert.Equal(marksFile, export.FileName);
            import.LoadMarks(marksFile, scheme(null, 0, 1, 2, null));
            Assert.Empty(import.Errors);
            Assert.Equal(21.5m, new DBMarkCableSerializer(db.Engine).GetMarksCables().Single(x => x.Name == newMark.Name).ExternalDiameter);
        }

        [Fact]
        public void SpecificationWorkbook_ListsTheRowsOfTheProjectAndOfEachTransit()
        {
            var ru = new Language("ru-RU");
            var project = ProjectSerializerTests.NewProject(db, DbFixture.Unique("spec"));
            var filled = project.Transits[1];
            var file = TempFile(".xlsx");
            var export = new ExportProjectSerializer(db.Engine) { Project = project, Language = ru };

            export.SaveProject(file);

            Assert.Equal(file, export.FileName);
            // Blank rows split the sheet into parts: the whole project first, then one part per
            // transit.
            var parts = new List<List<string[]>> { new List<string[]>() };
            foreach (var row in read(file))
            {
                if (row.All(x => x.Length == 0))
                    parts.Add(new List<string[]>());
                else
                    parts.Last().Add(row);
            }
            Assert.Equal(3, parts.Count);
            var whole = parts[0];
            Assert.Equal(new[] { "Спецификация", project.Name }, whole[0].Take(2));
            Assert.Equal(new[] { "N", "Наименование", "Количество", "Ед. изм.", "Масса, кг" }, whole[1]);
            Assert.Equal(new[] { "1", project.Transits[0].GetFrameName(true, ru), "1", "шт.", "12.8" }, whole[2]);
            Assert.Equal(new[] { "2", filled.GetFrameName(true, ru), "1", "шт.", "12.4" }, whole[3]);
            Assert.Equal(new[] { "3", "Ответная рама " + filled.GetRVOName(true, ru), "1", "шт.", "9.3" }, whole[4]);
            // The two cables give two sealing modules in total, however the rows split them.
            Assert.Equal(2, whole.Where(x => x[1].StartsWith("Модуль уплотнительный")).Sum(x => int.Parse(x[2])));
            Assert.Equal(new[] { "Блок компрессионный 120", "3", "шт.", "4.35" }, whole.Single(x => x[1].StartsWith("Блок")).Skip(1));
            // Row names as in the preview (Specification.resx).
            Assert.Equal(new[] { "Монтажная смазка", "3", "шт.", "0.162" }, whole.Single(x => x[1].StartsWith("Монтажная смазка")).Skip(1));
            Assert.Equal(new[] { "Прижимное устройство для блоков шириной 120 мм", "1", "шт.", "1.06" }, whole[whole.Count - 2].Skip(1));

            // Each transit: its scheme name, its own rows without the clamping device, its total.
            Assert.Equal(project.Transits[0].GetFullSchemeName(ru), parts[1][0][1]);
            Assert.Equal(filled.GetFullSchemeName(ru), parts[2][0][1]);
            // The three blocks of the whole list split as 1 and 2 over the two transits.
            Assert.Equal(new[] { "1", "2" }, parts.Skip(1).Select(p => p.Single(x => x[1].StartsWith("Блок"))[2]));
            Assert.DoesNotContain(parts[2], x => x[1].StartsWith("Прижимное"));
            foreach (var part in parts)
            {
                Assert.Equal("Общая масса, кг", part.Last()[1]);
                // Numbered rows run 1, 2, 3 and so on without gaps, and the total row equals their
                // masses summed to three decimals.
                var rows = part.Where(x => int.TryParse(x[0], out _)).ToList();
                Assert.Equal(Enumerable.Range(1, rows.Count).Select(x => x.ToString()), rows.Select(x => x[0]));
                Assert.Equal(rows.Sum(x => double.Parse(x[4], System.Globalization.CultureInfo.InvariantCulture)), double.Parse(part.Last()[4], System.Globalization.CultureInfo.InvariantCulture), 3);
            }

            // The short form keeps only the whole-project part, as many rows as came before the
            // first blank row.
            export.IsShort = true;
            export.SaveProject(file);
            Assert.Equal(whole.Count, read(file).Count);
        }

        [Fact]
        public void RemovedTransit_IsLeftOutOfTheWorkbookAndTheDrawing()
        {
            var ru = new Language("ru-RU");
            var project = ProjectSerializerTests.NewProject(db, DbFixture.Unique("removed"));
            project.Transits[0].Name = "Gone";
            // The deleted transit stays reachable in the project's list, but it must not appear in
            // the workbook, where the filled transit becomes the first item, nor anywhere in the
            // DXF text.
            project.DeleteTransit(project.Transits[0]);
            var file = TempFile(".xlsx");

            new ExportProjectSerializer(db.Engine) { Project = project, Language = ru }.SaveProject(file);
            var rows = read(file);
            Assert.Equal(project.Transits[1].GetFrameName(true, ru), rows[2][1]);
            Assert.DoesNotContain(rows, x => x[1].Contains("Gone") || x[1] == project.Transits[0].GetFrameName(true, ru));

            Assert.True(new DxfSerializer(db.Engine) { Language = ru }.Save(file, project, new DrawingFrame("A3", "a3_h.dxf", false)));
            Assert.DoesNotContain("Gone", File.ReadAllText(file));
        }
    }
}
