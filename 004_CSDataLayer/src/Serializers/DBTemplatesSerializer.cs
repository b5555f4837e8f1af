/*
 * Loads the whole template catalogue in one pass, passing null as the transaction to each query.
 * Block templates are read first, because each frame's section template looks up its block
 * template by id in that already loaded list. Frame templates then get their assembly methods
 * through the FrameAssemblyMethods link rows. Module templates follow, and the localized strings
 * for all three lists are loaded last. Every table is read ordered by Id, so list order follows
 * the stored Ids.
 */
using System.Linq;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Utility;
using Range = CS.BusinessLayer.Range;

namespace CS.DataLayer
{
	/// <summary>
	/// The catalogue of frame, module and block templates with their strings.
	/// </summary>
	public class DBTemplatesSerializer
	{
		readonly DbEngine engine;

		public DBTemplatesSerializer(DbEngine engine)
		{
			this.engine = engine;
		}

		public Templates GetTemplates()
		{
			var templates = new Templates();
			// The block templates must be loaded before the frames are read, since each frame
			// matches its BlockTemplateId against this list.
			templates.BlockTemplates = engine.Query(null, "SELECT * FROM BlocksTemplates ORDER BY Id", r => r.Synced(new BlockTemplate
			{
				PK = r.S("PK"),
				SchemeName = r.S("SchemeName"),
				SpecFullName = r.S("SpecFullName"),
				SpecShortName = r.S("SpecShortName"),
				Width = r.I("Width"),
				Height = r.I("Height"),
				Weight = r.D("Weight"),
				Bolts = r.I("Bolts")
			}));
			var methods = DBAssemblySerializer.GetMethods(engine);
			// Each link row pairs a frame template id with an assembly method id. A frame may have
			// several links, and the ORDER BY means a frame's methods come out in AssemblyMethodId
			// order.
			var links = engine.Query(null, "SELECT * FROM FrameAssemblyMethods ORDER BY AssemblyMethodId", r => new { Frame = r.L("FrameTemplateId"), Method = r.L("AssemblyMethodId") });
			// A null BlockTemplateId, or an id with no loaded block template, leaves the section's
			// BlockTemplate null, because the lookup falls back to FirstOrDefault's default.
			templates.FrameTemplates = engine.Query(null, "SELECT * FROM FramesTemplates ORDER BY Id", r => r.Synced(new FrameTemplate
			{
				PK = r.S("PK"),
				Type = (FrameTemplate.TypeFrame)r.I("Type"),
				SubType = (FrameTemplate.FrameSubType)r.I("SubType"),
				Index = r.I("FrameIndex"),
				MaxRows = r.I("MaxRows"),
				MaxColumns = r.I("MaxColumns"),
				Spacing = new Spacing(r.D("SpacingH"), r.D("SpacingV")),
				Margin = r.Margin("Margin"),
				OperatingRange = new Range(r.I("RangeLower"), r.I("RangeUpper")),
				MarginMountRVM = r.Margin("Rvm"),
				MarginMountRVO = r.Margin("Rvo"),
				MarginMount = r.D("MarginMount"),
				HolesDiameter = r.D("HolesDiameter"),
				HolesFlangeDistance = r.D("HolesFlangeDistance"),
				InnerRoundingRadius = r.I("InnerRoundingRadius"),
				OuterRoundingRadius = r.I("OuterRoundingRadius"),
				SectionTemplate = new SectionTemplate
				{
					Width = r.D("SectionWidth"),
					Height = r.D("SectionHeight"),
					WidthSeal = r.I("WidthSeal"),
					HeightSeal = r.I("HeightSeal"),
					Oil = r.I("Oil"),
					Spacing = new Spacing(r.D("SectionSpacingH"), r.D("SectionSpacingV")),
					BlockTemplate = templates.BlockTemplates.FirstOrDefault(x => x.Id == r.NL("BlockTemplateId"))
				}
			}));
			// A frame with no link rows gets an empty list. methods.First throws if a link names a
			// method id that GetMethods did not return.
			foreach (var frame in templates.FrameTemplates)
				frame.AssemblyMethods = links.Where(x => x.Frame == frame.Id).Select(x => methods.First(m => m.Id == x.Method)).ToList();
			templates.ModuleTemplates = engine.Query(null, "SELECT * FROM ModulesTemplates ORDER BY Id", r => r.Synced(new ModuleTemplate
			{
				PK = r.S("PK"),
				AvailableTypes = r.I("AvailableTypes"),
				SizeX = r.I("SizeX"),
				SizeY = r.I("SizeY"),
				WeightCAP = r.D("WeightCAP"),
				WeightSealing = r.D("WeightSealing"),
				OperatingRange = new Range(r.I("RangeLower"), r.I("RangeUpper")),
				RoundingRadius = r.I("RoundingRadius"),
				ExcludeSize = r.I("ExcludeSize")
			}));
			// The strings are loaded only after all three lists exist, with one call for each
			// list.
			engine.LoadStrings(templates.FrameTemplates);
			engine.LoadStrings(templates.ModuleTemplates);
			engine.LoadStrings(templates.BlockTemplates);
			return templates;
		}
	}
}
