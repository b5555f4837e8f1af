using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.DataLayer.Excel;
using CS.Engine.Geometry;

namespace CS.DataLayer.Drawings
{
    /// <summary>
    /// Writes the project as an R12 DXF drawing (millimetres) on a sheet read from its frame file:
    /// the transits in a grid above the title block at one scale 1:N, each with its frame, sections,
    /// blocks, modules, cables, flange holes and name, and the title block filled with the project's
    /// strings in Language. Texts other than ASCII are written as \U+XXXX.
    /// </summary>
    public class DxfSerializer
    {
        public static readonly string FRAMES_FOLDER = Path.Combine(AppContext.BaseDirectory, "Drawings", "Frames");

        // The sheet as a portrait one: the binding margin, the other margins, the title block size.
        private const double BINDING = 20, MARGIN = 5, BLOCK_WIDTH = 185, BLOCK_HEIGHT = 55;
        // Paper room for the name of each transit; the hole count of a round flange.
        private const double NAME_ROOM = 8, TEXT_HEIGHT = 2.5, NAME_HEIGHT = 3.5;
        private const int ROUND_HOLES = 8;

        /// <summary>
        /// Fields of the title block, from its left bottom corner.
        /// </summary>
        private static readonly (StringType Type, double X, double Y)[] TITLE_BLOCK =
        {
            (StringType.APPRV_LBL, 1, 1.5), (StringType.APPRV, 18, 1.5),
            (StringType.NCTL_LBL, 1, 6.5), (StringType.NCTL, 18, 6.5),
            (StringType.TCTL_LBL, 1, 11.5), (StringType.TCTL, 18, 11.5),
            (StringType.CHECK_LBL, 1, 16.5), (StringType.CHECK, 18, 16.5),
            (StringType.DEV_LBL, 1, 21.5), (StringType.DEV, 18, 21.5),
            (StringType.CHNG_LBL, 1, 26.5), (StringType.LIST_LBL1, 8, 26.5), (StringType.DOC_NO, 18, 26.5),
            (StringType.SIGN_LBL, 41, 26.5), (StringType.DATE_LBL, 56, 26.5),
            (StringType.LITERA_LBL, 136, 36.5), (StringType.WEIGHT_LBL, 151, 36.5), (StringType.SCALE_LBL, 168, 36.5),
            (StringType.LITERA_1, 136, 26.5), (StringType.LITERA_2, 141, 26.5), (StringType.LITERA_3, 146, 26.5),
            (StringType.LIST_LBL2, 136, 16.5), (StringType.LISTS_LBL, 156, 16.5),
        };

        /// <summary>
        /// Fields of the side column in the binding margin, from its left bottom corner, read upwards.
        /// </summary>
        private static readonly (StringType Type, double X, double Y)[] SIDE_COLUMN =
        {
            (StringType.IND_NO_SIGN_LBL, 4, 2), (StringType.IND_NO_SIGN, 11, 2),
            (StringType.SIGN_AND_DATE1_LBL, 4, 27), (StringType.SIGN_AND_DATE1, 11, 27),
            (StringType.INVENTORY_NO_LBL, 4, 62), (StringType.INVENTORY_NO, 11, 62),
            (StringType.INVENTORY_NO_DUP_LBL, 4, 87), (StringType.INVENTORY_NO_DUP, 11, 87),
            (StringType.SIGN_AND_DATE2_LBL, 4, 112), (StringType.SIGN_AND_DATE2, 11, 112),
        };

        private readonly DbEngine _engine;
        private StringBuilder _out;
        // Paper position of the model origin, and paper millimetres per model millimetre.
        private double _x0, _y0, _scale;

        public DxfSerializer(DbEngine engine)
        {
            _engine = engine;
        }

        public Language Language { get; set; }

