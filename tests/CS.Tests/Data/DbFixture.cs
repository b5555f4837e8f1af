/*
 * Shared xUnit fixture for the Data collection. It connects to the test PostgreSQL database named
 * by the CS_DB_* environment variables, falling back to local defaults. It creates the schema and
 * catalogue only when the database is empty, then loads the templates once for every test in the
 * collection. Static helpers build connection details, run raw SQL on a chosen database and make
 * unique names.
 */
using System;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.DataLayer.PgSql;
using Npgsql;
using Xunit;

namespace CS.Tests.Data
{
	/// <summary>
	/// The test database (CS_DB_* variables), given the schema and catalogue once, and its templates.
	/// </summary>
	public class DbFixture
	{
		public DbFixture()
		{
			Engine = PgSqlDbEngine.CreateInstance(Details());
			// Only an empty database is created, so a reused test database keeps the rows that
			// earlier runs left behind.
			if (Engine.IsDatabaseEmpty())
				Engine.CreateDatabase();
			Templates = new DBTemplatesSerializer(Engine).GetTemplates();
		}

		public DbEngine Engine { get; }
		public Templates Templates { get; }

		public static DbServerConnDetails Details(string database = null)
		{
			return new DbServerConnDetails
			{
				Host = env("CS_DB_HOST", "127.0.0.1"),
				Port = int.Parse(env("CS_DB_PORT", "5432")),
				UserName = env("CS_DB_USER", "cs_test"),
				Password = env("CS_DB_PASSWORD", "cs_test"),
				Database = database ?? env("CS_DB_NAME", "cs_test"),
				ServerType = DB_SERVER_TYPE.PostgreSQL
			};
		}

		/// <summary>
		/// Runs SQL as the test role on the given database (default: the test database).
		/// </summary>
		public static void Sql(string sql, string database = null)
		{
			var d = Details(database);
			// Pooling is off, so closing the connection really ends the session on the server
			// rather than returning it to a pool.
			var cs = new NpgsqlConnectionStringBuilder { Host = d.Host, Port = d.Port, Username = d.UserName, Password = d.Password, Database = d.Database, Pooling = false };
			using (var conn = new NpgsqlConnection(cs.ConnectionString))
			{
				conn.Open();
				using (var cmd = new NpgsqlCommand(sql, conn))
					cmd.ExecuteNonQuery();
			}
		}

		public static string Unique(string prefix)
		{
			// The result is the prefix plus the first ten hex digits of a new Guid; the N format
			// has no dashes, so the result has only letters, digits and the prefix's characters.
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
		}

		static string env(string name, string def)
		{
			return Environment.GetEnvironmentVariable(name) ?? def;
		}
	}

	/// <summary>
	/// Every class marked [Collection("Data")] shares this one DbFixture instance, and xUnit runs
	/// the tests of one collection one after another.
	/// </summary>
	[CollectionDefinition("Data")]
	public class DataCollection : ICollectionFixture<DbFixture> { }
}
