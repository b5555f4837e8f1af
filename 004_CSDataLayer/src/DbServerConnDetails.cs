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
		public string Host { get; set; }
		public int Port { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Database { get; set; }
		public DB_SERVER_TYPE ServerType { get; set; }
	}
}
