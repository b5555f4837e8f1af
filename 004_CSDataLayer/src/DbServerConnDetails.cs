namespace CS.DataLayer
{
	public enum DB_SERVER_TYPE
	{
		PostgreSQL,
		Oracle
	}

	/// <summary>
	/// Where the database server is and how to log in; the connection settings window edits it.
	/// </summary>
	public class DbServerConnDetails
	{
		public string Host { get; set; } = string.Empty;
		public int Port { get; set; } = 5432;
		public string UserName { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;
		public string Database { get; set; } = string.Empty;
		public DB_SERVER_TYPE ServerType { get; set; }
	}
}
