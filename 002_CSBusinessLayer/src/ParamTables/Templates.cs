/*
 * Holds the frame, module and block templates and picks among them. Sealing modules are filtered
 * by diameter and sorted, with one preferred pick. Other methods return the largest module that
 * fits a space without rounding, an exact or same-size module, frames sorted by section size, or a
 * module with a given rounding radius. Lookups return null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using MoreLinq;

namespace CS.BusinessLayer.ParamTables
{
    public class Templates
	{
        public List<FrameTemplate> FrameTemplates { get; set; } = new List<FrameTemplate>();
        public List<ModuleTemplate> ModuleTemplates { get; set; } = new List<ModuleTemplate>();
        public List<BlockTemplate> BlockTemplates { get; set; } = new List<BlockTemplate>();
        public List<ModuleTemplate> GetApplicableModulesTemplates(decimal diameter, out ModuleTemplate mostApplicable)
        {
            mostApplicable = null;

            // Sorted narrowest first, then widest operating range, then by coverage, so the first
            // match below is the preferred one.
            var sealingApplicable = ModuleTemplates.FindAll(x => x.IsAvailable(TypeModule.Sealing) && x.IsSealingValid(diameter))
                .OrderBy(x => x.SizeX).ThenByDescending(x => x.OperatingRange.Delta).ThenBy(x => x.OperatingRangeCoverage).ToList();

            ModuleTemplate selTemplate = null;
            ModuleTemplate selAllTemplate = null;
            sealingApplicable.ForEach(t =>
            {
                // Lowers the upper limit to the next even value below it: 60 gives 58, 61 gives
                // 60.
                var roundedDiameter = t.OperatingRange.Upper - (t.OperatingRange.Upper % 2 != 0 ? 1 : 2);
                // The first module that is not a U module and fits is preferred; otherwise the
                // first of any kind is used.
                if (!t.IsUModule && selTemplate == null && diameter <= roundedDiameter)
                {
                    selTemplate = t;
                }
                if (selAllTemplate == null && diameter <= roundedDiameter)
                {
                    selAllTemplate = t;
                }

            });

            mostApplicable = selTemplate ?? selAllTemplate;

            // The list is not narrowed by the rounded limit.
            return sealingApplicable;
        }

        public ModuleTemplate GetMaxModuleTemplate(double sizeX, double sizeY, double sectionSizeX, TypeModule type)
        {
            // Tallest first, then widest, then the smallest range delta among same-size modules.
            var maxApplicable = ModuleTemplates.FindAll(x => x.IsAvailable(type) 
                && Config.IsLessOrEqual(x.SizeX, sizeX) 
                && Config.IsLessOrEqual(x.SizeY, sizeY) 
                && x.RoundingRadius == 0)
                .OrderByDescending(x => x.SizeY).ThenByDescending(x => x.SizeX).ThenBy(x => x.OperatingRange.Delta);

            return maxApplicable.Any() ? maxApplicable.First() : null;
        }

        public ModuleTemplate GetExactModuleTemplate(ModuleTemplate sample, TypeModule type)
        {
            var exactModule = ModuleTemplates.FirstOrDefault(x => x.IsAvailable(type) && x.Equals(sample));
            if (exactModule != null)
            {
                return exactModule;
            }

            // Fallback: the same size with the smallest range delta.
            return ModuleTemplates.OrderBy(x => x.OperatingRange.Delta).FirstOrDefault(x => x.IsAvailable(type) && x.SizeX == sample.SizeX && x.SizeY == sample.SizeY);
        }

        /// <summary>
        /// NotRounded subtype matches any subtype; a null diameter skips the range check. Results run
        /// from smallest section height, then width.
        /// </summary>
        public IList<FrameTemplate> GetFrameTemplates(FrameTemplate.TypeFrame typeFrame, FrameTemplate.FrameSubType frameSubType, decimal? diameter = null)
        {
            return FrameTemplates.FindAll(x => x.Type == typeFrame 
                && (!diameter.HasValue || x.OperatingRange.IsContains(diameter.Value)) 
                && (frameSubType == FrameTemplate.FrameSubType.NotRounded || x.SubType == frameSubType))
                .OrderBy(x => x.SectionTemplate.Height).ThenBy(x => x.SectionTemplate.Width).ToList();
        }

        public ModuleTemplate GetRoundingModuleTemplate(double roundingRadius)
        {
        	// Exact equality on the radius; null when none matches.
        	return ModuleTemplates.FirstOrDefault(x => x.RoundingRadius == roundingRadius);
        }
    }
}
