/*
 * Connects the shared DbEngine code to Oracle. It builds the connection string from the connection
 * details, turns the '@' parameter markers of the common SQL into Oracle's form, and reads the id
 * of an inserted row back through an output parameter.
 */
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace CS.DataLayer.Oracle
{
	/// <summary>
	/// Database is the service name; parameters are bound by name with Oracle's ':' prefix.
	/// </summary>
	public class OracleDbEngine : DbEngine
	{
		OracleDbEngine(DbServerConnDetails connDetails) : base(connDetails) { }

		public static DbEngine CreateInstance(DbServerConnDetails connDetails)
		{
			return new OracleDbEngine(connDetails);
		}

		protected override DbConnection CreateConnection(bool toDatabase)
		{
			// Server and database connections both use the form //host:port/service, since
			// toDatabase is not read here; connecting gives up after 10 seconds.
			var builder = new OracleConnectionStringBuilder
			{
				UserID = ConnDetails.UserName,
				Password = ConnDetails.Password,
				DataSource = string.Format("//{0}:{1}/{2}", ConnDetails.Host, ConnDetails.Port, ConnDetails.Database),
				ConnectionTimeout = 10
			};
			return new OracleConnection(builder.ConnectionString);
		}

		protected override DbCommand NewCommand(DbConnection conn, string sql)
		{
			return new OracleCommand(sql.Replace('@', ':'), (OracleConnection)conn) { BindByName = true };
		}

		protected override string SchemaScript => "oracle_schema.sql";

		/// <summary>
		/// Oracle keeps unquoted table names in upper case, and user_tables lists only the
		/// connected user's tables.
		/// </summary>
		protected override string VersionTableCountSql => "SELECT COUNT(*) FROM user_tables WHERE table_name = 'SCHEMAVERSION'";

		protected override long InsertReturningId(DbCommand cmd)
		{
			// The new row's Id is bound into the :id output parameter, whose value is read after
			// execution through its text form.
			cmd.CommandText += " RETURNING Id INTO :id";
			var id = new OracleParameter("id", OracleDbType.Int64, ParameterDirection.Output);
			cmd.Parameters.Add(id);
			cmd.ExecuteNonQuery();
			return Convert.ToInt64(id.Value.ToString());
		}
	}
}
