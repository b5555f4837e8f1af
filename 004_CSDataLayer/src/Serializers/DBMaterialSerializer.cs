/*
 * Reads every material, in Id order, with its product type flags, then loads the strings of the
 * whole list in one call.
 */
using System.Collections.Generic;
using CS.BusinessLayer.ParamTables;

namespace CS.DataLayer
{
	public class DBMaterialSerializer
	{
		readonly DbEngine engine;

		public DBMaterialSerializer(DbEngine engine)
		{
			this.engine = engine;
		}

		public List<Material> GetMaterials()
		{
			var materials = engine.Query(null, "SELECT * FROM Materials ORDER BY Id", r => r.Synced(new Material
			{
				PK = r.S("PK"),
				IsSteel = r.B("IsSteel"),
				ProductTypes = r.I("ProductTypes"),
				DefaultProducts = r.I("DefaultProducts")
			}));
			engine.LoadStrings(materials);
			return materials;
		}
	}
}
