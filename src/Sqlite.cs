using System;
using Microsoft.Data.Sqlite;

// A connection to one SQLite database file, as SqliteHelper uses it.
public class Sqlite : IDisposable
{
	SqliteConnection connection;

	public Sqlite(string dbPath)
	{
		// No pooling, so closing really releases the file.
		connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbPath, Pooling = false }.ToString());
		connection.Open();
	}

	public QueryResult ExecuteQuery(string sql)
	{
		SqliteCommand command = connection.CreateCommand();
		command.CommandText = sql;
		return new QueryResult(command, command.ExecuteReader());
	}

	public int ExecuteNonQuery(string sql)
	{
		using (SqliteCommand command = connection.CreateCommand())
		{
			command.CommandText = sql;
			return command.ExecuteNonQuery();
		}
	}

	public void Close()
	{
		if (connection != null)
		{
			connection.Dispose();
			connection = null;
		}
	}

	public void Dispose()
	{
		Close();
	}
}
