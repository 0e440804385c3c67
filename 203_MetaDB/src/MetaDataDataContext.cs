/*
 * Opens the metadata file under the project path and exposes its four tables as lazily read
 * sequences of plain row objects, with columns mapped by position. IsDatabaseValidAndCurrent
 * probes the file by opening every table once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using RENNOTIX.Tools.G2Utility;

namespace MetaDB
{
	/// <summary>
	/// The meta-database of the previous layout (ProjectPath\g2metadata.sdf), read only to upgrade
	/// it: every table holds the resource paths themselves rather than ids of resource_ids rows.
	/// </summary>
	sealed class MetaDataDataContext : IDisposable
	{
		public sealed class Resource { public string ID, ParentID, Type, FileID; }
		public sealed class ResourceFile { public string ID, ParentID; public int ScannerVersion; public DateTime LastScanned; }
		public sealed class ResourceReference { public string SourceID, SourceFileID, DestinationID; }
		public sealed class Property { public string ResourceID, Name, Value, FileID; }

		static readonly string[] tableNames = { "resources", "resource_files", "resource_references", "properties" };

		SqlCeConnection connection;

		/// <summary>
		/// Nothing is ever written back, so objectTrackingEnabled only says whether the caller meant to.
		/// </summary>
		public MetaDataDataContext(bool objectTrackingEnabled)
		{
			// The connection opens here and stays open until Dispose, and every table read goes
			// through it.
			this.connection = new SqlCeConnection($"Data Source={DbPath};Max Database Size = 4091");
			this.connection.Open();
		}

		static string DbPath
		{
			get { return Path.Combine(PathUtil.GetCanonicalPath(ProjectPath.Path), "g2metadata.sdf"); }
		}

		/// <summary>
		/// True when a database of the previous layout is there and holds all of its tables.
		/// </summary>
		public static bool IsDatabaseValidAndCurrent()
		{
			if(!File.Exists(DbPath))
				return false;

			// Any exception while opening the file or one of its tables, such as a missing table,
			// makes the database count as invalid.
			try
			{
				using(var context = new MetaDataDataContext(false))
				{
					foreach(var table in tableNames)
						using(var rs = context.OpenTable(table))
						{
						}
				}
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		public IEnumerable<Resource> Resources
		{
			// ParentID may be NULL, so it is read through AsString, while the other columns are
			// read directly with GetString.
			get { return ReadTable(tableNames[0], rs => new Resource { ID = rs.GetString(0), ParentID = AsString(rs[1]), Type = rs.GetString(2), FileID = rs.GetString(3) }); }
		}

		public IEnumerable<ResourceFile> ResourceFiles
		{
			// LastScanned is stored as the 64-bit value DateTime.FromBinary decodes, which keeps
			// the DateTimeKind.
			get { return ReadTable(tableNames[1], rs => new ResourceFile { ID = rs.GetString(0), ParentID = rs.GetString(1), ScannerVersion = rs.GetInt32(2), LastScanned = DateTime.FromBinary(rs.GetInt64(3)) }); }
		}

		public IEnumerable<ResourceReference> ResourceReferences
		{
			get { return ReadTable(tableNames[2], rs => new ResourceReference { SourceID = rs.GetString(0), SourceFileID = rs.GetString(1), DestinationID = rs.GetString(2) }); }
		}

		public IEnumerable<Property> Properties
		{
			get { return ReadTable(tableNames[3], rs => new Property { ResourceID = rs.GetString(0), Name = rs.GetString(1), Value = AsString(rs[2]), FileID = rs.GetString(3) }); }
		}

		static string AsString(object value)
		{
			return value is DBNull ? null : (string)value;
		}

		SqlCeResultSet OpenTable(string table)
		{
			using(var command = new SqlCeCommand(table, this.connection))
			{
				// TableDirect makes the command text a table name, so the whole table is read
				// without writing a query.
				command.CommandType = CommandType.TableDirect;
				return command.ExecuteResultSet(ResultSetOptions.None);
			}
		}

		/// <summary>
		/// This is a lazy iterator. The table opens on the first MoveNext, and the result set
		/// closes when enumeration ends or is disposed early, so the connection must still be open
		/// while enumerating.
		/// </summary>
		IEnumerable<T> ReadTable<T>(string table, Func<SqlCeResultSet, T> read)
		{
			using(var rs = OpenTable(table))
				while(rs.Read())
					yield return read(rs);
		}

		public void Dispose()
		{
			DisposableUtil.DisposeAndNull(ref this.connection);
		}
	}
}
