/*
 * A SQL layer that opens with a connection string. It creates tables, columns and indexes, checks
 * whether tables and columns exist, and returns query results as a DataTable. Rows go in and out
 * as dictionaries of column values: Insert returns a nullable long, while Update and Delete take
 * where strings, and Update's where defaults to null. A user version for the database can be read
 * and set as a long.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Common.Interfaces.Data
{
	public interface ISqlDatabase : IDisposable
	{
		bool Open(string connectString);

		void Close();

		bool IsOpen { get; }

		bool IsCascadingSupported { get; }

		/// <summary>
		/// The foreign-key arguments are optional strings, and cascade defaults to true;
		/// IsCascadingSupported reports whether the backend can cascade.
		/// </summary>
		bool CreateTable(string tableName, Dictionary<string, string> columns, string primaryKey = null, string foreignKey = null, string referencedKey = null, string foreignTable = null, bool cascade = true);

		bool CreateColumn(string tableName, string columnName, string type);

		bool CreateIndex(string indexName, string tableName, string columnName);

		DataTable GetDataTable(string sql);

		bool DoesTableExist(string tableName);

		bool DoesColumnExist(string tableName, string columnName);

		long GetDatabaseUserVersion();

		bool SetDatabaseUserVersion(long newUserVersion);

		long? Insert<ValueT>(string tableName, IDictionary<string, ValueT> rowData);

		bool Update<ValueT>(string tableName, IDictionary<string, ValueT> rowData, string where = null);

		bool Delete(string tableName, string where);
	}
}
