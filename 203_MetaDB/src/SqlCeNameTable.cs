/*
 * Maps names to integer IDs stored in a table, with a case-insensitive in-memory cache in front of
 * it. GetOrCreateID checks the cache, then seeks the key index, and otherwise inserts a row with
 * the name in column 1 and reads the new ID from column 0. TryGetID does the same lookups but
 * never inserts. When a scheduler is given, every call is asserted to run on its thread.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using S = System;

namespace MetaDB
{
	class SqlCeNameTable : DisposableUtil.ManagedStrictDisposable
	{
		readonly SqlCeCommand command;
		readonly Dictionary<string, int> cache = new Dictionary<string, int>(S.StringComparer.OrdinalIgnoreCase);
		readonly SqlCeResultSet resultSet;

		WorkStealingTaskScheduler scheduler;

		public SqlCeNameTable(string tableName, string keyName, SqlCeConnection connection, WorkStealingTaskScheduler scheduler)
		{
			this.scheduler = scheduler;
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			command = new SqlCeCommand(tableName, connection);
			command.CommandType = S.Data.CommandType.TableDirect;
			// The index name follows the table_index_key pattern that
			// SqlCeTableDefinition.CreateTable builds, so the seek finds the index that method
			// created.
			command.IndexName = tableName + "_index_" + keyName;
			resultSet = command.ExecuteResultSet(ResultSetOptions.Updatable);
		}

		public int GetOrCreateID(string name)
		{
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			int id;
			if (cache.TryGetValue(name, out id))
				return id;

			// Seek only positions the result set; Read must follow before column 0 can be read.
			if (resultSet.Seek(DbSeekOptions.FirstEqual, name))
			{
				resultSet.Read();
				id = (int)resultSet[0];
				cache.Add(name, id);
				return id;
			}

			SqlCeUpdatableRecord record = resultSet.CreateRecord();
			record.SetValue(1, name);
			// Positioning on the inserted row lets the next line read the ID that the database
			// assigned to it.
			resultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
			id = (int)resultSet.GetValue(0);
			cache.Add(name, id);
			return id;
		}

		public bool TryGetID(string name, out int id)
		{
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			if (cache.TryGetValue(name, out id))
				return true;

			if (resultSet.Seek(DbSeekOptions.FirstEqual, name))
			{
				resultSet.Read();
				id = (int)resultSet[0];
				cache.Add(name, id);
				return true;
			}

			// On a miss, id keeps the default value that the failed cache lookup set.
			return false;
		}

		protected override void DisposeManagedResources()
		{
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			resultSet.Dispose();
			command.Dispose();
		}
	}
}
