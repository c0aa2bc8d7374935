using System;
using System.Collections;
using System.Data;
using Microsoft.Data.Sqlite;

// The rows of a query: foreach gives the reader once per row (INTEGER columns read as Int64,
// TEXT as string, REAL as double, NULL as DBNull).
public class QueryResult : IEnumerable, IDisposable
{
	public IDataReader reader;
	SqliteCommand command;

	public QueryResult(SqliteCommand command, IDataReader reader)
	{
		this.command = command;
		this.reader = reader;
	}

	public IEnumerator GetEnumerator()
	{
		while (reader.Read())
		{
			yield return reader;
		}
	}

	public void Dispose()
	{
		reader.Dispose();
		command.Dispose();
	}
}
