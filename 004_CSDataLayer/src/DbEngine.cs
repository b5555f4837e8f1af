using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;

namespace CS.DataLayer
{
	/// <summary>
	/// A database server: connections, the schema and catalogue scripts, and the few row helpers the
	/// serializers share. SQL names its values @p0, @p1, ... in the order they are passed.
	/// </summary>
	public abstract class DbEngine
	{
		/// <summary>
		/// Version of the schema this program writes.
		/// </summary>
		public const int DATABASE_VERSION = 1;

		protected DbEngine(DbServerConnDetails connDetails)
		{
			ConnDetails = connDetails;
		}

		public DbServerConnDetails ConnDetails { get; }

		/// <summary>
		/// True when the server answers; with checkDatabase the configured database must open too.
		/// </summary>
		public bool CheckConnection(ref string errMessage, bool checkDatabase)
		{
			try
			{
				using (var conn = CreateConnection(checkDatabase))
					conn.Open();
				return true;
			}
			catch (Exception e)
			{
				errMessage = e.Message;
				return false;
			}
		}

		protected abstract DbConnection CreateConnection(bool toDatabase);
		protected abstract string SchemaScript { get; }
		protected abstract string VersionTableCountSql { get; }
		protected abstract long InsertReturningId(DbCommand cmd);

		protected virtual DbCommand NewCommand(DbConnection conn, string sql)
		{
			var cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			return cmd;
		}

		#region Schema
		/// <summary>
		/// No schema-version table yet.
		/// </summary>
		public bool IsDatabaseEmpty()
		{
			return Convert.ToInt32(Scalar(null, VersionTableCountSql)) == 0;
		}

		/// <summary>
		/// Writes the schema, the catalogue and the schema version in one transaction.
		/// </summary>
		public void CreateDatabase()
		{
			Write(tx =>
			{
				foreach (var sql in script(SchemaScript).Concat(script("catalogue.sql")))
					Exec(tx, sql);
				Exec(tx, "INSERT INTO SchemaVersion (Version) VALUES (@p0)", DATABASE_VERSION);
				return true;
			});
		}

		public int GetDatabaseVersion()
		{
			return Convert.ToInt32(Scalar(null, "SELECT MAX(Version) FROM SchemaVersion"));
		}

		static IEnumerable<string> script(string name)
		{
			string text;
			using (var stream = typeof(DbEngine).Assembly.GetManifestResourceStream("CS.DataLayer.Sql." + name))
			using (var reader = new StreamReader(stream))
				text = reader.ReadToEnd();
			var lines = text.Split('\n').Where(x => !x.TrimStart().StartsWith("--"));
			return string.Join("\n", lines).Split(';').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
		}
		#endregion

		#region Rows
		DbConnection open()
		{
			var conn = CreateConnection(true);
			conn.Open();
			return conn;
		}

