/*
 * Wraps one SQLite connection behind ISqlDatabase. Open builds the connection and turns on
 * foreign-key enforcement. The query and command methods then bind extra values as @0, @1 and so
 * on, with a DbType looked up from each value's runtime type in m_typeMap. Most methods catch
 * exceptions, pass them to ProcessError for logging, and return null or false instead of throwing;
 * only Open, GetDataTable and Insert also show a message. Close releases the connection and is
 * reached from both Dispose and the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common.SuiteTools;
using System.Data.SQLite;
using System.Linq;
using Common.Data.Vng.Caloric;
using Common.Interfaces.Data;


namespace Common.Data.Sql
{
    internal class SQLiteDatabase : ISqlDatabase
    {
        private string m_dbConnection;
        private SQLiteConnection m_cnn;

        /// <summary>
        /// Maps the runtime type of a value to be bound to its DbType. A value whose type has no
        /// entry makes the lookup throw KeyNotFoundException, which each calling method catches and
        /// reports.
        /// </summary>
        private readonly Dictionary<Type, DbType> m_typeMap = new Dictionary<Type, DbType>();

        public SQLiteDatabase()
        {
            m_typeMap[typeof(byte)] = DbType.Byte;
            m_typeMap[typeof(sbyte)] = DbType.SByte;
            m_typeMap[typeof(short)] = DbType.Int16;
            m_typeMap[typeof(ushort)] = DbType.UInt16;
            m_typeMap[typeof(int)] = DbType.Int32;
            m_typeMap[typeof(uint)] = DbType.UInt32;
            m_typeMap[typeof(long)] = DbType.Int64;
            m_typeMap[typeof(ulong)] = DbType.UInt64;
            m_typeMap[typeof(float)] = DbType.Single;
            m_typeMap[typeof(double)] = DbType.Double;
            m_typeMap[typeof(decimal)] = DbType.Decimal;
            m_typeMap[typeof(bool)] = DbType.Boolean;
            m_typeMap[typeof(string)] = DbType.String;
            m_typeMap[typeof(char)] = DbType.StringFixedLength;
            m_typeMap[typeof(Guid)] = DbType.Guid;
            m_typeMap[typeof(DateTime)] = DbType.DateTime;
            m_typeMap[typeof(DateTimeOffset)] = DbType.DateTimeOffset;
            m_typeMap[typeof(byte[])] = DbType.Binary;
            m_typeMap[typeof(byte?)] = DbType.Byte;
            m_typeMap[typeof(sbyte?)] = DbType.SByte;
            m_typeMap[typeof(short?)] = DbType.Int16;
            m_typeMap[typeof(ushort?)] = DbType.UInt16;
            m_typeMap[typeof(int?)] = DbType.Int32;
            m_typeMap[typeof(uint?)] = DbType.UInt32;
            m_typeMap[typeof(long?)] = DbType.Int64;
            m_typeMap[typeof(ulong?)] = DbType.UInt64;
            m_typeMap[typeof(float?)] = DbType.Single;
            m_typeMap[typeof(double?)] = DbType.Double;
            m_typeMap[typeof(decimal?)] = DbType.Decimal;
            m_typeMap[typeof(bool?)] = DbType.Boolean;
            m_typeMap[typeof(char?)] = DbType.StringFixedLength;
            m_typeMap[typeof(Guid?)] = DbType.Guid;
            m_typeMap[typeof(DateTime?)] = DbType.DateTime;
            m_typeMap[typeof(DateTimeOffset?)] = DbType.DateTimeOffset;
        }

        /// <summary>
        /// Opens at once. The bool from Open is dropped, so callers must check IsOpen.
        /// </summary>
        public SQLiteDatabase( string filePath ) : this()
        {
            Open( filePath );
        }

        /// <summary>
        /// Dispose and the finalizer both defer to Close, which does nothing once m_cnn is null, so
        /// a second call has no effect.
        /// </summary>
        ~SQLiteDatabase( )
        {
            Close();
        }
        public void Dispose()
        {
            Close();
        }
        
        public bool IsCascadingSupported => true;

        [System.Security.SecuritySafeCritical]
        private void Open( )
        {
            m_cnn.Open();
        }
        /// <summary>
        /// Builds the connection string for the file and adds New=True when the file does not
        /// exist, so a new database is created. Returns IsOpen after opening, or false after
        /// logging and showing the error.
        /// </summary>
        public bool Open( string filePath )
        {
            try
            {
                m_dbConnection = "Data Source=" + filePath + "; Version=3";
                if ( System.IO.File.Exists( filePath ) )
                {
                    m_cnn = new SQLiteConnection( m_dbConnection );
                }
                else
                {

                    m_cnn = new SQLiteConnection( m_dbConnection + "; New=True" );
                }

                Open();
                ExecuteNonQuery( "PRAGMA foreign_keys = ON" );
                return IsOpen;
            }
            catch ( Exception ex )
            {
                m_cnn.Close();
                ProcessError( ex, true );
            }
            return false;
        }
        public void Close()
        {
            // Only an open connection is released. m_cnn is then set to null so that IsOpen
            // reports false.
            if ( IsOpen )
            {
                m_cnn.Close();
                m_cnn.Dispose();
                m_cnn = null;
            }
        }

        public bool IsOpen => m_cnn != null && m_cnn.State == ConnectionState.Open;
        /// <summary>
        /// Always logs the full exception text. The message box shows only e.Message and appears
        /// only when message is true.
        /// </summary>
        private void ProcessError(Exception e, bool message = false)
        {
            ErrorLogger.Log( "Database", e.ToString() );
            if ( message )
                SuiteProps.ErrorMessageBox( e.Message );
        }

        public DataTable GetDataTable( string sql ) => GetDataTable( sql, new object[0] );

        /// <summary>
        /// Returns null when closed. On a query error it returns an empty or partly filled table
        /// after showing a message. The values are bound to @0, @1, ... in the sql.
        /// </summary>
        public DataTable GetDataTable( string sql, params object[] values )
        {
            if ( !IsOpen ) return null;

            var dt = new DataTable();
            try
            {
                using ( var cmd = new SQLiteCommand( sql, m_cnn ) )
                {
                    // The i-th value binds to @i, so values[0] fills @0, and its DbType comes from
                    // m_typeMap.
                    for ( int i = 0; i < values.Length; i++ )
                        cmd.Parameters.Add( new SQLiteParameter( "@" + i, m_typeMap[values[i].GetType()] ) { Value = values[i] } );
                    using ( var dataReader = cmd.ExecuteReader() )
                    {
                        dt.Load( dataReader );
                        dataReader.Close();
                    }
                }
            }
            catch ( Exception e )
            {
                ProcessError( e, true );
            }
            return dt;
        }

        public bool ExecuteNonQuery( string sql )
        {
            return ExecuteNonQuery(sql, out _);
        }
        /// <summary>
        /// rowsUpdated is set to 0 first so that it has a value on the closed and failing paths.
        /// Success returns true even when nothing matched: an UPDATE that touches no row gives true
        /// with rowsUpdated 0. Errors are logged but not shown.
        /// </summary>
        public bool ExecuteNonQuery( string sql, out int rowsUpdated, params object[] values )
        {
            rowsUpdated = 0;
            if ( !IsOpen ) return false;
            try
            {
                using ( var cmd = new SQLiteCommand( sql, m_cnn ) )
                {
                    for ( int i = 0; i < values.Length; i++ )
                        cmd.Parameters.Add( new SQLiteParameter( "@" + i, m_typeMap[values[i].GetType()] ) { Value = values[i] } );
                    rowsUpdated = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch ( Exception e )
            {
                ProcessError( e );
                return false;
            }
        }

        /// <summary>
        /// Runs sql without parameters and returns the first column of the first row. A null result
        /// can mean the database is closed, the query failed, or it returned no rows.
        /// </summary>
        public object ExecuteScalar( string sql )
        {
            if ( !IsOpen ) return null;
            try
            {
                using ( var cmd = new SQLiteCommand( sql, m_cnn ) )
                {
                    return cmd.ExecuteScalar();
                }
            }
            catch ( Exception e )
            {
                ProcessError( e );
            }
            return null;
        }

        public bool DoesTableExist( string tableName )
        {
            // count(*) comes back as a 64-bit integer, hence the long cast. An existing table
            // gives 1 and true, while a closed database gives null and false.
            object val = ExecuteScalar( "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='" + tableName + "'" );
            return val != null && ( long )val == 1;
        }

        public bool DoesColumnExist( string tableName, string columnName)
        {
            try
            {
                using ( var cmd = m_cnn.CreateCommand() )
                {
                    cmd.CommandText = "PRAGMA table_info('" + tableName + "')";
                    using ( var r = cmd.ExecuteReader() )
                    {
                        int nameIndex = r.GetOrdinal( "Name" );
                        while ( r.Read() )
                        {
                            if ( r.GetString( nameIndex ).Equals( columnName ) )
                                return true;
                        }

                    }
                }
            }
            catch ( Exception e )
            {
                ProcessError(e);
            }

            return false;
        }

        /// <summary>
        /// Builds CREATE TABLE from the columns dictionary as name and type pairs: {Id: INTEGER,
        /// Name: TEXT} with primaryKey Id gives "CREATE TABLE T (Id INTEGER, Name TEXT, PRIMARY KEY
        /// (Id));". An empty dictionary returns false without touching the database.
        /// </summary>
        public bool CreateTable( string name, Dictionary<string, string> columns, string primaryKey = null, string foreignKey = null, string referencedKey = null, string foreignTable = null, bool cascade = true )
        {
            if ( columns.Count < 1) return false;
            string vals = string.Join( ", ", columns.Select( n => n.Key + " " + n.Value ) );
            if ( primaryKey != null )
                vals += ", PRIMARY KEY (" + primaryKey + ")";

            // The foreign key is added only when foreignKey, referencedKey and foreignTable are
            // all given. With cascade set, updates and deletes of the referenced row then carry
            // over to this table's rows.
            if ( foreignKey != null && referencedKey != null && foreignTable != null)
            {
                vals += ", FOREIGN KEY(" + foreignKey + ") REFERENCES " + foreignTable + "(" + referencedKey + ")";
                if ( cascade ) vals += " ON UPDATE CASCADE ON DELETE CASCADE";
            }

            string sql = "CREATE TABLE " + name + " (" + vals + ");";
            return ExecuteNonQuery( sql );
        }

        /// <summary>
        /// The column name is placed in single quotes and the type is copied as given: (T, Age,
        /// INTEGER) gives "ALTER TABLE T ADD COLUMN 'Age' INTEGER".
        /// </summary>
        public bool CreateColumn( string tableName, string columnName, string type)
        {
            const string query = "ALTER TABLE {0} ADD COLUMN '{1}' {2}";
            string sql = string.Format(query, tableName, columnName, type );

            return ExecuteNonQuery( sql );
        }

        public bool CreateIndex(string name, string tableName, string columnName )
        {
            // (ix, T, Age) gives "CREATE INDEX ix ON T (Age);".
            const string query = "CREATE INDEX {0} ON {1} ({2});";

            string sql = string.Format(query, name, tableName, columnName);

            return ExecuteNonQuery(sql);
        }

        public bool Update<ValueT>(string tableName, IDictionary<string, ValueT> data, string where )
        {
            if ( !IsOpen || data.Count == 0 ) return false;

            try
            {
                // ValueT is the dictionary's declared value type, so only a string dictionary
                // takes this path; object values that happen to be strings go through the type map
                // instead.
                if ( typeof( ValueT ) == typeof( string ) )
                {
                    var vals = "";
                    int i = 0;
                    foreach ( var val in data )
                    {
                        vals += string.Format( " {0} = @{1},", val.Key, i );
                        i++;
                    }

                    // Drops the trailing comma, so " A = @0, B = @1," becomes " A = @0, B = @1".
                    vals = vals.Substring( 0, vals.Length - 1 );

                    var sql = "UPDATE " + tableName + " SET " + vals + " " +
                              ( where == null ? "" : "WHERE " + where ) + ";";

                    using ( var command = new SQLiteCommand( sql, m_cnn ) )
                    {
                        i = 0;
                        foreach ( var val in data.Values )
                        {
                            // Every value binds as text, and null is stored as an empty string.
                            command.Parameters.Add(
                                new SQLiteParameter( "@" + i, DbType.String ) { Value = ( object )val ?? "" } );
                            i++;
                        }

                        command.ExecuteNonQuery();
                    }

                    return true;
                }
                else
                {
                    var assignments = new List<string>();
                    int i = 0;
                    foreach ( var val in data )
                    {
                        assignments.Add($"{val.Key}=@{i}"); i++;
                    }
                    var vals = string.Join( ",", assignments );

                    var sql = "UPDATE " + tableName + " SET " + vals + " " +
                              ( where == null ? "" : "WHERE " + where ) + ";";

                    using ( var command = new SQLiteCommand( sql, m_cnn ) )
                    {
                        i = 0;
                        foreach ( var val in data.Values )
                        {
                            var obj = val as object;
                            // On this path a null value has no runtime type, so GetType throws and
                            // the update ends in false.
                            command.Parameters.Add(
                                new SQLiteParameter( "@" + i, m_typeMap[obj.GetType()] ) { Value = obj } );
                            i++;
                        }

                        command.ExecuteNonQuery();
                    }

                    return true;
                }
            }
            catch ( Exception e )
            {
                ProcessError( e );
            }
            return false;
        }

        public bool Delete( string tableName, string where ) => Delete( tableName, where, new object[0] );

        /// <summary>
        /// The values are bound to @0, @1, ... in where.
        /// </summary>
        public bool Delete( string tableName, string where, params object[] values )
        {
            // The affected-row count is dropped, so a delete that matches nothing still returns
            // true.
            const string query = "DELETE FROM {0} WHERE {1};";
            return ExecuteNonQuery( string.Format( query, tableName, where ), out _, values );
         }

        public long? Insert<ValueT>(string tableName, IDictionary<string, ValueT> data )
        {
            // Reuses the insert command for the follow-up query. last_insert_rowid() is evaluated
            // once per row of tableName, so every row holds the same id and the first one is
            // taken.
            long? GetLastInsertedId( SQLiteCommand command )
            {
                command.CommandText = "SELECT last_insert_rowid() FROM " + tableName;
                using ( var dt = new DataTable() )
                {
                    using ( var dataReader = command.ExecuteReader() )
                        dt.Load( dataReader );
               
                    return ( long )dt.Rows[0][0];
                }
            }

            // Returns null when closed, when given no data, or after a logged and displayed error;
            // otherwise returns the new row's id.
            if ( !IsOpen || data.Count == 0 ) return null;
            try
            {
                // Column order comes from Keys, while the values are bound by enumerating Values,
                // so both must follow the same order: {Name: A, Age: 3} gives "INSERT INTO
                // T(Name,Age) VALUES(@0,@1);".
                var columns = string.Join( ",", data.Keys.ToArray() );

                if ( typeof( ValueT ) == typeof( string ) )
                {
                    var v = string.Join( ",", data.Values.Select( ( n, idx ) => "@" + idx ).ToArray() );
                    using ( var command = new SQLiteCommand( "INSERT INTO " + tableName + "(" + columns + ") VALUES(" + v + ");", m_cnn ) )
                    {
                        int p = 0;
                        foreach ( var val in data.Values )
                        {
                            // As in Update's string path, null is stored as an empty string.
                            command.Parameters.Add( new SQLiteParameter( "@" + p, DbType.String ) { Value = ( object )val ?? "" } );
                            p++;
                        }

                        command.ExecuteNonQuery();
                        return GetLastInsertedId(command);
                    }
                }

                var q = new List<string>();
                for ( int i = 0; i < data.Count; i++ )
                    q.Add( "@" + i );
                var placeholders = string.Join( ",", q );

                using ( var command = new SQLiteCommand( "INSERT INTO " + tableName + "(" + columns + ") VALUES(" + placeholders + ");", m_cnn ) )
                {
                    int i = 0;
                    foreach ( var val in data.Values )
                    {
                        var obj = val as object;
                        // A null value cannot be bound here: GetType on it throws and Insert
                        // returns null.
                        command.Parameters.Add( new SQLiteParameter( "@" + i, m_typeMap[obj.GetType()] ) { Value = obj } );
                        i++;
                    }

                    command.ExecuteNonQuery();
                    return GetLastInsertedId( command );
                }
            }
            catch ( Exception e )
            {
                ProcessError( e, true );
            }
            return null;
        }

        /// <summary>
        /// Deletes every row of every table listed in sqlite_master but keeps the tables
        /// themselves. A failing ClearTable is only logged and does not change the true result.
        /// </summary>
        public bool ClearDatabase()
        {
            try
            {
                if ( !IsOpen )
                    return false;

                var dt = GetDataTable( "SELECT name FROM sqlite_master WHERE TYPE='table' ORDER BY name;" );
                if ( dt == null )
                    return false;

                foreach ( DataRow row in dt.Rows )
                {
                    ClearTable( row["name"].ToString() );
                }

                return true;
            }
            catch ( Exception e )
            {
                ProcessError( e );
            }

            return false;
        }

        public bool ClearTable(string table)
        {
            const string query = "DELETE FROM {0};";

            return ExecuteNonQuery(string.Format(query, table));
        }
        /// <summary>
        /// user_version is an integer that SQLite keeps in the database header, starting at 0.
        /// Unlike most methods here, this method and SetDatabaseUserVersion have no try/catch and
        /// need an open connection, so their errors reach the caller.
        /// </summary>
        public long GetDatabaseUserVersion()
        {
            using (var command = m_cnn.CreateCommand())
            {
                command.CommandText = "pragma user_version;";
                return (long)command.ExecuteScalar();
            }
        }
        public bool SetDatabaseUserVersion( long newUserVersion )
        {
            using ( var command = m_cnn.CreateCommand() )
            {
                // The number is formatted straight into the statement text, and the method returns
                // true whenever no exception is thrown.
                command.CommandText = String.Format( "pragma user_version = {0};", newUserVersion );
                command.ExecuteNonQuery();
                return true;
            }
        }
    }
}
