/*
 * Connects the shared DbEngine code to PostgreSQL, building Npgsql connection strings and reading
 * the id of an inserted row from the row the insert returns.
 */
using System;
using System.Data.Common;
using Npgsql;

namespace CS.DataLayer.PgSql
{
	public class PgSqlDbEngine : DbEngine
	{
		PgSqlDbEngine(DbServerConnDetails connDetails) : base(connDetails) { }

		public static DbEngine CreateInstance(DbServerConnDetails connDetails)
		{
			return new PgSqlDbEngine(connDetails);
		}

		/// <summary>
		/// Without the database the server's own "postgres" database answers for the server.
		/// </summary>
		protected override DbConnection CreateConnection(bool toDatabase)
		{
			var builder = new NpgsqlConnectionStringBuilder
			{
				Host = ConnDetails.Host,
				Port = ConnDetails.Port,
				Username = ConnDetails.UserName,
				Password = ConnDetails.Password,
				Database = toDatabase ? ConnDetails.Database : "postgres",
				Timeout = 10
			};
			return new NpgsqlConnection(builder.ConnectionString);
		}

		protected override string SchemaScript => "pgsql_schema.sql";

		/// <summary>
		/// PostgreSQL folds unquoted names to lower case, so the table is looked for as
		/// schemaversion in the current schema.
		/// </summary>
		protected override string VersionTableCountSql =>
			"SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = 'schemaversion'";

		protected override long InsertReturningId(DbCommand cmd)
		{
			// RETURNING makes the insert yield one row with one column, which ExecuteScalar reads.
			cmd.CommandText += " RETURNING Id";
			return Convert.ToInt64(cmd.ExecuteScalar());
		}
	}
}