		DbCommand command(DbConnection conn, DbTransaction tx, string sql, object[] values)
		{
			var cmd = NewCommand(conn, sql);
			cmd.Transaction = tx;
			for (int i = 0; i < values.Length; i++)
			{
				var p = cmd.CreateParameter();
				p.ParameterName = "p" + i;
				var v = values[i];
				p.Value = v == null ? DBNull.Value : v is bool b ? (b ? 1 : 0) : v is Enum ? Convert.ToInt32(v) : v;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		/// <summary>
		/// Runs the work in one transaction on its own connection; false from the work rolls back.
		/// </summary>
		internal bool Write(Func<DbTransaction, bool> work)
		{
			using (var conn = open())
			using (var tx = conn.BeginTransaction())
			{
				if (!work(tx))
				{
					tx.Rollback();
					return false;
				}
				tx.Commit();
				return true;
			}
		}

		/// <summary>
		/// Reads rows inside the transaction, or on a connection of its own when tx is null.
		/// </summary>
		internal List<T> Query<T>(DbTransaction tx, string sql, Func<DbDataReader, T> map, params object[] values)
		{
			var conn = tx != null ? tx.Connection : open();
			try
			{
				using (var cmd = command(conn, tx, sql, values))
				using (var reader = cmd.ExecuteReader())
				{
					var list = new List<T>();
					while (reader.Read())
						list.Add(map(reader));
					return list;
				}
			}
			finally
			{
				if (tx == null)
					conn.Dispose();
			}
		}

		internal object Scalar(DbTransaction tx, string sql, params object[] values)
		{
			return Query(tx, sql, r => r.GetValue(0), values).FirstOrDefault();
		}

		internal int Exec(DbTransaction tx, string sql, params object[] values)
		{
			using (var cmd = command(tx.Connection, tx, sql, values))
				return cmd.ExecuteNonQuery();
		}

		internal long Insert(DbTransaction tx, string table, string columns, object[] values)
		{
			var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, columns, string.Join(", ", values.Select((x, i) => "@p" + i)));
			using (var cmd = command(tx.Connection, tx, sql, values))
				return InsertReturningId(cmd);
		}

		internal static string TableOf(Type type)
		{
			return type.GetCustomAttribute<TableAttribute>().Name;
		}

		/// <summary>
		/// Fills the strings of the entities from the translations of their table.
		/// </summary>
		internal void LoadStrings<T>(IList<T> entities) where T : LocalizableEntity
		{
			if (entities.Count == 0)
				return;
			var sql = "SELECT t.EntityId, l.Code, t.StringType, t.Param, t.Value FROM Translations t JOIN Languages l ON l.Id = t.LanguageId WHERE t.TableName = @p0";
			var args = new List<object> { TableOf(typeof(T)) };
			if (entities.Count == 1)
			{
				sql += " AND t.EntityId = @p1";
				args.Add(entities[0].Id);
			}
			var byId = entities.ToDictionary(x => x.Id);
			foreach (var row in Query(null, sql, r => new { Id = r.L("EntityId"), Code = r.S("Code"), Type = r.I("StringType"), Param = r.I("Param"), Value = r.S("Value") }, args.ToArray()))
			{
				T entity;
				if (byId.TryGetValue(row.Id, out entity))
					entity.Strings[new Translation(new Language(row.Code), (StringType)row.Type, row.Param)] = row.Value;
			}
		}
		#endregion
	}

	internal static class DbReaderExtensions
	{
		public static long L(this DbDataReader r, string column) { return Convert.ToInt64(r[column]); }
		public static int I(this DbDataReader r, string column) { return Convert.ToInt32(r[column]); }
		// Dividing by 1.000... drops the column's trailing zeros, so 40.00 reads back as 40.
		public static decimal D(this DbDataReader r, string column) { return Convert.ToDecimal(r[column]) / 1.0000000000000000000000000000m; }
		public static bool B(this DbDataReader r, string column) { return Convert.ToInt32(r[column]) != 0; }
		public static DateTime T(this DbDataReader r, string column) { return Convert.ToDateTime(r[column]); }

		public static string S(this DbDataReader r, string column)
		{
			var v = r[column];
			return v is DBNull ? string.Empty : (string)v;
		}

		public static long? NL(this DbDataReader r, string column)
		{
			var v = r[column];
			return v is DBNull ? (long?)null : Convert.ToInt64(v);
		}

		public static double? ND(this DbDataReader r, string column)
		{
			var v = r[column];
			return v is DBNull ? (double?)null : Convert.ToDouble(v);
		}

		public static Margin Margin(this DbDataReader r, string prefix)
		{
			return new Margin { Left = r.D(prefix + "Left"), Top = r.D(prefix + "Top"), Right = r.D(prefix + "Right"), Bottom = r.D(prefix + "Bottom") };
		}

		/// <summary>
		/// Gives the entity its Id and stored version and marks it in sync.
		/// </summary>
		public static T Synced<T>(this DbDataReader r, T entity) where T : DatabaseEntity
		{
			entity.Id = r.L("Id");
			entity.SetInSyncState(r.L("Version"));
			return entity;
		}
	}
}
