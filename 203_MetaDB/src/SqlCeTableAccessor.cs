/*
 * Opens an updatable direct-table result set on one table and keeps one record for inserting rows.
 * Callers set fields on Record and then call InsertRecord, as often as needed. When a scheduler is
 * given, every call is asserted to run on its thread.
 */
using System.Data;
using System.Data.SqlServerCe;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace MetaDB
{
	public class SqlCeTableAccessor : DisposableUtil.ManagedStrictDisposable
	{
		SqlCeCommand command;
		readonly WorkStealingTaskScheduler scheduler;

		public SqlCeTableAccessor(string tableName, SqlCeConnection connection, WorkStealingTaskScheduler scheduler)
		{
			this.scheduler = scheduler;
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			command = connection.CreateCommand();
			command.CommandType = CommandType.TableDirect;
			command.CommandText = tableName;
			ResultSet = command.ExecuteResultSet(ResultSetOptions.Updatable);
			// One record is created here and passed to every InsertRecord call, so callers set its
			// fields before each insert.
			Record = ResultSet.CreateRecord();
		}

		public void InsertRecord(DbInsertOptions insertOptions = DbInsertOptions.PositionOnInsertedRow)
		{
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);
			ResultSet.Insert(Record, insertOptions);
		}

		public SqlCeUpdatableRecord Record { get; private set; }
		public SqlCeResultSet ResultSet { get; private set; }

		protected override void DisposeManagedResources()
		{
			G2Debug.Assert(scheduler == null || scheduler.IsCurrentThread);

			// Record and ResultSet are nulled so that use after disposal fails at once.
			Record = null;
			ResultSet.Dispose();
			ResultSet = null;
			DisposableUtil.DisposeAndNull(ref command);
		}
	}
}
