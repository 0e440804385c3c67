// Stands in for Microsoft SQL Server, which the stat server (225) and the metrics editor (204/205)
// reach through System.Data.SqlClient. It speaks enough TDS for SqlClient to log in (SQL or
// integrated login, every login accepted) and runs the statements on SQLite (Mono.Data.Sqlite): one
// file <name>.db a database in the data folder, "master" included. It runs IF [NOT] EXISTS (...)
// guards, sp_rename and ALTER TABLE ... ALTER COLUMN itself; other T-SQL it cannot run on SQLite
// comes back as a plain SQL error.
//
//   mono SqlServer.exe [port=1433] [data folder=SqlServerData beside the exe]
//
// It listens on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public sealed class SqlServer : IDisposable
	{
		readonly TcpListener listener;
		readonly string dataFolder;

		public SqlServer(int port, string dataFolder)
		{
			this.dataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(this.dataFolder);
			// It binds to the loopback address only, so only clients on the same machine can reach
			// it; SQL Server by default listens on every address of the machine.
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public string DataFolder { get { return dataFolder; } }

		public void Start()
		{
			SqliteFunction.RegisterFunction(typeof(ObjectIdFunction));
			SqliteFunction.RegisterFunction(typeof(ObjectNameFunction));
			SqliteFunction.RegisterFunction(typeof(ObjectPropertyFunction));
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true, Name = "SqlServer accept" }.Start();
		}

		public void Dispose()
		{
			listener.Stop();
		}

		void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() => new Session(this, client).Run()) { IsBackground = true, Name = "SqlServer session" }.Start();
			}
		}

		internal string DatabasePath(string name)
		{
			return Path.Combine(dataFolder, name + ".db");
		}

		static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
			string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerData");
			using (var server = new SqlServer(port, folder))
			{
				server.Start();
				Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, data in {1}", port, server.DataFolder);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}

		// object_id is a hash of the lower-case name, so it needs no table; object_name looks it up.
		internal static readonly ConcurrentDictionary<long, string> ObjectNames = new ConcurrentDictionary<long, string>();

		/// <summary>
		/// It gives an id for any name, whether that object exists or not, reckoned from the name's
		/// characters (for "t" it is 0 * 31 + 116 = 116); SQL Server's OBJECT_ID gives NULL for an
		/// object that does not exist, and its ids do not follow from the name.
		/// </summary>
		internal static long ObjectId(string name)
		{
			name = Regex.Replace(name, @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
			long id = 0;
			foreach (char c in name.ToLowerInvariant()) id = (id * 31 + c) % 2147483647;
			ObjectNames[id] = name;
			return id;
		}

		[SqliteFunction(Name = "object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
		public sealed class ObjectIdFunction : SqliteFunction
		{
			public override object Invoke(object[] args) { return args[0] is string ? (object)ObjectId((string)args[0]) : null; }
		}

		[SqliteFunction(Name = "object_name", Arguments = 1, FuncType = FunctionType.Scalar)]
		public sealed class ObjectNameFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				string name;
				return args[0] != null && !(args[0] is DBNull) && ObjectNames.TryGetValue(Convert.ToInt64(args[0]), out name) ? name : null;
			}
		}

		[SqliteFunction(Name = "objectproperty", Arguments = 2, FuncType = FunctionType.Scalar)]
		public sealed class ObjectPropertyFunction : SqliteFunction
		{
			/// <summary>
			/// This always returns 0, whatever the object or property; SQL Server's OBJECTPROPERTY
			/// gives the property's real value, such as 1 for IsUserTable on a user table.
			/// </summary>
			public override object Invoke(object[] args) { return 0L; }
		}
	}

	sealed class Session
	{
		const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;

		readonly SqlServer server;
		readonly TcpClient client;
		readonly NetworkStream stream;
		int packetSize = 4096;
		SqliteConnection db;
		SqliteTransaction transaction;
		long transactionId;

		public Session(SqlServer server, TcpClient client)
		{
			this.server = server;
			this.client = client;
			stream = client.GetStream();
		}

		public void Run()
		{
			try
			{
				byte type, status;
				byte[] message;
				while ((message = ReadMessage(out type, out status)) != null)
				{
					// The reset flags mark a pooled connection taken up again.
					if ((status & 0x18) != 0 && transaction != null) EndTransaction(false);
					var reply = new Reply();
					switch (type)
					{
						case 0x12: PreLogin(reply); break;
						case 0x10: if (!Login(message, reply)) { Send(reply); return; } break;
						case 0x01: Batch(message, reply); break;
						case 0x03: Rpc(message, reply); break;
						case 0x0E: TransactionRequest(message, reply); break;
						// An attention is acknowledged at once and cancels nothing, because each
						// request here has already run to its end before the next message is read.
						case 0x06: reply.Done(0xFD, 0x20, 0, 0); break;
						default: reply.Error("Unsupported TDS message " + type); reply.Done(0xFD, DoneError, 0, 0); break;
					}
					Send(reply);
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			finally
			{
				if (transaction != null) EndTransaction(false);
				if (db != null) db.Dispose();
				client.Close();
			}
		}

		byte[] ReadMessage(out byte type, out byte status)
		{
			var body = new MemoryStream();
			var header = new byte[8];
			type = status = 0;
			do
			{
				if (!ReadFully(header, 8)) return null;
				type = header[0];
				status = (byte)(status | header[1]);
				var data = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(data, data.Length)) return null;
				body.Write(data, 0, data.Length);
			}
			while ((header[1] & 1) == 0);
			return body.ToArray();
		}

		bool ReadFully(byte[] buffer, int count)
		{
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
			return true;
		}

		void Send(Reply reply)
		{
			byte[] data = reply.ToArray();
			int chunk = packetSize - 8, offset = 0;
			byte packetId = 1;
			do
			{
				int n = Math.Min(chunk, data.Length - offset);
				bool last = offset + n == data.Length;
				var packet = new byte[n + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[6] = packetId++;
				Buffer.BlockCopy(data, offset, packet, 8, n);
				stream.Write(packet, 0, packet.Length);
				offset += n;
			}
			while (offset < data.Length);
		}

		/// <summary>
		/// Encryption is answered as not supported, so no TLS is set up for the login or the data,
		/// whereas SQL Server can encrypt the connection.
		/// </summary>
		void PreLogin(Reply r)
		{
			// VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID, MARS off.
			byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				r.U8((byte)i); r.U16BE(offset); r.U16BE(options[i].Length);
				offset += options[i].Length;
			}
			r.U8(0xFF);
			foreach (byte[] o in options) r.Bytes(o);
		}

		/// <summary>
		/// Neither the user name nor the password is read. Every login, SQL or integrated, succeeds
		/// as long as the database file exists, while SQL Server refuses bad credentials with error
		/// 18456.
		/// </summary>
		bool Login(byte[] m, Reply r)
		{
			packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
			string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
			if (database == "") database = "master";
			if (!database.Equals("master", StringComparison.OrdinalIgnoreCase) && !File.Exists(server.DatabasePath(database)))
			{
				r.Error("Cannot open database \"" + database + "\" requested by the login. The login failed.", 4060);
				r.Done(0xFD, DoneError, 0, 0);
				return false;
			}
			db = new SqliteConnection("Data Source=" + server.DatabasePath(database) + ";Version=3");
			db.Open();
			Run("PRAGMA busy_timeout=15000");
			Run("ATTACH ':memory:' AS sys; ATTACH ':memory:' AS information_schema;"
				+ "CREATE TABLE sys.tables(object_id INT, name NVARCHAR(128)); CREATE TABLE sys.objects(object_id INT, name NVARCHAR(128), type NVARCHAR(2));"
				+ "CREATE TABLE sys.columns(object_id INT, name NVARCHAR(128), column_id INT); CREATE TABLE sys.foreign_keys(object_id INT, parent_object_id INT);"
				+ "CREATE TABLE sys.extended_properties(major_id INT, minor_id INT, name NVARCHAR(128), value NVARCHAR(4000)); CREATE TABLE sys.databases(database_id INT, name NVARCHAR(128));"
				+ "CREATE TABLE information_schema.columns(table_name NVARCHAR(128), column_name NVARCHAR(128), ordinal_position INT, data_type NVARCHAR(128))");

			r.EnvChange(1, r.BVarChar(database), r.BVarChar("master"));
			r.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
			r.EnvChange(4, r.BVarChar(packetSize.ToString()), r.BVarChar(packetSize.ToString()));
			byte[] name = r.BVarChar("Microsoft SQL Server");
			r.U8(0xAD); r.U16(1 + 4 + name.Length + 4); r.U8(1); r.Bytes(new byte[] { 0x74, 0, 0, 4 }); r.Bytes(name); r.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
			r.Done(0xFD, 0, 0, 0);
			return true;
		}

		void Run(string sql)
		{
			using (var c = new SqliteCommand(sql, db, transaction)) c.ExecuteNonQuery();
		}

		static int SkipHeaders(byte[] m)
		{
			return BitConverter.ToInt32(m, 0);
		}

		void Batch(byte[] m, Reply r)
		{
			int start = SkipHeaders(m);
			Execute(Encoding.Unicode.GetString(m, start, m.Length - start), new Dictionary<string, object>(), r, false);
		}

		void Rpc(byte[] m, Reply r)
		{
			var p = new Reader(m, SkipHeaders(m));
			int nameLength = p.U16();
			string proc = nameLength == 0xFFFF ? (p.U16() == 10 ? "sp_executesql" : "?") : p.Chars(nameLength);
			p.U16();
			var values = new List<KeyValuePair<string, object>>();
			while (p.Position < m.Length)
			{
				string name = p.Chars(p.U8());
				p.U8();
				values.Add(new KeyValuePair<string, object>(name, p.Value()));
			}
			// Only sp_executesql runs here, and any other procedure name fails with error 2812.
			// SQL Server raises that error only for procedures that do not exist.
			if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
			{
				r.Error("Could not find stored procedure '" + proc + "'.", 2812);
				r.Done(0xFE, DoneError, 0, 0);
				return;
			}
			var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (var v in values.Skip(2)) parameters[v.Key.StartsWith("@") ? v.Key : "@" + v.Key] = v.Value;
			bool ok = Execute((string)values[0].Value, parameters, r, true);
			r.U8(0x79); r.U32(ok ? 0 : 1);
			r.Done(0xFE, (ushort)(ok ? 0 : DoneError), 0xE0, 0);
		}

		void TransactionRequest(byte[] m, Reply r)
		{
			int request = BitConverter.ToUInt16(m, SkipHeaders(m));
			byte[] none = { 0 };
			if (request == 5)
			{
				transaction = db.BeginTransaction(true);
				byte[] id = BitConverter.GetBytes(++transactionId);
				r.EnvChange(8, new byte[] { 8 }.Concat(id).ToArray(), none);
			}
			else if (request == 7 || request == 8)
			{
				byte[] id = BitConverter.GetBytes(transactionId);
				if (transaction != null) EndTransaction(request == 7);
				r.EnvChange((byte)(request == 7 ? 9 : 10), none, new byte[] { 8 }.Concat(id).ToArray());
			}
			else
			{
				r.Error("Unsupported transaction request " + request);
				r.Done(0xFD, DoneError, 0, 0);
				return;
			}
			r.Done(0xFD, 0, 0, 0);
		}

		void EndTransaction(bool commit)
		{
			if (commit) transaction.Commit(); else transaction.Rollback();
			transaction.Dispose();
			transaction = null;
		}

		// T-SQL spellings that SQLite reads otherwise.
		static readonly KeyValuePair<Regex, string>[] rewrites =
		{
			Pair(@"\bN'", "'"),
			Pair(@"\bINT\s+IDENTITY\b", "INTEGER"),
			Pair(@"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()"),
			Pair(@"\[?\bdbo\]?\.", ""),
			Pair(@"\)\s*ON\s+\[PRIMARY\]", ")"),
			Pair(@",\s*\)\s*$", ")"),
			Pair(@"\(max\)", ""),
			Pair(@"\[(\w+)\s*\](\s*\(\w+\))?(?=\s*(NULL|NOT|,|\)))", "$1$2"),
		};

		static KeyValuePair<Regex, string> Pair(string pattern, string replacement)
		{
			return new KeyValuePair<Regex, string>(new Regex(pattern, RegexOptions.IgnoreCase), replacement);
		}

		static readonly Regex createDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
		static readonly Regex constraint = new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+(WITH\s+\w+\s+)?(ADD|DROP)\s+CONSTRAINT\b", RegexOptions.IgnoreCase);
		static readonly Regex extendedProperty = new Regex(@"^\s*EXEC(UTE)?\s+(sys\.)?sp_(add|update|drop)extendedproperty\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		static readonly Regex ifExists = new Regex(@"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", RegexOptions.IgnoreCase);
		static readonly Regex rename = new Regex(@"^\s*EXEC(UTE)?\s+(sys\.)?sp_rename\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		static readonly Regex namePart = new Regex(@"\[((?:[^\]]|\]\])*)\]|[^.\[\]\s]+");
		static readonly Regex argument = new Regex(@"@(\w+)\s*=\s*(?:N?'((?:[^']|'')*)'|(@\w+))", RegexOptions.IgnoreCase);
		static readonly Regex alterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+(\[(?:[^\]]|\]\])*\]|\w+)\s+ALTER\s+COLUMN\s+(\[(?:[^\]]|\]\])*\]|\w+)\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		bool Execute(string sql, Dictionary<string, object> parameters, Reply r, bool inProc)
		{
			byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
			List<string> statements = Split(sql);
			for (int i = 0; i < statements.Count; i++)
			{
				ushort more = (ushort)(i < statements.Count - 1 || inProc ? DoneMore : 0);
				string statement = statements[i];
				try
				{
					Match match;
					if ((match = ifExists.Match(statement)).Success)
					{
						// IF [NOT] EXISTS (query) statement: the statement runs only when the condition holds.
						int end = match.Length;
						for (int depth = 1; depth > 0; end++) depth += statement[end] == '(' ? 1 : statement[end] == ')' ? -1 : 0;
						if (Exists(statement.Substring(match.Length, end - 1 - match.Length)) == match.Groups[1].Success)
						{
							r.Done(doneToken, more, 0xC1, 0);
							continue;
						}
						statement = statement.Substring(end);
					}
					if ((match = rename.Match(statement)).Success)
					{
						Rename(match.Groups[3].Value, parameters);
						r.Done(doneToken, more, 0xC1, 0);
						continue;
					}
					if ((match = createDatabase.Match(statement)).Success)
					{
						string path = server.DatabasePath(match.Groups[1].Value);
						if (File.Exists(path)) throw new InvalidOperationException("Database '" + match.Groups[1].Value + "' already exists.");
						SqliteConnection.CreateFile(path);
						r.Done(doneToken, more, 0xC1, 0);
						continue;
					}
					// ADD and DROP CONSTRAINT succeed without any effect, so no key, check or
					// default is added or removed. SQL Server would add and then enforce the
					// constraint, or remove it.
					if (constraint.IsMatch(statement))
					{
						// SQLite keeps no constraints apart from their tables: nothing to do.
						r.Done(doneToken, more, 0xC1, 0);
						continue;
					}
					if ((match = extendedProperty.Match(statement)).Success)
					{
						r.Done(doneToken, (ushort)(more | DoneCount), 0xC3, ExtendedProperty(match.Groups[3].Value.ToLowerInvariant(), match.Groups[4].Value, parameters));
						continue;
					}
					foreach (var rewrite in rewrites) statement = rewrite.Key.Replace(statement, rewrite.Value);
					if ((match = alterColumn.Match(statement)).Success)
					{
						AlterColumn(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value.Trim());
						r.Done(doneToken, more, 0xC1, 0);
						continue;
					}
					if (Regex.IsMatch(statement, @"\b(sys|information_schema)\.", RegexOptions.IgnoreCase)) RefreshCatalog();
					using (var command = new SqliteCommand(statement, db, transaction))
					{
						foreach (var p in parameters)
							if (statement.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0)
								command.Parameters.Add(new SqliteParameter(p.Key, p.Value is bool ? ((bool)p.Value ? 1L : 0L) : p.Value ?? DBNull.Value));
						using (var reader = command.ExecuteReader())
						{
							if (reader.FieldCount == 0)
							{
								int count = Math.Max(0, reader.RecordsAffected);
								r.Done(doneToken, (ushort)(more | DoneCount), 0xC3, count);
							}
							else
							{
								r.Done(doneToken, (ushort)(more | DoneCount), 0xC1, r.ResultSet(reader));
							}
						}
					}
				}
				catch (Exception ex)
				{
					r.Error(ex.Message.Replace("\r\n", " ").Replace('\n', ' '));
					r.Done(doneToken, (ushort)(DoneError | (inProc ? DoneMore : 0)), 0xC1, 0);
					return false;
				}
			}
			if (statements.Count == 0) r.Done(doneToken, (ushort)(inProc ? DoneMore : 0), 0, 0);
			return true;
		}

		// Splits at semicolons outside quotes and brackets.
		static List<string> Split(string sql)
		{
			var result = new List<string>();
			var current = new StringBuilder();
			char quote = '\0';
			foreach (char c in sql)
			{
				if (quote != '\0') { if (c == quote) quote = '\0'; }
				else if (c == '\'' || c == '"') quote = c;
				else if (c == '[') quote = ']';
				else if (c == ';') { if (current.ToString().Trim() != "") result.Add(current.ToString()); current.Clear(); continue; }
				current.Append(c);
			}
			if (current.ToString().Trim() != "") result.Add(current.ToString());
			return result;
		}

		bool Exists(string query)
		{
			foreach (var rewrite in rewrites) query = rewrite.Key.Replace(query, rewrite.Value);
			if (Regex.IsMatch(query, @"\b(sys|information_schema)\.", RegexOptions.IgnoreCase)) RefreshCatalog();
			using (var command = new SqliteCommand("SELECT EXISTS (" + query + ")", db, transaction))
				return Convert.ToInt64(command.ExecuteScalar()) != 0;
		}

		// sp_rename of a table ('dbo.[t]') or, with @objtype = 'COLUMN', of a column ('dbo.[t].[c]');
		// the extended properties stay with the renamed object.
		void Rename(string arguments, Dictionary<string, object> parameters)
		{
			var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match a in argument.Matches(arguments))
				args[a.Groups[1].Value] = a.Groups[3].Success ? Convert.ToString(parameters[a.Groups[3].Value]) : a.Groups[2].Value.Replace("''", "'");
			var parts = namePart.Matches(args["objname"]).Cast<Match>()
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Value)
				.Where(part => !part.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
			string type;
			bool column = args.TryGetValue("objtype", out type) && type.Equals("COLUMN", StringComparison.OrdinalIgnoreCase);
			string table = parts[0], newName = args["newname"];
			Run("CREATE TABLE IF NOT EXISTS __extended_properties(table_name NVARCHAR(128), column_name NVARCHAR(128), name NVARCHAR(128), value NVARCHAR(4000))");
			string sql = column ? "ALTER TABLE \"" + table.Replace("\"", "\"\"") + "\" RENAME COLUMN \"" + parts[1].Replace("\"", "\"\"") + "\" TO \"" + newName.Replace("\"", "\"\"") + "\";"
					+ "UPDATE __extended_properties SET column_name = @n WHERE table_name = @t AND column_name = @c"
				: "ALTER TABLE \"" + table.Replace("\"", "\"\"") + "\" RENAME TO \"" + newName.Replace("\"", "\"\"") + "\";"
					+ "UPDATE __extended_properties SET table_name = @n WHERE table_name = @t";
			using (var command = new SqliteCommand(sql, db, transaction))
			{
				command.Parameters.Add(new SqliteParameter("@t", table));
				command.Parameters.Add(new SqliteParameter("@c", column ? parts[1] : ""));
				command.Parameters.Add(new SqliteParameter("@n", newName));
				command.ExecuteNonQuery();
			}
		}

		// SQLite changes no column's type: the table is made anew, the column with its new definition,
		// and its rows are copied over; the other columns keep their types and NOT NULL.
		void AlterColumn(string table, string column, string definition)
		{
			Func<string, string> unbracket = name => name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
			Func<string, string> quote = name => "\"" + name.Replace("\"", "\"\"") + "\"";
			table = quote(unbracket(table));
			var columns = new List<string>();
			using (var c = new SqliteCommand("PRAGMA main.table_info(" + table + ")", db, transaction))
			using (var reader = c.ExecuteReader())
				while (reader.Read())
					columns.Add(quote(reader.GetString(1)) + " " + (reader.GetString(1).Equals(unbracket(column), StringComparison.OrdinalIgnoreCase) ? definition
						: reader["type"] + (Convert.ToInt64(reader["notnull"]) != 0 ? " NOT NULL" : "")));
			Run("CREATE TABLE __altered (" + string.Join(", ", columns) + "); INSERT INTO __altered SELECT * FROM " + table
				+ "; DROP TABLE " + table + "; ALTER TABLE __altered RENAME TO " + table);
		}

		int ExtendedProperty(string verb, string arguments, Dictionary<string, object> parameters)
		{
			var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (Match a in argument.Matches(arguments))
				args[a.Groups[1].Value] = a.Groups[3].Success ? parameters[a.Groups[3].Value] : a.Groups[2].Value.Replace("''", "'");
			object column;
			if (!args.TryGetValue("level2name", out column)) column = "";
			Run("CREATE TABLE IF NOT EXISTS __extended_properties(table_name NVARCHAR(128), column_name NVARCHAR(128), name NVARCHAR(128), value NVARCHAR(4000))");
			string sql = verb == "add" ? "INSERT INTO __extended_properties VALUES (@t, @c, @n, @v)"
				: verb == "update" ? "UPDATE __extended_properties SET value = @v WHERE table_name = @t AND column_name = @c AND name = @n"
				: "DELETE FROM __extended_properties WHERE table_name = @t AND column_name = @c AND name = @n";
			using (var command = new SqliteCommand(sql, db, transaction))
			{
				object value;
				command.Parameters.Add(new SqliteParameter("@t", args["level1name"]));
				command.Parameters.Add(new SqliteParameter("@c", column));
				command.Parameters.Add(new SqliteParameter("@n", args["name"]));
				command.Parameters.Add(new SqliteParameter("@v", args.TryGetValue("value", out value) ? value : DBNull.Value));
				int count = command.ExecuteNonQuery();
				if (verb != "add" && count == 0) throw new InvalidOperationException("Property cannot be updated or deleted. Property '" + args["name"] + "' does not exist for '" + args["level1name"] + "'.");
				return count;
			}
		}

		// Fills the sys.* and information_schema.* tables from SQLite's own schema.
		void RefreshCatalog()
		{
			// The catalog tables hold only the few columns made at login and only this database's
			// tables. SQL Server's catalog views have many more columns, and its sys.objects lists
			// more than user tables.
			Run("DELETE FROM sys.tables; DELETE FROM sys.objects; DELETE FROM sys.columns; DELETE FROM sys.extended_properties; DELETE FROM sys.databases; DELETE FROM information_schema.columns");
			var tables = new List<string>();
			using (var c = new SqliteCommand("SELECT name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name <> '__extended_properties' ORDER BY rowid", db, transaction))
			using (var reader = c.ExecuteReader())
				while (reader.Read()) tables.Add(reader.GetString(0));
			foreach (string table in tables)
			{
				long id = SqlServer.ObjectId(table);
				Insert("INSERT INTO sys.tables VALUES (@1, @2)", id, table);
				Insert("INSERT INTO sys.objects VALUES (@1, @2, 'U')", id, table);
				var columns = new List<object[]>();
				using (var c = new SqliteCommand("PRAGMA main.table_info([" + table.Replace("]", "]]") + "])", db, transaction))
				using (var reader = c.ExecuteReader())
					while (reader.Read()) columns.Add(new object[] { reader["cid"], reader["name"], reader["type"] });
				foreach (object[] column in columns)
				{
					int columnId = Convert.ToInt32(column[0]) + 1;
					string type = Regex.Replace(Convert.ToString(column[2]), @"\(.*$", "").Trim().ToLowerInvariant();
					Insert("INSERT INTO sys.columns VALUES (@1, @2, @3)", id, column[1], columnId);
					Insert("INSERT INTO information_schema.columns VALUES (@1, @2, @3, @4)", table, column[1], columnId, type == "integer" ? "int" : type);
				}
			}
			Run("CREATE TABLE IF NOT EXISTS __extended_properties(table_name NVARCHAR(128), column_name NVARCHAR(128), name NVARCHAR(128), value NVARCHAR(4000))");
			Run("INSERT INTO sys.extended_properties SELECT object_id(p.table_name), COALESCE(c.column_id, 0), p.name, p.value FROM __extended_properties p "
				+ "LEFT JOIN sys.columns c ON c.object_id = object_id(p.table_name) AND c.name = p.column_name AND p.column_name <> ''");
			int databaseId = 1;
			// Databases are numbered from 1 in file-name order on every refresh, so an id can
			// shift when a database is added and master need not be 1. SQL Server keeps each
			// database_id fixed, with master as 1.
			foreach (string file in Directory.GetFiles(server.DataFolder, "*.db").OrderBy(f => f))
				Insert("INSERT INTO sys.databases VALUES (@1, @2)", databaseId++, Path.GetFileNameWithoutExtension(file));
		}

		void Insert(string sql, params object[] values)
		{
			using (var c = new SqliteCommand(sql, db, transaction))
			{
				for (int i = 0; i < values.Length; i++) c.Parameters.Add(new SqliteParameter("@" + (i + 1), values[i]));
				c.ExecuteNonQuery();
			}
		}
	}

	// Reads the TYPE_INFO and value of an RPC parameter.
	sealed class Reader
	{
		readonly byte[] data;
		public int Position;

		public Reader(byte[] data, int position) { this.data = data; Position = position; }

		public byte U8() { return data[Position++]; }
		public int U16() { int v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
		public byte[] Take(int n) { var b = new byte[n]; Buffer.BlockCopy(data, Position, b, 0, n); Position += n; return b; }
		public string Chars(int n) { return Encoding.Unicode.GetString(Take(n * 2)); }

		public object Value()
		{
			byte type = U8();
			switch (type)
			{
				case 0x26: case 0x68: case 0x6D: case 0x24:
				{
					U8();
					int n = U8();
					if (n == 0) return null;
					byte[] b = Take(n);
					if (type == 0x68) return b[0] != 0;
					if (type == 0x24) return new Guid(b).ToString();
					if (type == 0x6D) return n == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
					return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
				}
				case 0x6A: case 0x6C:
				{
					U8(); U8();
					int scale = U8(), n = U8();
					if (n == 0) return null;
					bool positive = U8() == 1;
					byte[] b = Take(n - 1).Concat(new byte[16]).Take(12).ToArray();
					return (double)new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), !positive, (byte)scale);
				}
				case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
				{
					int max = U16();
					bool text = type != 0xA5 && type != 0xAD;
					if (text) Take(5);
					byte[] b;
					if (max == 0xFFFF)
					{
						if (BitConverter.ToUInt64(data, Position) == ulong.MaxValue) { Position += 8; return null; }
						Position += 8;
						var all = new MemoryStream();
						for (int n; (n = BitConverter.ToInt32(Take(4), 0)) != 0; ) all.Write(Take(n), 0, n);
						b = all.ToArray();
					}
					else
					{
						int n = U16();
						if (n == 0xFFFF) return null;
						b = Take(n);
					}
					if (!text) return b;
					return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Default.GetString(b);
				}
				default:
					// Parameter types other than those above end the session through this
					// exception (Run swallows IOException). SQL Server accepts every TDS type,
					// datetime included.
					throw new IOException("Unsupported parameter type 0x" + type.ToString("X2"));
			}
		}
	}

	// Builds the token stream of one answer.
	sealed class Reply
	{
		readonly MemoryStream buffer = new MemoryStream();

		public void U8(byte v) { buffer.WriteByte(v); }
		public void U16(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
		public void U16BE(int v) { U8((byte)(v >> 8)); U8((byte)v); }
		public void U32(int v) { Bytes(BitConverter.GetBytes(v)); }
		public void Bytes(byte[] b) { buffer.Write(b, 0, b.Length); }
		public byte[] ToArray() { return buffer.ToArray(); }

		public byte[] BVarChar(string s)
		{
			return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
		}

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
		{
			U8(0xE3); U16(1 + newValue.Length + oldValue.Length); U8(type); Bytes(newValue); Bytes(oldValue);
		}

		public void Done(byte token, ushort status, ushort command, long count)
		{
			U8(token); U16(status); U16(command); Bytes(BitConverter.GetBytes(count));
		}

		/// <summary>
		/// Every error has severity 16, state 1 and, unless a number is given, number 50000. SQL
		/// Server gives each error its own number, such as 208 for an invalid object name, so code
		/// that tests SqlException.Number sees 50000 here.
		/// </summary>
		public void Error(string message, int number = 50000)
		{
			byte[] text = Encoding.Unicode.GetBytes(message), server = BVarChar("SqlServer");
			U8(0xAA); U16(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
			U32(number); U8(1); U8(16); U16(message.Length); Bytes(text); Bytes(server); U8(0); U32(1);
		}

		enum Kind { Int, BigInt, Bit, Float, Decimal, Text, Binary }

		// Writes COLMETADATA and the rows; the TDS type follows the declared SQLite type, else the values.
		public int ResultSet(SqliteDataReader reader)
		{
			var rows = new List<object[]>();
			while (reader.Read())
			{
				var row = new object[reader.FieldCount];
				for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				rows.Add(row);
			}
			var kinds = new Kind[reader.FieldCount];
			U8(0x81); U16(kinds.Length);
			for (int i = 0; i < kinds.Length; i++)
			{
				string name = reader.GetName(i);
				string declared = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
				object sample = rows.Select(row => row[i]).FirstOrDefault(v => v != null);
				// Column types follow SQLite's declared type or else the first non-null value, so
				// any text comes back as nvarchar(max) and any INT column as int or bigint. SQL
				// Server reports each column's declared type and length.
				kinds[i] = name == "last_insert_rowid()" ? Kind.Decimal
					: declared.Contains("BIGINT") ? Kind.BigInt
					: declared.Contains("INT") ? Kind.Int
					: declared.Contains("BIT") || declared.Contains("BOOL") ? Kind.Bit
					: declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? Kind.Float
					: declared.Contains("DEC") || declared.Contains("NUM") ? Kind.Decimal
					: declared.Contains("CHAR") || declared.Contains("TEXT") ? Kind.Text
					: declared.Contains("BIN") || declared.Contains("BLOB") ? Kind.Binary
					: sample is long || sample is int ? Kind.BigInt
					: sample is double ? Kind.Float
					: sample is byte[] ? Kind.Binary
					: Kind.Text;
				if (name == "last_insert_rowid()") name = "";
				U32(0); U16(1);
				switch (kinds[i])
				{
					case Kind.Int: U8(0x26); U8(4); break;
					case Kind.BigInt: U8(0x26); U8(8); break;
					case Kind.Bit: U8(0x68); U8(1); break;
					case Kind.Float: U8(0x6D); U8(8); break;
					case Kind.Decimal: U8(0x6C); U8(17); U8(38); U8(0); break;
					case Kind.Text: U8(0xE7); U16(0xFFFF); Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
					case Kind.Binary: U8(0xA5); U16(0xFFFF); break;
				}
				Bytes(BVarChar(name));
			}
			foreach (object[] row in rows)
			{
				U8(0xD1);
				for (int i = 0; i < row.Length; i++) Value(kinds[i], row[i]);
			}
			return rows.Count;
		}

		void Value(Kind kind, object v)
		{
			bool isNull = v == null;
			switch (kind)
			{
				case Kind.Int: if (isNull) U8(0); else { U8(4); U32(Convert.ToInt32(v)); } break;
				case Kind.BigInt: if (isNull) U8(0); else { U8(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(v))); } break;
				case Kind.Bit: if (isNull) U8(0); else { U8(1); U8((byte)(Convert.ToBoolean(v) ? 1 : 0)); } break;
				case Kind.Float: if (isNull) U8(0); else { U8(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
				case Kind.Decimal:
					if (isNull) { U8(0); break; }
					// The value is cut to a whole number to match the scale of 0 declared for
					// every decimal column. SQL Server sends the column's own precision and scale
					// and keeps the digits after the point.
					int[] bits = decimal.GetBits(decimal.Truncate(Convert.ToDecimal(v)));
					U8(17); U8((byte)(bits[3] < 0 ? 0 : 1)); U32(bits[0]); U32(bits[1]); U32(bits[2]); U32(0);
					break;
				default:
					if (isNull) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); break; }
					byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
					Bytes(BitConverter.GetBytes((ulong)b.Length));
					if (b.Length > 0) { U32(b.Length); Bytes(b); }
					U32(0);
					break;
			}
		}
	}
}