        /// <summary>
        /// False when the sheet file is missing or has no ENTITIES section.
        /// </summary>
        public bool Save(string file, Project project, DrawingFrame frame)
        {
            var sheetFile = Path.Combine(FRAMES_FOLDER, frame.FileName);
            if (!File.Exists(sheetFile))
                return false;
            var pairs = File.ReadAllLines(sheetFile).Select(x => x.Trim()).Chunk(2).Where(x => x.Length == 2).ToList();
            int start = pairs.FindIndex(x => x[0] == "2" && x[1] == "ENTITIES") + 1;
            int end = start == 0 ? -1 : pairs.FindIndex(start, x => x[0] == "0" && x[1] == "ENDSEC");
            if (end < 0)
                return false;
            var sheet = pairs.GetRange(start, end - start);
            double width = sheet.Where(x => x[0] == "10" || x[0] == "11").Max(x => parse(x[1]));
            double height = sheet.Where(x => x[0] == "20" || x[0] == "21").Max(x => parse(x[1]));

            _out = new StringBuilder("0\nSECTION\n2\nHEADER\n9\n$ACADVER\n1\nAC1009\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n");
            sheet.ForEach(x => _out.Append(x[0]).Append('\n').Append(x[1]).Append('\n'));

            // Portrait sheet coordinates to the sheet's own: a turned sheet is a portrait one turned left.
            bool turned = frame.IsTitleBlockTurned;
            double portraitWidth = turned ? height : width, portraitHeight = turned ? width : height;
            Func<double, double, (double X, double Y)> toSheet = (u, v) => turned ? (width - v, u) : (u, v);
            var a = toSheet(BINDING, MARGIN + BLOCK_HEIGHT);
            var b = toSheet(portraitWidth - MARGIN, portraitHeight - MARGIN);
            var denominator = drawTransits(project, Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));

            Action<double, double, double, string> field = (u, v, angle, value) =>
            {
                var p = toSheet(u, v);
                text(p.X, p.Y, TEXT_HEIGHT, angle + (turned ? 90 : 0), value);
            };
            double blockX = portraitWidth - MARGIN - BLOCK_WIDTH;
            foreach (var f in TITLE_BLOCK)
                field(blockX + f.X, MARGIN + f.Y, 0, project.GetString(Language, f.Type, 0));
            foreach (var f in SIDE_COLUMN)
                field(BINDING - 12 + f.X, MARGIN + f.Y, 90, project.GetString(Language, f.Type, 0));
            field(blockX + 67, MARGIN + 26.5, 0, project.Name);
            field(blockX + 168, MARGIN + 26.5, 0, "1:" + denominator);
            var weight = new ExportProjectSerializer(_engine) { Project = project, Language = Language }.GetRows(project.ActiveTransits, true).Sum(x => x.Weight);
            field(blockX + 151, MARGIN + 26.5, 0, weight.ToString("0.###", CultureInfo.InvariantCulture));

            _out.Append("0\nENDSEC\n0\nEOF\n");
            File.WriteAllText(file, _out.ToString(), Encoding.ASCII);
            return true;
        }

        /// <summary>
        /// Lays the transits out in a grid of nearly square shape over the area, each centred in
        /// its cell under its name, at the smallest whole denominator that fits them all.
        /// </summary>
        private double drawTransits(Project project, double left, double bottom, double width, double height)
        {
            var transits = project.ActiveTransits;
            int count = transits.Count;
            if (count == 0)
                return 1;
            int columns = (int)Math.Ceiling(Math.Sqrt(count)), rows = (count + columns - 1) / columns;
            double cellWidth = width / columns, cellHeight = height / rows;
            double denominator = Math.Max(1, Math.Ceiling(Math.Max(transits.Max(x => x.SizeX) / (cellWidth - NAME_ROOM),
                transits.Max(x => x.SizeY) / (cellHeight - NAME_ROOM))));
            _scale = 1 / denominator;
            for (int i = 0; i < count; i++)
            {
                var transit = transits[i];
                double x = left + i % columns * cellWidth + (cellWidth - transit.SizeX * _scale) / 2;
                double y = bottom + height - (i / columns + 1) * cellHeight + (cellHeight - NAME_ROOM - transit.SizeY * _scale) / 2;
                _x0 = x - transit.LeftBottom.X * _scale;
                _y0 = y - transit.LeftBottom.Y * _scale;
                drawTransit(transit);
                text(x, y + transit.SizeY * _scale + 2, NAME_HEIGHT, 0, transit.Name);
            }
            return denominator;
        }

