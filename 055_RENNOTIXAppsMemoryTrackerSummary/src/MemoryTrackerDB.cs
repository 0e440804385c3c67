/*
 * Writes memory-tracking snapshots into a database over a single ODBC connection, with an optional
 * transaction, and prunes old snapshots. A typical write goes: construct, queue scope strings with
 * AddStrings, resolve them to integer keys with MapStrings, insert a data point row with
 * CreateSet, then pass the returned ID to InsertCallSites and InsertSymbols, and finally Commit.
 * InsertCallSites looks up every scope in the key dictionary that MapStrings fills, so mapping
 * must come first. Every command joins the shared transaction, which is null when running without
 * one or after Commit. Disposing while a transaction is still open discards the uncommitted work.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq;
using System.Text;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.StatisticsDB;

namespace RENNOTIX.Apps.MemoryTrackerSummary
{
	public class MemoryTrackerDB : DisposableUtil.ManagedStrictDisposable
	{
		/// <summary>
		/// Opened in the constructor and released only in DisposeManagedResources.
		/// </summary>
		private OdbcConnection connection;
		/// <summary>
		/// Assigned to every command this class creates; null when running without a transaction or
		/// after Commit.
		/// </summary>
		private OdbcTransaction transaction;
		/// <summary>
		/// Strings queued by AddStrings until the next MapStrings call; they are filtered only
		/// against mappedStrings, not against each other.
		/// </summary>
		private readonly List<string> unmappedStrings = new List<string>();
		/// <summary>
		/// String-to-key mappings collected across all MapStrings calls; InsertCallSites reads
		/// scope keys from here.
		/// </summary>
		private readonly Dictionary<string, uint> mappedStrings = new Dictionary<string, uint>();
		private readonly IErrorContext context;

		private const string DATA_POINT_TABLE_NAME = "memtracker_data_set";
		private const string CONFIG_TABLE_NAME = "memtracker_config";
		private const string CALLSITE_TABLE_NAME = "memtracker_callsites";
		private const string SYMBOL_TABLE_NAME = "memtracker_symbols";
		private const string STRING_TABLE_NAME = "memtracker_strings";
		private const string TAG_TABLE_NAME = "memtracker_tags";
		private const string TAGGED_CALLSITE_TABLE_NAME = "memtracker_callsites_tagged";
		/// <summary>
		/// A temporary table, created and dropped inside each MapStrings call.
		/// </summary>
		private const string STRING_MAPPING_TABLE_NAME = "memtracker_pending_strings";

		/// <summary>
		/// These lengths are used as the sizes of the VarChar parameters below.
		/// </summary>
		const int CONFIG_KEY_LENGTH = 255;
		const int SCENE_NAME_LENGTH = 255;
		const int SEGMENT_NAME_LENGTH = 10;
		const int SYMBOL_NAME_LENGTH = 255;
		const int STATE_NAME_LENGTH = 255;
		const int SNAPSHOT_PATH_LENGTH = 255;

		/// <summary>
		/// Rows sent per batch by each BatchCommand.
		/// </summary>
		const int BATCH_SIZE = 50;
		/// <summary>
		/// Progress interval handed to every ProgressReporter this class starts.
		/// </summary>
		const int REPORT_INTERVAL = 5000;

		/// <summary>
		/// If opening the connection or starting the transaction throws, Dispose releases whatever
		/// was already opened before the exception is rethrown. Without this the connection would
		/// stay open, because the caller never receives an object to dispose.
		/// </summary>
		public MemoryTrackerDB(bool useTransaction, IErrorContext context)
		{
			this.context = context;
			try
			{
				connection = new OdbcConnection(ConnectionHelper.ConnectionString);
				connection.Open();
				if (!useTransaction)
				{
					context.ReportMessage("Warning: Running without transaction.");
					transaction = null;
				}
				else
				{
					context.ReportMessage("Starting transaction...");
					transaction = connection.BeginTransaction();
				}
			}
			catch (Exception)
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Queues only strings that have no key yet; no database work happens until MapStrings.
		/// </summary>
		public void AddStrings(IEnumerable<string> text)
		{
			unmappedStrings.AddRange(text.Where(s => !mappedStrings.ContainsKey(s)));
		}

		/// <summary>
		/// Resolves every queued string to the key it has in the strings table, adding the strings
		/// that table lacks. This takes five steps on one temporary table: upload with null keys,
		/// copy existing keys, insert the missing strings, copy keys again, then read everything
		/// back.
		/// </summary>
		public void MapStrings()
		{
			// NOTE: We need a table in the database that holds temporary mappings, because often big strings may exist.
			// NOTE: The temporary table contains all mappings, regardless of where strings are inserted, because it simplifies querying things at a later point.

			// Create temporary table for string-to-int mapping
			context.ReportMessage("Creating temporary table for string-to-int mapping...");
			using (OdbcCommand command = connection.CreateCommand())
			{
				StringBuilder commandText = new StringBuilder();
				commandText.AppendFormat("CREATE TEMPORARY TABLE {0} (", STRING_MAPPING_TABLE_NAME);
				commandText.Append("`xKey` INT UNSIGNED, ");
				commandText.Append("`xValue` TEXT NOT NULL ");
				commandText.Append(")");

				command.Transaction = transaction;
				command.CommandText = commandText.ToString();
				command.ExecuteNonQuery();
			}
			context.ReportMessage("Uploading {0} strings to temporary table for string-to-int mapping...", unmappedStrings.Count);
			using (BatchCommand temporaryTableWriteCommand = new BatchCommand(String.Format("INSERT INTO `{0}` (`xKey`, `xValue`) VALUES (?, ?)", STRING_MAPPING_TABLE_NAME), BATCH_SIZE, transaction, connection))
			{
				temporaryTableWriteCommand.CreateParameters = command =>
				{
					command.Parameters.Add("xKey", OdbcType.Int);
					command.Parameters.Add("xValue", OdbcType.Text);
				};
				using (ProgressReporter progress = ProgressReporter.Start("Uploading strings", REPORT_INTERVAL, unmappedStrings.Count))
				{
					temporaryTableWriteCommand.UploadingRecord += progress.Update;
					temporaryTableWriteCommand.Submit(unmappedStrings, (parameters, unmappedString) =>
					{
						// A null key marks a string as unmapped, so the later INSERT can select
						// exactly the strings that still lack a key.
						parameters["xKey"] = DBNull.Value;
						parameters["xValue"] = unmappedString;
					});
				}

				using (OdbcCommand command = connection.CreateCommand())
				{
					context.ReportMessage("Fetching existing string-to-int mappings into temporary table...");
					command.Transaction = transaction;
					// The join on the text copies keys for strings the strings table already
					// holds; all others stay NULL.
					command.CommandText = String.Format("UPDATE `{0}` AS m, `{1}` AS s SET m.xKey = s.xKey WHERE m.xValue = s.xValue", STRING_MAPPING_TABLE_NAME, STRING_TABLE_NAME);
					command.ExecuteNonQuery();

					context.ReportMessage("Creating new mappings for new strings...");
					// Only xValue is supplied here, so the strings table has to produce xKey
					// itself; the next UPDATE reads those new keys back.
					command.CommandText = String.Format("INSERT INTO `{0}` ( xValue ) SELECT xValue FROM `{1}` WHERE xKey IS NULL", STRING_TABLE_NAME, STRING_MAPPING_TABLE_NAME);
					command.ExecuteNonQuery();

					context.ReportMessage("Updated string-to-int mappings into temporary table...");
					// Same join as the first pass; this time it also matches the rows inserted
					// just above, so no key should remain NULL.
					command.CommandText = String.Format("UPDATE `{0}` AS m, `{1}` AS s SET m.xKey = s.xKey WHERE m.xValue = s.xValue", STRING_MAPPING_TABLE_NAME, STRING_TABLE_NAME);
					command.ExecuteNonQuery();

					context.ReportMessage("Fetching completed string-to-int mappings from database...");
					// Dropping the table in the same batch lets a later MapStrings call create it
					// again.
					command.CommandText = String.Format("SELECT * FROM `{0}`; DROP TABLE `{0}`", STRING_MAPPING_TABLE_NAME);
					using (OdbcDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Column 1 is xValue and column 0 is xKey; the key is read as a 64-bit
							// value and narrowed to uint.
							mappedStrings.Add(reader.GetString(1), (uint)reader.GetInt64(0)); // long to int...
						}
						reader.Close();
					}
				}
				// The queue is cleared only after every mapping has been read, so an exception
				// above leaves it intact.
				unmappedStrings.Clear();
			}
		}

		/// <summary>
		/// Key for aggregating allocations; two call sites are equal only when stack, segment and
		/// scope all match.
		/// </summary>
		public struct CallSite
		{
			private readonly string stack;
			private readonly string segment;
			private readonly string scope;
			private readonly int hashCode;

			public CallSite(string stack, string segment, string scope)
			{
				this.stack = stack;
				this.segment = segment;
				this.scope = scope;
				// A struct constructor must assign every field before it can call an instance
				// method such as ComputeHashCode.
				hashCode = 0; // Hack: this.hashCode must be assigned before ComputeHashCode is called.

				hashCode = ComputeHashCode();
			}

			public string Scope
			{
				get { return scope; }
			}

			public string Segment
			{
				get { return segment; }
			}

			public string Stack
			{
				get { return stack; }
			}

			public override bool Equals(object obj)
			{
				if (!(obj is CallSite)) return false;
				CallSite other = (CallSite) obj;
				// Comparing the cached hash first rejects most unequal call sites without
				// comparing any strings.
				return hashCode == other.hashCode && 
					stack == other.stack &&
					segment == other.segment &&
					scope == other.scope;
			}

			public override int GetHashCode()
			{
				return hashCode;
			}

			/// <summary>
			/// Feeds the three strings to Hasher in a fixed order, so swapping two of them
			/// generally gives a different hash.
			/// </summary>
			private int ComputeHashCode()
			{
				Hasher hasher = new Hasher();
				hasher.Append(stack);
				hasher.Append(segment);
				hasher.Append(scope);

				return hasher.Value;
			}
		};

		/// <summary>
		/// Running totals for one call site: count is the number of samples, sum their added value.
		/// </summary>
		public struct CallSiteData
		{
			public ulong sum;
			public ulong count;
		}
		/// <summary>
		/// Writes one row per call site under the data point idSet. The callSites sequence is
		/// enumerated twice, once by Count for progress and once by Submit, so it must be able to
		/// enumerate again. A scope that MapStrings did not map makes the dictionary lookup throw
		/// KeyNotFoundException.
		/// </summary>
		public void InsertCallSites(IEnumerable<KeyValuePair<CallSite, CallSiteData>> callSites, int idSet)
		{
			var queryText = String.Format("INSERT INTO `{0}` (`DataPointID`, `Segment`, `Scope`, `Stack`, `Count`, `Sum`) VALUES (?, ?, ?, ?, ?, ?)", CALLSITE_TABLE_NAME);
			using (BatchCommand insertDataPointCommand = new BatchCommand(queryText, BATCH_SIZE, transaction, connection))
			{
				insertDataPointCommand.CreateParameters = insertDataPointCommand =>
				{
					insertDataPointCommand.Parameters.Add("DataPointID", OdbcType.Int);
					insertDataPointCommand.Parameters.Add("Segment", OdbcType.VarChar, SEGMENT_NAME_LENGTH);
					insertDataPointCommand.Parameters.Add("Scope", OdbcType.Int);
					insertDataPointCommand.Parameters.Add("Stack", OdbcType.Text);
					insertDataPointCommand.Parameters.Add("Count", OdbcType.BigInt);
					insertDataPointCommand.Parameters.Add("Sum", OdbcType.BigInt);
				};
				using (ProgressReporter progress = ProgressReporter.Start("Uploading records", REPORT_INTERVAL, callSites.Count()))
				{
					insertDataPointCommand.UploadingRecord += progress.Update;
					insertDataPointCommand.Submit(callSites, (parameters, entry) =>
					{
						parameters["DataPointID"] = idSet;
						parameters["Segment"] = entry.Key.Segment;
						parameters["Scope"] = mappedStrings[entry.Key.Scope];
						parameters["Stack"] = entry.Key.Stack;
						parameters["Count"] = entry.Value.count;
						parameters["Sum"] = entry.Value.sum;
					});
				}
			}
		}

		/// <summary>
		/// The INSERT names no columns, so the three parameters must follow the column order of the
		/// symbols table.
		/// </summary>
		public void InsertSymbols(IEnumerable<KeyValuePair<ulong, string>> symbols, int idSet)
		{
			BatchCommand insertSymbolCommand = new BatchCommand(String.Format("INSERT INTO `{0}` VALUES (?, ?, ?)", SYMBOL_TABLE_NAME), BATCH_SIZE, transaction, connection);
			insertSymbolCommand.CreateParameters = insertSymbolCommand =>
			{
				insertSymbolCommand.Parameters.Add("DataPointID", OdbcType.Int);
				insertSymbolCommand.Parameters.Add("Address", OdbcType.BigInt);
				insertSymbolCommand.Parameters.Add("Name", OdbcType.VarChar, SYMBOL_NAME_LENGTH);
			};
			using (ProgressReporter progress = ProgressReporter.Start("Uploading symbols", REPORT_INTERVAL, symbols.Count()))
			{
				insertSymbolCommand.UploadingRecord += progress.Update;
				insertSymbolCommand.Submit(symbols, (parameters, entry) =>
				{
					parameters["DataPointID"] = idSet;
					parameters["Address"] = entry.Key;
					parameters["Name"] = entry.Value;
				});
			}
		}

		/// <summary>
		/// Inserts one data point row stamped with local time and returns its new ID.
		/// LAST_INSERT_ID() is per connection, so it reads back the ID from this connection's
		/// INSERT.
		/// </summary>
		public int CreateSet(string sceneName, TargetPlatformID platform, string stateName, uint? buildID, string snapshotPath)
		{
			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = String.Format("INSERT INTO `{0}` (`SceneName`, `TargetPlatform`, `StateName`, `TimeStamp`, `BuildID`, `SnapshotPath`) VALUES (?, ?, ?, ?, ?, ?)", DATA_POINT_TABLE_NAME);
				command.Parameters.Add("SceneName", OdbcType.VarChar, SCENE_NAME_LENGTH).Value = sceneName;
				command.Parameters.Add("TargetPlatform", OdbcType.Int).Value = platform;
				command.Parameters.Add("StateName", OdbcType.VarChar, STATE_NAME_LENGTH).Value = stateName;
				command.Parameters.Add("TimeStamp", OdbcType.DateTime).Value = DateTime.Now;
				// A missing build ID is sent as null; otherwise the boxed uint value is sent.
				command.Parameters.Add("BuildID", OdbcType.Int).Value = buildID == null ? null : (object)buildID.Value;
				command.Parameters.Add("SnapshotPath", OdbcType.VarChar, SNAPSHOT_PATH_LENGTH).Value = snapshotPath;
				command.ExecuteNonQuery();
			}

			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = "SELECT LAST_INSERT_ID()";
				// LAST_INSERT_ID() is an unsigned BIGINT, which ODBC may hand over as a decimal.
				return (int)Convert.ToInt64(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// Finds the highest data point ID among rows stamped before the start of the given day,
		/// along with that row's timestamp. Only the date is formatted into the SQL, so every time
		/// on the same day gives the same cutoff. If no row qualifies, MAX returns NULL and the
		/// method returns false with both outputs left at their defaults.
		/// </summary>
		public bool TryGetMostRecentOlderDataPoint(DateTime date, out uint dataPointID, out DateTime timeStamp)
		{
			dataPointID = 0;
			timeStamp = DateTime.MinValue;
			using (OdbcCommand command = connection.CreateCommand())
			{
				// MySQL stores the timestamp with a second resolution, so we need to use the date (using the time may lead to seeing snapshots after that time).
				command.Transaction = transaction;
				command.CommandText = String.Format("SELECT MAX(ID) FROM `{0}` WHERE `TimeStamp` < '{1:yyyy\\/MM\\/dd}'", DATA_POINT_TABLE_NAME, date);
				object r = command.ExecuteScalar();
				if (r is DBNull) return false;
				dataPointID = (uint)(long)r;
			}

			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = String.Format("SELECT `TimeStamp` FROM `{0}` WHERE ID = ?", DATA_POINT_TABLE_NAME);
				command.Parameters.Add("ID", OdbcType.Int).Value = dataPointID;
				timeStamp = (DateTime)command.ExecuteScalar();
			}
			return true;
		}

		/// <summary>
		/// Returns the number of data points with an ID up to and including dataPointID, and gives
		/// the number of all data points through totalCount.
		/// </summary>
		public int GetUpToAndIncludingCount(uint dataPointID, out int totalCount)
		{
			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = String.Format("SELECT COUNT(*) FROM `{0}`", DATA_POINT_TABLE_NAME);
				totalCount = (int)(long)command.ExecuteScalar();
			}
			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = String.Format("SELECT COUNT(*) FROM `{0}` WHERE ID <= ?", DATA_POINT_TABLE_NAME);
				command.Parameters.Add("ID", OdbcType.Int).Value = dataPointID;
				return (int)(long)command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Deletes every row tied to data points up to and including dataPointID. The dependent
		/// tables are cleared first and the data point table last, each in repeated batches of at
		/// most DELETE_LIMIT rows.
		/// </summary>
		public void PurgeDataPointsUpToAndIncluding(uint dataPointID)
		{
			const int DELETE_LIMIT = 100000; // delete in batches to avoid filling the journal to overflowing...
			string[] queryTemplates =
			{
				String.Format("`{0}` where DataPointID <= ? limit {1}", CALLSITE_TABLE_NAME, DELETE_LIMIT),
				String.Format("`{0}` where DataPointID <= ? limit {1}", SYMBOL_TABLE_NAME, DELETE_LIMIT),
				String.Format("`{0}` where DataPointID <= ? limit {1}", TAG_TABLE_NAME, DELETE_LIMIT),
				String.Format("`{0}` where DataPointID <= ? limit {1}", TAGGED_CALLSITE_TABLE_NAME, DELETE_LIMIT),
				String.Format("`{0}` where ID <= ? limit {1}", DATA_POINT_TABLE_NAME, DELETE_LIMIT),
			};

			using (OdbcCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				// One parameter serves all five queries, because each template has exactly one
				// placeholder.
				command.Parameters.Add("DataPointID", OdbcType.Int).Value = dataPointID;

				int queryIndex = 0;
				foreach (string q in queryTemplates)
				{
					string deleteQuery = "delete from " + q;
					string countQuery = "select count(*) from " + q;
					command.CommandText = countQuery;
					int initialCount = (int)(long) command.ExecuteScalar();
					int countRemaining = initialCount;
					// The placeholder is replaced only in the logged text; the query that runs
					// stays parameterised.
					ErrorContextUtil.ReportMessage(context, "Executing query {0}/{1}: \"{2}\"...", queryIndex + 1, queryTemplates.Length, deleteQuery.Replace("?", dataPointID.ToString()));
					command.CommandText = deleteQuery;
					var stopwatch = new Stopwatch();
					stopwatch.Start();
					for (;;)
					{
						TimeSpan prev = stopwatch.Elapsed;
						int affected = command.ExecuteNonQuery();
						countRemaining -= affected;
						TimeSpan elapsed = stopwatch.Elapsed;
						var batchElapsed = elapsed - prev;
						string estimation = "N/A";
						int deletedCount = initialCount - countRemaining;
						if (deletedCount > 0)
						{
							double ticks = elapsed.Ticks;
							// ETA scales the time spent so far by the ratio of rows left to rows
							// deleted: 200000 deleted in 40 s with 100000 left gives 40 × 100000 /
							// 200000 = 20 s.
							var eta = new TimeSpan((long)(ticks * countRemaining / deletedCount));
							estimation = eta.ToString();
						}
						ErrorContextUtil.ReportMessage(context, "{0}/{1} rows deleted (Batch {2}, Total {3}, ETA {4}).", initialCount - countRemaining, initialCount, batchElapsed, elapsed, estimation);
						// A batch smaller than the limit means no matching rows are left for this
						// table.
						if (affected != DELETE_LIMIT) break;
					}
					context.ReportMessage("Done.");
					queryIndex ++;
				}
			}
		}

		/// <summary>
		/// Disposing and nulling the transaction after it commits keeps DisposeManagedResources
		/// from reporting a rollback; without a transaction this method does nothing.
		/// </summary>
		public void Commit()
		{
			if (transaction != null)
			{
				context.ReportMessage("Committing transaction...");
				transaction.Commit();
				DisposableUtil.DisposeAndNull(ref transaction);
			}
		}

		/// <summary>
		/// An uncommitted transaction is disposed before the connection it belongs to, which
		/// discards its changes.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			if (transaction != null)
			{
				context.ReportMessage("Rolling back transaction...");
				DisposableUtil.DisposeAndNull(ref transaction);
			}
			DisposableUtil.DisposeAndNull(ref connection);
		}
	}
}
