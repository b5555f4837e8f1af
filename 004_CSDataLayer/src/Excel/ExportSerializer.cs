using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace CS.DataLayer.Excel
{
    /// <summary>
    /// Writes the cable journal and the mark table with a heading row in Language, in the column
    /// order that ImportSerializer reads back; a .xls name gives the old binary format, any other
    /// name .xlsx.
    /// </summary>
    public class ExportSerializer
    {
        internal static readonly ResourceManager Strings = new ResourceManager(typeof(ExportSerializer));

        public Project Project { get; set; }
        public Language Language { get; set; }

        /// <summary>
        /// The file last written, for the caller to open.
        /// </summary>
        public string FileName { get; private set; }

        public void SaveCables(string file)
        {
            var book = CreateWorkbook(file);
            var sheet = book.CreateSheet();
            AddRow(sheet, GetString("CABLE_INDEX"), GetString("MARK_NAME"), GetString("MARK_VEINS"), GetString("DIAMETER"), GetString("ROUTE"));
            // Deleted cables stay in Cables until the project is saved, but are no longer in its journal.
            foreach (var cable in Project.IndexedCables.Where(x => x.SyncState != DbSyncState.Deleted))
                AddRow(sheet, cable.CableIndex, cable.MarkCable?.Name, cable.MarkCable?.Veins, (double)cable.Diameter, Project.GetRoute(cable));
            Save(book, file);
        }

        public void SaveCablesMarks(string file, IEnumerable<MarkCable> marks)
        {
            var book = CreateWorkbook(file);
            var sheet = book.CreateSheet();
            AddRow(sheet, GetString("MARK_NAME"), GetString("MARK_VEINS"), GetString("DIAMETER"));
            foreach (var mark in marks)
                AddRow(sheet, mark.Name, mark.Veins, (double)mark.ExternalDiameter);
            Save(book, file);
        }

        protected string GetString(string key)
        {
            return Strings.GetString(key, Language.CultureInfo);
        }

        protected static IWorkbook CreateWorkbook(string file)
        {
            return string.Equals(Path.GetExtension(file), ".xls", StringComparison.OrdinalIgnoreCase) ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook();
        }

        /// <summary>
        /// Appends a row below the last one: doubles go in as numbers, nulls leave the cell out.
        /// </summary>
        protected static void AddRow(ISheet sheet, params object[] values)
        {
            var row = sheet.CreateRow(sheet.PhysicalNumberOfRows);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is double number)
                    row.CreateCell(i).SetCellValue(number);
                else if (values[i] != null)
                    row.CreateCell(i).SetCellValue(values[i].ToString());
            }
        }

        protected void Save(IWorkbook book, string file)
        {
            using (var stream = File.Create(file))
                book.Write(stream);
            FileName = file;
        }
    }
}