        private void drawTransit(Transit transit)
        {
            var template = transit.Template;
            if (template.IsRound)
            {
                circle(transit.Center, transit.SizeY / 2);
                if (!transit.Margin.IsEmpty)
                    circle(transit.Center, transit.SizeY / 2 - (double)transit.Margin.Bottom);
            }
            else
            {
                rect(transit, new CornerRadius(template.OuterRoundingRadius));
                foreach (var section in transit.Sections.Values)
                    rect(section, section.GetCornersRadiuses(template.InnerRoundingRadius));
            }
            foreach (var block in transit.Blocks.Where(x => x.IsPlaced))
                rect(block, block.Corners);
            foreach (var module in transit.Modules.Where(x => x.IsPlaced))
            {
                rect(module, module.Corners);
                if (module.IsWithCable)
                    circle(module.Center, (double)module.Cable.Diameter / 2);
            }
            foreach (var hole in transit.GetHoles(template.IsNormal ? transit.Columns - 1 : (template.IsRound ? ROUND_HOLES : 0), transit.Rows - 1))
                circle(hole.Center, hole.SizeX / 2);
        }

        #region entities

        private void rect(DesignEntity entity, CornerRadius c)
        {
            double x = entity.LeftBottom.X, y = entity.LeftBottom.Y, w = entity.SizeX, h = entity.SizeY;
            line(x + c.BottomLeft, y, x + w - c.BottomRight, y);
            line(x + w, y + c.BottomRight, x + w, y + h - c.TopRight);
            line(x + w - c.TopRight, y + h, x + c.TopLeft, y + h);
            line(x, y + h - c.TopLeft, x, y + c.BottomLeft);
            corner(x + c.BottomLeft, y + c.BottomLeft, c.BottomLeft, 180);
            corner(x + w - c.BottomRight, y + c.BottomRight, c.BottomRight, 270);
            corner(x + w - c.TopRight, y + h - c.TopRight, c.TopRight, 0);
            corner(x + c.TopLeft, y + h - c.TopLeft, c.TopLeft, 90);
        }

        private void line(double x1, double y1, double x2, double y2)
        {
            write("LINE", 10, _x0 + x1 * _scale, 20, _y0 + y1 * _scale, 11, _x0 + x2 * _scale, 21, _y0 + y2 * _scale);
        }

        private void circle(Position center, double radius)
        {
            if (radius > 0)
                write("CIRCLE", 10, _x0 + center.X * _scale, 20, _y0 + center.Y * _scale, 40, radius * _scale);
        }

        /// <summary>
        /// A quarter arc, counter-clockwise from the start angle; none for a radius of 0.
        /// </summary>
        private void corner(double x, double y, double radius, double startAngle)
        {
            if (radius > 0)
                write("ARC", 10, _x0 + x * _scale, 20, _y0 + y * _scale, 40, radius * _scale, 50, startAngle, 51, startAngle + 90);
        }

        private void text(double x, double y, double height, double angle, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            var escaped = string.Concat(value.Select(ch => ch < 128 ? ch.ToString() : string.Format("\\U+{0:X4}", (int)ch)));
            write("TEXT", 10, x, 20, y, 40, height, 50, angle, 1, escaped);
        }

        private void write(string type, params object[] codesAndValues)
        {
            _out.Append("0\n").Append(type).Append("\n8\n0\n");
            for (int i = 0; i < codesAndValues.Length; i += 2)
            {
                var value = codesAndValues[i + 1] is double number ? number.ToString("0.###", CultureInfo.InvariantCulture) : codesAndValues[i + 1];
                _out.Append(codesAndValues[i]).Append('\n').Append(value).Append('\n');
            }
        }

        private static double parse(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
