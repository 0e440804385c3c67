/*
 * Integration tests against a real statistics database reached over ODBC, which StatisticsDatabase
 * starts once for the fixture and stops afterwards. The fixture is not parallelizable because its
 * tests share that one database. One test writes rows through BatchCommand, and another asks
 * BuildDataCache for a budget without stored project settings. The last inserts a data set, a
 * state, a data point and two properties into the statistics schema, plus a build and its task log
 * into the autobuild schema, and reads them back through the cache.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.StatisticsDB;

namespace Tests.StatisticsDB
{
	[TestFixture, NonParallelizable]
	public class StatisticsDBTests
	{
		private StatisticsDatabase database;

		[OneTimeSetUp]
		public void StartDatabase()
		{
			database = new StatisticsDatabase();
		}

		[OneTimeTearDown]
		public void StopDatabase()
		{
			database.Dispose();
		}

		/// <summary>
		/// Converts the scalar to long, since ODBC can return COUNT and SUM as different numeric
		/// types.
		/// </summary>
		private static long Scalar(OdbcConnection connection, string sql)
		{
			using (var command = new OdbcCommand(sql, connection))
				return System.Convert.ToInt64(command.ExecuteScalar());
		}

		[Test]
		public void BatchCommandWritesFullAndPartialBatches()
		{
			using (var connection = new OdbcConnection(ConnectionHelper.ConnectionString))
			{
				connection.Open();
				var transaction = connection.BeginTransaction();
				// With a batch size of 3, the seven records go out as batches of 3, 3 and 1, the
				// last one partial.
				var batch = new BatchCommand("INSERT INTO rp_properties (`DataPointID`, `xKey`, `xValue`) VALUES (?, ?, ?)", 3, transaction, connection);
				// Declares the three positional parameters, named so that the filler below can set
				// them by name.
				batch.CreateParameters = command =>
				{
					command.Parameters.Add("DataPointID", OdbcType.BigInt);
					command.Parameters.Add("xKey", OdbcType.VarChar, 32);
					command.Parameters.Add("xValue", OdbcType.BigInt);
				};
				var reported = new List<int>();
				// UploadingRecord reports the index of the first record in each batch: 0, 3 and 6
				// for seven records.
				batch.UploadingRecord += index => reported.Add(index);

				batch.Submit(Enumerable.Range(1, 7).ToList(), (parameters, i) =>
				{
					// Every row uses data point 9000, so the checks below count only these rows.
					parameters["DataPointID"] = 9000L;
					parameters["xKey"] = "Batch";
					parameters["xValue"] = (long)i;
				});
				transaction.Commit();

				Assert.AreEqual(7, Scalar(connection, "SELECT COUNT(*) FROM rp_properties WHERE DataPointID = 9000"));
				// The values are the records 1 to 7, so the count is 7 and the sum is 28.
				Assert.AreEqual(28, Scalar(connection, "SELECT SUM(xValue) FROM rp_properties WHERE DataPointID = 9000"));
				Assert.AreEqual(new[] { 0, 3, 6 }, reported.ToArray());
			}
		}

		[Test]
		public void BuildDataCacheWithoutStoredProjectSettingsGivesBudgetsOfAnEmptyConfiguration()
		{
			using (var cache = new BuildDataCache())
			{
				// A budget comes back even though no project settings are stored.
				var budget = cache.GetBudget(new ResourceID("assembly:/Scenes/Level1/level1.entity"));
				Assert.IsNotNull(budget);
				// The error descriptions are joined into the failure message so an unexpected
				// error explains itself.
				Assert.That(cache.Errors, Is.Empty, string.Join("; ", cache.Errors.Select(e => e.Description)));
			}
		}

		[Test]
		public void BuildDataCacheReadsLabelsMetricsAndBuildMessages()
		{
			const string label = "2026.12.01.123456";
			const string scene = "assembly:/Scenes/Level1/level1.entity";
			using (var connection = new OdbcConnection(ConnectionHelper.ConnectionString))
			{
				connection.Open();
				// The statements run as one command, so LAST_INSERT_ID refers to the row inserted
				// just before: the state takes the data set's ID, and both properties take the
				// data point's ID.
				using (var command = new OdbcCommand(
					"INSERT INTO rp_data_sets (BuildLabel, SceneName, TargetPlatform, AutobuildID, ErrorCount, WarningCount) VALUES (?, ?, 0, 41, 1, 2);" +
					"INSERT INTO rp_states (DataSetID, EntityID, Name) VALUES (LAST_INSERT_ID(), 'state-a', 'Streaming A');" +
					"INSERT INTO rp_data_points (DataSetID, StateID, Owner) SELECT DataSetID, ID, ? FROM rp_states WHERE EntityID = 'state-a';" +
					"INSERT INTO rp_properties (DataPointID, xKey, xValue) VALUES (LAST_INSERT_ID(), 'System', 4096), (LAST_INSERT_ID(), 'GPU', 512)", connection))
				{
					// ODBC parameters are positional: label, scene and owner fill the three
					// question marks in the order they are added.
					command.Parameters.Add("label", OdbcType.VarChar).Value = label;
					command.Parameters.Add("scene", OdbcType.VarChar).Value = scene;
					command.Parameters.Add("owner", OdbcType.TinyInt).Value = (byte)RuntimeResourceOwnerID.Core;
					command.ExecuteNonQuery();
				}
			}
			// The build row goes into the autobuild database with ID 41, the same ID the data set
			// refers to, so the cache can match them.
			using (var connection = new OdbcConnection(ConnectionHelper.AutoBuildG2ConnectionString))
			{
				connection.Open();
				using (var command = new OdbcCommand(
					"INSERT INTO Builds (Id, Name, StartTime, Changelist) VALUES (41, 'main_smoke_nightly', '2026-12-01 02:00:00', 123456);" +
					"INSERT INTO TaskExecutions (BuildId, TaskName, Log) VALUES (41, 'PackResourceGraph_level1_pc_main', ?)", connection))
				{
					// The log has one error line followed by an indented resource line, then one
					// warning; the test expects two messages for the scene.
					command.Parameters.Add("log", OdbcType.Text).Value =
						"Loading " + scene + "...\nError: Texture too big\n\t[assembly:/Textures/a.texture]\nWarning: Unused entity\nDone.\n";
					command.ExecuteNonQuery();
				}
			}

			using (var cache = new BuildDataCache())
			{
				// Only the inserted label is expected, so no other data set may exist when this
				// test runs.
				Assert.AreEqual(new[] { label }, cache.GetBuildLabels().ToArray());

				var data = cache.GetData(label);
				var sceneID = new ResourceID(scene);
				var partition = data.GetPartitions(sceneID).Single();
				// The indexer takes platform, partition, owner, scene and metric name; 4096 and
				// 512 come from the two property rows.
				Assert.AreEqual(4096, data[TargetPlatformID.PC, partition, RuntimeResourceOwnerID.Core, sceneID, "System"].Bytes);
				Assert.AreEqual(512, data[TargetPlatformID.PC, partition, RuntimeResourceOwnerID.Core, sceneID, "GPU"].Bytes);
				var info = data.GetBuildInfo(TargetPlatformID.PC, sceneID);
				// The autobuild ID and the warning count come from the data set row.
				Assert.AreEqual(41, info.AutobuildID);
				Assert.AreEqual(2, info.WarningCount);

				var messages = cache.GetMessages(label);
				Assert.That(cache.Errors, Is.Empty, string.Join("; ", cache.Errors.Select(e => e.Description)));
				Assert.AreEqual(2, messages[TargetPlatformID.PC, sceneID].Count());
			}
		}
	}
}
