// Stands in for SQL Server Compact 3.5 (System.Data.SqlServerCe), which no registry serves. Only the
// members the meta-database (203_MetaDB) calls are here. The database file is an SQLite file, run
// through Mono.Data.Sqlite: SQL text runs as it is, except that CREATE TABLE takes the Compact
// dialect (INT IDENTITY columns number themselves, text columns compare ignoring case as Compact's
// default collation does). Table-direct commands give result sets that read a table in the order
// of a named index (or its primary key), seek on that index, insert and update rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Each SqlCeResultSet is a forward-only cursor built from repeated SELECTs over SQLite. Each
	/// SELECT is ordered by the index columns plus rowid and limited to one page, and the next page
	/// starts after the key of the last row read. Compact instead uses a native index cursor.
	/// </summary>
	public enum ResultSetOptions
	{
		None		= 0,
		Updatable	= 1,
		Scrollable	= 2,
	}

	public enum DbInsertOptions
	{
		KeepCurrentPosition		= 0,
		PositionOnInsertedRow	= 1,
	}

	public enum DbSeekOptions
	{
		FirstEqual	= 0,
	}

	public enum DbRangeOptions
	{
		ExcludeNulls	= 0,
	}

	public enum RepairOption
	{
		RecoverCorruptedRows	= 0,
	}

	static class ConnectionStrings
	{
		public static string DataSource(string connectionString)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			object dataSource;
			if(!builder.TryGetValue("Data Source", out dataSource) || string.IsNullOrEmpty(dataSource as string))
				throw new ArgumentException("The connection string names no Data Source: " + connectionString);
			return (string)dataSource;
		}

		public static SqliteConnection OpenSqlite(string path)
		{
			var connection = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=30");
			connection.Open();
			// Compact writes its file in the background at an interval; SQLite need not wait for the disk either.
			using(var pragma = connection.CreateCommand())
			{
				pragma.CommandText = "PRAGMA synchronous=OFF";
				pragma.ExecuteNonQuery();
			}
			return connection;
		}
	}

	public sealed class SqlCeEngine : IDisposable
	{
		readonly string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public void CreateDatabase()
		{
			var path = ConnectionStrings.DataSource(this.connectionString);
			// An existing file gives an IOException in this stub, whereas Compact's CreateDatabase
			// throws a SqlCeException.
			if(File.Exists(path))
				throw new IOException("The database file already exists: " + path);
			ConnectionStrings.OpenSqlite(path).Dispose();
		}

		/// <summary>Rebuilds the indexes of the file from its rows.</summary>
		public void Repair(string connectionString, RepairOption option)
		{
			// The RepairOption is ignored. REINDEX only rebuilds the indexes and does not recover
			// or drop corrupted rows, unlike Compact's repair with RecoverCorruptedRows.
			Run(connectionString ?? this.connectionString, "REINDEX");
		}

		/// <summary>Rewrites the file without its free pages.</summary>
		public void Compact(string connectionString)
		{
			Run(connectionString ?? this.connectionString, "VACUUM");
		}

		static void Run(string connectionString, string statement)
		{
			var path = ConnectionStrings.DataSource(connectionString);
			if(!File.Exists(path))
				throw new FileNotFoundException("The database file cannot be found", path);
			using(var connection = ConnectionStrings.OpenSqlite(path))
			using(var command = connection.CreateCommand())
			{
				command.CommandText = statement;
				command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
		}
	}

	public sealed class SqlCeConnection : IDisposable
	{
		SqliteConnection sqlite;

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; private set; }

		internal SqliteConnection Sqlite
		{
			get
			{
				if(this.sqlite == null)
					throw new InvalidOperationException("The connection is not open");
				return this.sqlite;
			}
		}

		public void Open()
		{
			var path = ConnectionStrings.DataSource(ConnectionString);
			// A missing file gives a FileNotFoundException in this stub, whereas Compact's Open
			// throws a SqlCeException.
			if(!File.Exists(path))
				throw new FileNotFoundException("The database file cannot be found", path);
			this.sqlite = ConnectionStrings.OpenSqlite(path);
		}

		public void Close()
		{
			if(this.sqlite == null)
				return;
			this.sqlite.Dispose();
			this.sqlite = null;
		}

		public SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		public void Dispose()
		{
			Close();
		}
	}

	public sealed class SqlCeParameter
	{
		internal SqlCeParameter(string name, object value)
		{
			ParameterName	= name;
			Value			= value;
		}

		public string ParameterName { get; private set; }

		public object Value { get; set; }
	}

	public sealed class SqlCeParameterCollection
	{
		internal readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

		public SqlCeParameter AddWithValue(string parameterName, object value)
		{
			var parameter = new SqlCeParameter(parameterName, value);
			Items.Add(parameter);
			return parameter;
		}
	}

	public sealed class SqlCeCommand : IDisposable
	{
		object[] rangeStart;
		object[] rangeEnd;

		public SqlCeCommand()
		{
			CommandType	= CommandType.Text;
			Parameters	= new SqlCeParameterCollection();
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection) : this()
		{
			CommandText	= commandText;
			Connection	= connection;
		}

		public string CommandText { get; set; }

		public CommandType CommandType { get; set; }

		public SqlCeConnection Connection { get; set; }

		/// <summary>The index a table-direct result set reads in and seeks on.</summary>
		public string IndexName { get; set; }

		public SqlCeParameterCollection Parameters { get; private set; }

		/// <summary>Limits a table-direct result set to index keys from start to end (either may be null: open).</summary>
		public void SetRange(DbRangeOptions options, object[] startData, object[] endData)
		{
			// The options argument is ignored. Both bounds are always inclusive, and once either
			// bound is set, rows whose first key column is null are left out. Compact reads its
			// DbRangeOptions flags, such as exclusive bounds or prefix matching, to decide this.
			this.rangeStart	= startData;
			this.rangeEnd	= endData;
		}

		public int ExecuteNonQuery()
		{
			using(var command = CreateSqliteCommand())
				return command.ExecuteNonQuery();
		}

		public SqlCeDataReader ExecuteReader()
		{
			var command = CreateSqliteCommand();
			return new SqlCeDataReader(command.ExecuteReader(), command);
		}

		public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
		{
			if(CommandType != CommandType.TableDirect)
				throw new NotSupportedException("Result sets are opened on tables (CommandType.TableDirect) only");
			// Only Updatable is read. Scrollable changes nothing, so the result set reads forward
			// only, whereas Compact's scrollable result sets can also move backwards.
			return new SqlCeResultSet(Connection.Sqlite, CommandText, IndexName, this.rangeStart, this.rangeEnd,
				(options & ResultSetOptions.Updatable) != 0);
		}

		SqliteCommand CreateSqliteCommand()
		{
			if(CommandType != CommandType.Text)
				throw new NotSupportedException("Only SQL text runs as a statement");

			var command = Connection.Sqlite.CreateCommand();
			command.CommandText = TranslateDialect(CommandText);
			foreach(var parameter in Parameters.Items)
				command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
			return command;
		}

		static readonly Regex createTable	= new Regex(@"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase);
		static readonly Regex identity		= new Regex(@"\bINT\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);
		static readonly Regex textType		= new Regex(@"\b(NVARCHAR\s*\(\s*\d+\s*\)|NCHAR\s*\(\s*\d+\s*\)|NTEXT)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Compact's CREATE TABLE in SQLite's words: an INT IDENTITY primary key becomes SQLite's
		/// self-numbering INTEGER key (numbers from 1 on), text compares ignoring case.
		/// </summary>
		static string TranslateDialect(string sql)
		{
			if(!createTable.IsMatch(sql))
				return sql;
			// An INT IDENTITY(seed, increment) loses its seed and increment here. The column
			// becomes SQLite's INTEGER key, which takes one above the largest rowid present (so
			// numbers from 1 up in an empty table). Compact starts the column at the seed and
			// steps by the increment.
			sql = identity.Replace(sql, "INTEGER");
			return textType.Replace(sql, "$1 COLLATE NOCASE");
		}

		public void Dispose()
		{
		}
	}

	public class SqlCeDataReader : IDisposable
	{
		readonly IDataReader reader;
		readonly IDisposable owner;

		internal SqlCeDataReader(IDataReader reader, IDisposable owner)
		{
			this.reader	= reader;
			this.owner	= owner;
		}

		protected SqlCeDataReader()
		{
		}

		public virtual bool Read()
		{
			return this.reader.Read();
		}

		public virtual int FieldCount
		{
			get { return this.reader.FieldCount; }
		}

		public virtual string GetName(int ordinal)
		{
			return this.reader.GetName(ordinal);
		}

		public virtual object GetValue(int ordinal)
		{
			return this.reader.GetValue(ordinal);
		}

		public object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public int GetInt32(int ordinal)
		{
			return Convert.ToInt32(GetValue(ordinal));
		}

		public long GetInt64(int ordinal)
		{
			return Convert.ToInt64(GetValue(ordinal));
		}

		public string GetString(int ordinal)
		{
			return (string)GetValue(ordinal);
		}

		public void Close()
		{
			Dispose();
		}

		public virtual void Dispose()
		{
			if(this.reader != null)
				this.reader.Dispose();
			if(this.owner != null)
				this.owner.Dispose();
		}
	}

	public sealed class SqlCeUpdatableRecord
	{
		internal readonly object[] Values;
		internal readonly bool[] IsSet;

		internal SqlCeUpdatableRecord(int fieldCount)
		{
			Values	= new object[fieldCount];
			IsSet	= new bool[fieldCount];
		}

		public void SetValue(int ordinal, object value)
		{
			Values[ordinal]	= value;
			IsSet[ordinal]	= true;
		}
	}

	/// <summary>
	/// A live cursor over one table in index order. Rows are fetched a page at a time, each page
	/// starting after the last row read, so rows written through it or elsewhere show up.
	/// </summary>
	public sealed class SqlCeResultSet : SqlCeDataReader
	{
		const int pageSize = 256;

		readonly SqliteConnection connection;
		readonly string table;
		readonly string[] columns;
		readonly string[] columnTypes;
		readonly string[] keyColumns;
		readonly object[] rangeStart;
		readonly object[] rangeEnd;
		readonly bool updatable;

		readonly Queue<Row> page = new Queue<Row>();
		bool exhausted;
		Row current;
		Row lastRead;
		readonly HashSet<int> changed = new HashSet<int>();

		sealed class Row
		{
			public long RowID;
			public object[] Values;
		}

		internal SqlCeResultSet(SqliteConnection connection, string table, string indexName, object[] rangeStart,
			object[] rangeEnd, bool updatable)
		{
			this.connection	= connection;
			this.table		= table;
			this.rangeStart	= rangeStart;
			this.rangeEnd	= rangeEnd;
			this.updatable	= updatable;

			var info = Query("PRAGMA table_info(" + Quote(table) + ")");
			if(info.Count == 0)
				throw new InvalidOperationException("The table does not exist: " + table);
			this.columns		= info.Select(r => (string)r[1]).ToArray();
			this.columnTypes	= info.Select(r => ((r[2] as string) ?? string.Empty).ToUpperInvariant()).ToArray();
			this.keyColumns		= indexName == null ? new string[0] : IndexColumns(indexName, info);
		}

		/// <summary>
		/// The columns of the named index of this table; a name that no index has stands for the
		/// table's primary key (Compact names that index after its PRIMARY KEY constraint).
		/// </summary>
		string[] IndexColumns(string indexName, List<object[]> tableInfo)
		{
			var owner = Query("SELECT tbl_name FROM sqlite_master WHERE type = 'index' AND name = @name", indexName);
			if(owner.Count != 0 && string.Equals((string)owner[0][0], this.table, StringComparison.OrdinalIgnoreCase))
				return Query("PRAGMA index_info(" + Quote(indexName) + ")").OrderBy(r => Convert.ToInt32(r[0])).Select(r => (string)r[2]).ToArray();

			var primaryKey = tableInfo.Where(r => Convert.ToInt32(r[5]) > 0).OrderBy(r => Convert.ToInt32(r[5])).Select(r => (string)r[1]).ToArray();
			if(primaryKey.Length == 0 || !indexName.StartsWith("PK", StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException(string.Format("The table {0} has no index {1}", this.table, indexName));
			return primaryKey;
		}

		public override int FieldCount
		{
			get { return this.columns.Length; }
		}

		public override string GetName(int ordinal)
		{
			return this.columns[ordinal];
		}

		public override object GetValue(int ordinal)
		{
			if(this.current == null)
				throw new InvalidOperationException("No current row");
			return this.current.Values[ordinal];
		}

		public override bool Read()
		{
			if(this.page.Count == 0 && !this.exhausted)
				FetchPage();

			this.changed.Clear();
			if(this.page.Count == 0)
			{
				this.current = null;
				return false;
			}

			this.current	= this.page.Dequeue();
			this.lastRead	= this.current;
			return true;
		}

		/// <summary>
		/// Finds the first row whose leading index columns equal the keys; the next Read moves onto
		/// it, later Reads go on in index order.
		/// </summary>
		public bool Seek(DbSeekOptions seekOptions, params object[] index)
		{
			// The seekOptions argument is ignored, so every seek acts as FirstEqual. Compact also
			// offers LastEqual, After, AfterEqual, Before and BeforeEqual. The seek query also
			// ignores the range set by SetRange, although the Reads after it apply that range
			// again.
			if(this.keyColumns.Length == 0)
				throw new InvalidOperationException("Seek needs an index (SqlCeCommand.IndexName)");

			var conditions = index.Select((k, i) => Quote(this.keyColumns[i]) + " = @k" + i);
			var rows = Select(string.Join(" AND ", conditions), index, 1);

			this.page.Clear();
			this.current = null;
			this.changed.Clear();
			if(rows.Count == 0)
				return false;

			this.page.Enqueue(rows[0]);
			this.exhausted = false;
			return true;
		}

		public SqlCeUpdatableRecord CreateRecord()
		{
			return new SqlCeUpdatableRecord(this.columns.Length);
		}

		public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options)
		{
			CheckUpdatable();

			var set = Enumerable.Range(0, this.columns.Length).Where(i => record.IsSet[i]).ToList();
			using(var command = this.connection.CreateCommand())
			{
				command.CommandText = set.Count == 0
					? "INSERT INTO " + Quote(this.table) + " DEFAULT VALUES"
					: string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(this.table),
						string.Join(", ", set.Select(i => Quote(this.columns[i]))), string.Join(", ", set.Select(i => "@v" + i)));
				foreach(var i in set)
					command.Parameters.AddWithValue("@v" + i, record.Values[i] ?? DBNull.Value);
				command.ExecuteNonQuery();
			}

			if(options != DbInsertOptions.PositionOnInsertedRow)
				return;

			var inserted = Select("rowid = last_insert_rowid()", new object[0], 1, false);
			this.page.Clear();
			this.changed.Clear();
			this.current	= inserted[0];
			this.lastRead	= this.current;
			this.exhausted	= false;
		}

		public void SetInt32(int ordinal, int value)
		{
			CheckUpdatable();
			if(this.current == null)
				throw new InvalidOperationException("No current row");
			this.current.Values[ordinal] = value;
			this.changed.Add(ordinal);
		}

		/// <summary>Writes the values set on the current row.</summary>
		public void Update()
		{
			CheckUpdatable();
			if(this.current == null)
				throw new InvalidOperationException("No current row");
			if(this.changed.Count == 0)
				return;

			using(var command = this.connection.CreateCommand())
			{
				command.CommandText = string.Format("UPDATE {0} SET {1} WHERE rowid = @rowid", Quote(this.table),
					string.Join(", ", this.changed.Select(i => Quote(this.columns[i]) + " = @v" + i)));
				foreach(var i in this.changed)
					command.Parameters.AddWithValue("@v" + i, this.current.Values[i] ?? DBNull.Value);
				command.Parameters.AddWithValue("@rowid", this.current.RowID);
				command.ExecuteNonQuery();
			}
			this.changed.Clear();
		}

		public override void Dispose()
		{
			this.page.Clear();
			this.current = null;
		}

		void CheckUpdatable()
		{
			if(!this.updatable)
				throw new InvalidOperationException("The result set was not opened with ResultSetOptions.Updatable");
		}

		void FetchPage()
		{
			var conditions	= new List<string>();
			var values		= new List<object>();

			if(this.rangeStart != null)
				AddBound(conditions, values, this.rangeStart, ">=");
			if(this.rangeEnd != null)
				AddBound(conditions, values, this.rangeEnd, "<=");
			if(this.rangeStart != null || this.rangeEnd != null)
				conditions.Add(Quote(this.keyColumns[0]) + " IS NOT NULL");

			if(this.lastRead != null)
			{
				var order = OrderColumns();
				var after = KeyOf(this.lastRead);
				conditions.Add(string.Format("({0}) > ({1})", string.Join(", ", order),
					string.Join(", ", after.Select((v, i) => "@k" + (values.Count + i)))));
				values.AddRange(after);
			}

			var rows = Select(conditions.Count == 0 ? null : string.Join(" AND ", conditions), values.ToArray(), pageSize);
			foreach(var row in rows)
				this.page.Enqueue(row);
			this.exhausted = rows.Count < pageSize;
		}

		void AddBound(List<string> conditions, List<object> values, object[] bound, string comparison)
		{
			var names = bound.Select((v, i) => Quote(this.keyColumns[i]));
			conditions.Add(string.Format("({0}) {1} ({2})", string.Join(", ", names), comparison,
				string.Join(", ", bound.Select((v, i) => "@k" + (values.Count + i)))));
			values.AddRange(bound);
		}

		IEnumerable<string> OrderColumns()
		{
			return this.keyColumns.Select(Quote).Concat(new[] { "rowid" });
		}

		object[] KeyOf(Row row)
		{
			return this.keyColumns.Select(c => row.Values[Array.IndexOf(this.columns, c)])
				.Concat(new object[] { row.RowID }).ToArray();
		}

		List<Row> Select(string condition, object[] keys, int limit, bool ordered = true)
		{
			var sql = "SELECT rowid, * FROM " + Quote(this.table);
			if(condition != null)
				sql += " WHERE " + condition;
			if(ordered)
				sql += " ORDER BY " + string.Join(", ", OrderColumns());
			sql += " LIMIT " + limit;

			var rows = new List<Row>();
			using(var command = this.connection.CreateCommand())
			{
				command.CommandText = sql;
				for(var i = 0; i < keys.Length; ++i)
					command.Parameters.AddWithValue("@k" + i, keys[i]);
				using(var reader = command.ExecuteReader())
				{
					while(reader.Read())
					{
						var values = new object[this.columns.Length];
						for(var i = 0; i < values.Length; ++i)
							values[i] = AsColumnType(reader.GetValue(i + 1), this.columnTypes[i]);
						rows.Add(new Row { RowID = Convert.ToInt64(reader.GetValue(0)), Values = values });
					}
				}
			}
			return rows;
		}

		/// <summary>Compact's INT is 32 bits, BIGINT 64.</summary>
		static object AsColumnType(object value, string columnType)
		{
			if(value == null || value is DBNull)
				return DBNull.Value;
			if(columnType.Contains("BIGINT"))
				return Convert.ToInt64(value);
			if(columnType.Contains("INT"))
				return Convert.ToInt32(value);
			return value;
		}

		List<object[]> Query(string sql, params object[] parameters)
		{
			var rows = new List<object[]>();
			using(var command = this.connection.CreateCommand())
			{
				command.CommandText = sql;
				if(parameters.Length != 0)
					command.Parameters.AddWithValue("@name", parameters[0]);
				using(var reader = command.ExecuteReader())
				{
					while(reader.Read())
					{
						var row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}
}
