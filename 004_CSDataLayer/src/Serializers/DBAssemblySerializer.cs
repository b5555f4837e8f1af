/*
 * Reads the assembly methods and the assemblies built from them, each assembly linking to two
 * methods by id, optionally filtered by the method its first side uses.
 */
using System.Collections.Generic;
using System.Linq;
using CS.BusinessLayer.ParamTables;

namespace CS.DataLayer
{
	/// <summary>
	/// Assemblies, all of them or (context key firstSide) those that start with the given method.
	/// </summary>
	public class DBAssemblySerializer
	{
		readonly DbEngine engine;
		readonly IDictionary<string, object> ctx;

		public DBAssemblySerializer(DbEngine engine, IDictionary<string, object> ctx = null)
		{
			this.engine = engine;
			this.ctx = ctx;
		}

		public List<Assembly> GetAssemblies()
		{
			object firstSide = null;
			// With no context or no firstSide key the query has no filter and no arguments; a
			// firstSide value must be an AssemblyMethod, whose Id becomes @p0.
			ctx?.TryGetValue("firstSide", out firstSide);
			var methods = GetMethods(engine);
			var sql = "SELECT * FROM Assemblies" + (firstSide != null ? " WHERE FirstSideId = @p0" : "") + " ORDER BY Id";
			// Methods are read first so both sides can be linked; an id missing from the methods
			// makes First throw.
			var assemblies = engine.Query(null, sql, r => r.Synced(new Assembly
			{
				Name = r.S("Name"),
				Image = r.S("Image"),
				FirstSide = methods.First(x => x.Id == r.L("FirstSideId")),
				SecondSide = methods.First(x => x.Id == r.L("SecondSideId"))
			}), firstSide != null ? new object[] { ((AssemblyMethod)firstSide).Id } : new object[0]);
			engine.LoadStrings(assemblies);
			return assemblies;
		}

		internal static List<AssemblyMethod> GetMethods(DbEngine engine)
		{
			var methods = engine.Query(null, "SELECT * FROM AssemblyMethods ORDER BY Id", r => r.Synced(new AssemblyMethod
			{
				PK = r.S("PK"),
				IsRVO = r.B("IsRVO"),
				IsStripRequried = r.B("IsStripRequried"),
				Image = r.S("Image")
			}));
			engine.LoadStrings(methods);
			return methods;
		}
	}
}
