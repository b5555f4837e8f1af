/*
 * Column holds an optional zero-based spreadsheet column position with its content, and Scheme
 * groups the columns that map to cable fields, plus a route delimiter. Scheme's two validation
 * properties return a resource error message when required columns are missing, or null when the
 * mapping is usable.
 */
using System;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Properties;
namespace CS.BusinessLayer.Excel
{
    public class Column
    {
        public Column()
        {
        }

        public Column(int pos, string content)
        {
            Position = pos;
            Content = content;
        }

        /// <summary>
        /// A column counts as empty only when no position is set, whatever its Content holds.
        /// </summary>
        public bool IsEmpty => !Position.HasValue;
        public override string ToString()
        {
            // Position is stored zero-based but shown one-based: position 0 with content "Mark" is
            // formatted with 1 and "Mark".
            return IsEmpty ? string.Empty : string.Format(Resources.EXCEL_COLUMN_DESCRIPTION_FORMAT, Position + 1, Content);
        }

        public int? Position { get; set; }
        public string Content { get; set; }
    }

    public class Scheme
    {
        public Scheme()
        {
            // The route delimiter defaults to a hyphen until a caller changes it.
            RouteDelimiter = "-";
        }

        public Column Index { get; set; }
        public Column MarkName { get; set; }
        public Column MarkVeins { get; set; }
        public Column Diameter { get; set; }
        public Column Route { get; set; }
        public string RouteDelimiter { get; set; }

        public string CablesValidationError
        {
            get
            {
                // Cables need an index and then either a diameter or both mark columns: index plus
                // diameter passes, while index plus mark name only fails.
                if (Index == null || Index.IsEmpty)
                    return Resources.ERROR_CABLE_INDEX_EMPTY;
                if (Diameter == null || Diameter.IsEmpty)
                    if (MarkName == null || MarkName.IsEmpty || MarkVeins == null || MarkVeins.IsEmpty)
                        return Resources.ERROR_CABLE_MARK_AND_DIAMETER_EMPTY;
                return null;
            }
        }

        public string MarksValidationError
        {
            get
            {
                // Marks need diameter, mark name and mark veins all set; any one missing fails.
                if (Diameter == null || Diameter.IsEmpty ||
                    MarkName == null || MarkName.IsEmpty ||
                    MarkVeins == null || MarkVeins.IsEmpty)
                    return Resources.ERROR_MARK_NAME_VEINS_DIAMETER_EMPTY;
                // Null means the mapping passed validation.
                return null;
            }
        }
    }
}
