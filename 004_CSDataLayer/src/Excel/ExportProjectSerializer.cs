using System;
using System.Collections.Generic;
using System.Linq;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Containers;
using NPOI.SS.UserModel;

namespace CS.DataLayer.Excel
{
    /// <summary>
    /// Writes the specification of the project as a workbook: the rows of the whole project and,
    /// unless IsShort, the rows of each transit, with the same rows, order and weights as the
    /// specification preview.
    /// </summary>
    public class ExportProjectSerializer : ExportSerializer
    {
        private readonly DbEngine _engine;

        public ExportProjectSerializer(DbEngine engine)
        {
            _engine = engine;
        }

        public bool IsShort { get; set; }

        public void SaveProject(string file)
        {
            var book = CreateWorkbook(file);
            var sheet = book.CreateSheet();
            AddRow(sheet, GetString("TITLE"), Project.Name);
            AddRow(sheet, "N", GetString("NAME"), GetString("COUNT"), GetString("UNIT"), GetString("WEIGHT"));
            addRows(sheet, GetRows(Project.ActiveTransits, true));
            if (!IsShort)
                foreach (var transit in Project.ActiveTransits)
                {
                    AddRow(sheet);
                    AddRow(sheet, null, transit.GetFullSchemeName(Language));
                    addRows(sheet, GetRows(new List<Transit> { transit }, false));
                }
            Save(book, file);
        }

        /// <summary>
        /// Numbered rows, then the total weight when there is one; a row without a unit weight has
        /// no weight.
        /// </summary>
        private void addRows(ISheet sheet, IList<(string Title, double Count, bool IsStrip, double Weight)> rows)
        {
            for (int i = 0; i < rows.Count; i++)
                AddRow(sheet, (double)(i + 1), rows[i].Title, rows[i].Count, GetString(rows[i].IsStrip ? "M" : "PCS"), rows[i].Weight > 0 ? (object)rows[i].Weight : null);
            var total = rows.Sum(x => x.Weight);
            if (total > 0)
                AddRow(sheet, null, GetString("TOTAL_WEIGHT"), null, null, total);
        }

        /// <summary>
        /// Frames, return frames, modules, blocks, anchor plates, tape, grease, and for the whole
        /// project the clamping device of each block template; equal titles merge into the first.
        /// Tape is counted in 10 cm pieces and given in metres.
        /// </summary>
        internal IList<(string Title, double Count, bool IsStrip, double Weight)> GetRows(IList<Transit> transits, bool isProject)
        {
            var info = new Counter<SpecEntity>();
            foreach (var transit in transits)
                info.Add(new SpecEntity(transit.GetFrameName(true, Language), frameWeight(transit, false)), transit.AssemblyCoeff);
            foreach (var transit in transits.Where(x => x.Assembly != null && x.Assembly.SecondSide.IsRVO))
                info.Add(new SpecEntity(string.Format(GetString("RETURN_FRAME"), transit.GetRVOName(true, Language)), frameWeight(transit, true)));

            var modules = new List<Module>();
            foreach (var transit in transits)
            {
                modules.AddRange(transit.GetModulesForSpec(Language));
                if (transit.Assembly != null && transit.Assembly.IsDuplication)
                    modules.AddRange(transit.GetModulesForSpec(Language));
            }
            foreach (var module in modules.OrderBy(m => m.IsCap).ThenByDescending(m => m.SizeX))
                info.Add(new SpecEntity(module.SpecFullName, module.WeightForSpec));

            foreach (var transit in transits.Where(x => x.Template.SectionTemplate.BlockTemplate != null))
            {
                var template = transit.Template.SectionTemplate.BlockTemplate;
                var material = transit.BlocksMaterial != null && (transit.BlocksMaterial.DefaultProducts & (int)ProductType.Block) == 0
                    ? " " + transit.BlocksMaterial.GetString(Language)
                    : string.Empty;
                info.Add(new SpecEntity(template.GetString(Language) + material, template.Weight), transit.Sections.Count * transit.AssemblyCoeff);
            }
            foreach (var transit in transits.Where(x => x.Template.Type != FrameTemplate.TypeFrame.Pedestal))
            {
                var anchors = new AnchorPlatesCalc(transit).Calculate();
                if (anchors > 0)
                    info.Add(new SpecEntity(transit.GetAnchorName(true, Language), transit.Template.WeightAnchor), anchors * transit.AssemblyCoeff);
            }
            foreach (var transit in transits.Where(x => x.Assembly != null && x.Assembly.FirstSide.IsStripRequried))
                info.Add(new SpecEntity(GetString("SEALING_TAPE"), Transit.SEALING_STRIP_WEIGHT) { IsStrip = true }, transit.RequiedStripLength10Sm * transit.AssemblyCoeff);
            foreach (var transit in transits)
                info.Add(new SpecEntity(GetString("SEALING_GREASE"), Transit.SEALING_GREASE_WEIGHT), (transit.Template.IsRound ? 1 : transit.Sections.Count) * transit.AssemblyCoeff);
            if (isProject && Project.UseClampingDevice)
                foreach (var template in transits.Select(x => x.Template.SectionTemplate.BlockTemplate).Where(x => x != null).Distinct())
                    info.Add(new SpecEntity(string.Format(GetString("CLAMPING_DEVICE_FORMAT"), template.Width), template.WeightClampingDevice));

            return info.Items.Select(x =>
            {
                var count = x.Object.IsStrip ? Math.Round(x.Count / 10d, 1) : x.Count;
                return (x.Object.Title, count, x.Object.IsStrip, (double)x.Object.Weight * count);
            }).ToList();
        }

        /// <summary>
        /// The weight of the frame, or of its return frame, in its material from the frame weights
        /// table; 0 when the table has none.
        /// </summary>
        private decimal frameWeight(Transit transit, bool isRVO)
        {
            var keyValues = new Dictionary<string, object>
            {
                { "transit", transit },
                { "material", isRVO ? transit.RVOMaterial : transit.FrameMaterial },
            };
            var config = new DBFrameConfigSerializer(_engine, keyValues).GetEntity(0) as FrameConfig;
            if (config == null)
                return 0;
            return isRVO ? config.WeightRVO : config.Weight;
        }

        /// <summary>
        /// A row of the specification; rows are equal by title, and the first one keeps its weight.
        /// </summary>
        private class SpecEntity
        {
            public SpecEntity(string title, decimal weight)
            {
                Title = title;
                Weight = weight;
            }

            public string Title { get; }
            public decimal Weight { get; }
            public bool IsStrip { get; set; }

            public override bool Equals(object obj)
            {
                return obj is SpecEntity entity && entity.Title == Title;
            }

            public override int GetHashCode()
            {
                return Title.GetHashCode();
            }
        }
    }
}
