using System.Collections.Generic;
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;

namespace CS.DataLayer
{
	/// <summary>
	/// Weights of a transit's frame and of its return frame (RVO).
	/// </summary>
	public class FrameConfig : DatabaseEntity
	{
		public decimal Weight { get; set; }
		public decimal WeightRVO { get; set; }
	}

	/// <summary>
	/// Frame weights for the context's transit (its template and grid) and material; the weight
	/// row of that material wins over the row for any material.
	/// </summary>
	public class DBFrameConfigSerializer
	{
		readonly DbEngine engine;
		readonly IDictionary<string, object> ctx;

		public DBFrameConfigSerializer(DbEngine engine, IDictionary<string, object> ctx)
		{
			this.engine = engine;
			this.ctx = ctx;
		}

		/// <summary>
		/// The id is not used: the context names the frame. Null when the catalogue has no weights.
		/// </summary>
		public DatabaseEntity GetEntity(long id)
		{
			var transit = (Transit)ctx["transit"];
			var material = ctx["material"] as Material;
			int sections = transit.Rows * transit.Columns;
			var sql = "SELECT * FROM FrameWeights WHERE FrameTemplateId = @p0 AND (MaterialId = @p1 OR MaterialId IS NULL) ORDER BY MaterialId NULLS LAST";
			return engine.Query(null, sql, r => new FrameConfig
			{
				Weight = r.D("Weight") + r.D("SectionWeight") * sections,
				WeightRVO = r.D("WeightRVO") + r.D("SectionWeightRVO") * sections
			}, transit.Template.Id, material?.Id).FirstOrDefault();
		}
	}
}
