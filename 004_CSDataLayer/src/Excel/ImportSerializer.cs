using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CS.BusinessLayer.Excel;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using NPOI.SS.UserModel;

namespace CS.DataLayer.Excel
{
    /// <summary>
    /// Reads the first sheet of an .xlsx or .xls workbook: row 1 holds the headings, each later row
    /// a cable or a mark in the columns the Scheme maps. A row that can't be read adds a line to
    /// Errors, and the rest are still read.
    /// </summary>
    public class ImportSerializer
    {
        private static readonly DataFormatter Formatter = new DataFormatter(CultureInfo.InvariantCulture);
        private readonly DbEngine _engine;

        public ImportSerializer(DbEngine engine)
        {
            _engine = engine;
        }

        public Project Project { get; set; }
        public List<string> Errors { get; } = new List<string>();

        public IList<Column> LoadHeadingLine(string file)
        {
            var sheet = openSheet(file);
            var row = sheet.GetRow(sheet.FirstRowNum);
            var columns = new List<Column>();
            if (row != null)
                foreach (var cell in row.Cells.Where(x => Formatter.FormatCellValue(x).Trim().Length > 0))
                    columns.Add(new Column(cell.ColumnIndex, Formatter.FormatCellValue(cell).Trim()));
            return columns;
        }

        /// <summary>
        /// A row gives the cable of its index (the project's own when it has one) with the mark found
        /// by name and veins, or else the diameter; each name of its route gives a transit, found by
        /// name or added, that seals the cable in the module the templates choose for its diameter.
        /// </summary>
        public void LoadCables(string file, Scheme scheme)
        {
            var marks = new DBMarkCableSerializer(_engine).GetMarksCables();
            foreach (var row in dataRows(file))
            {
                var index = text(row, scheme.Index);
                var markName = text(row, scheme.MarkName);
                var veins = text(row, scheme.MarkVeins);
                var mark = markName.Length > 0 ? marks.FirstOrDefault(x => x.Name == markName && x.Veins == veins) : null;
                decimal diameter = 0;
                if (index.Length == 0)
                    addError("IMPORT_ERROR_INDEX", row);
                else if (mark == null && !parseDiameter(text(row, scheme.Diameter), out diameter))
                {
                    if (markName.Length > 0)
                        addError("IMPORT_ERROR_MARK", row, markName, veins);
                    else
                        addError("IMPORT_ERROR_DIAMETER", row, text(row, scheme.Diameter));
                }
                else
                    addCable(index, mark, diameter, text(row, scheme.Route).Split(new[] { scheme.RouteDelimiter }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }
        }

        private void addCable(string index, MarkCable mark, decimal diameter, string[] route)
        {
            var cable = Project.FindCableByIndex(index, null);
            if (cable == null)
            {
                cable = new Cable { CableIndex = index };
                Project.AddCable(cable);
            }
            cable.MarkCable = mark;
            if (mark == null)
                cable.Diameter = diameter;

            ModuleTemplate template;
            Project.Templates.GetApplicableModulesTemplates(cable.Diameter, out template);
            foreach (var name in route)
            {
                var transit = Project.FindTransitByName(name, null);
                if (transit == null)
                {
                    transit = new Transit(Project) { Name = name };
                    Project.AddTransit(transit, true, true);
                }
                if (transit.FindCableByIndex(index, null) == null)
                    transit.AddCable(cable, template);
            }
        }

        /// <summary>
        /// Each row gives a mark by name and veins: a new one is written to the database, a stored
        /// one only when its diameter differs.
        /// </summary>
        public void LoadMarks(string file, Scheme scheme)
        {
            var serializer = new DBMarkCableSerializer(_engine);
            var marks = serializer.GetMarksCables();
            foreach (var row in dataRows(file))
            {
                var name = text(row, scheme.MarkName);
                var veins = text(row, scheme.MarkVeins);
                var diameterText = text(row, scheme.Diameter);
                decimal diameter;
                if (name.Length == 0 || !parseDiameter(diameterText, out diameter))
                {
                    addError("IMPORT_ERROR_MARK_ROW", row, name, veins, diameterText);
                    continue;
                }
                var mark = marks.FirstOrDefault(x => x.Name == name && x.Veins == veins);
                if (mark == null)
                    marks.Add(mark = new MarkCable { Name = name, Veins = veins });
                mark.ExternalDiameter = diameter;
                if (mark.IsPersisted && !mark.IsModifiedLocally)
                    continue;
                if (!serializer.Update(mark))
                    addError("IMPORT_ERROR_MARK_UPDATE", row, name, veins);
            }
        }

        private static ISheet openSheet(string file)
        {
            using (var stream = File.OpenRead(file))
                return WorkbookFactory.Create(stream).GetSheetAt(0);
        }

        /// <summary>
        /// The rows below the heading row, blank ones left out.
        /// </summary>
        private static IEnumerable<IRow> dataRows(string file)
        {
            var sheet = openSheet(file);
            for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                if (row != null && row.Cells.Any(x => Formatter.FormatCellValue(x).Trim().Length > 0))
                    yield return row;
            }
        }

        private static string text(IRow row, Column column)
        {
            return column == null || column.IsEmpty ? string.Empty : Formatter.FormatCellValue(row.GetCell(column.Position.Value), row.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator()).Trim();
        }

        private static bool parseDiameter(string value, out decimal diameter)
        {
            return decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out diameter) && diameter > 0;
        }

        private void addError(string key, IRow row, params object[] values)
        {
            Errors.Add(string.Format(ExportSerializer.Strings.GetString(key), new object[] { row.RowNum + 1 }.Concat(values).ToArray()));
        }
    }
}
