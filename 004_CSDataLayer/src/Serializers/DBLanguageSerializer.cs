/*
 * Reads every stored language, in Id order, each built from its code.
 */
using System.Collections.Generic;
using CS.BusinessLayer.Localization;

namespace CS.DataLayer
{
	public class DBLanguageSerializer
	{
		readonly DbEngine engine;

		public DBLanguageSerializer(DbEngine engine)
		{
			this.engine = engine;
		}

		public List<Language> GetLanguages()
		{
			return engine.Query(null, "SELECT * FROM Languages ORDER BY Id", r => r.Synced(new Language(r.S("Code"))));
		}
	}
}
