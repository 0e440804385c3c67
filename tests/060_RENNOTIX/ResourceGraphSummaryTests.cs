using System;
using System.Data.Odbc;
using System.IO;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.ToolsBase.Model.StatisticsDB;
using Tests.EngineResourceGraphFile;
using Tests.Resource;
using Tests.StatisticsDB;

namespace Tests.ResourceGraphSummary
{
	[TestFixture, NonParallelizable]
	public class ResourceGraphSummaryTests
	{
		static void Execute(string sql)
		{
			using (var connection = new OdbcConnection(ConnectionHelper.ConnectionString))
			{
				connection.Open();
				using (var command = new OdbcCommand(sql, connection))
					command.ExecuteNonQuery();
			}
		}

		static long Scalar(string sql)
		{
			using (var connection = new OdbcConnection(ConnectionHelper.ConnectionString))
			{
				connection.Open();
				using (var command = new OdbcCommand(sql, connection))
					return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// A build folder holding one graph snapshot gives one data set whose owners' file sizes
		/// add up to the graph's resources.
		/// </summary>
		[Test]
		public void Main_WritesTheTotalsOfEachBuildsSnapshots()
		{
			string builds = Path.Combine(Path.GetTempPath(), "summary_" + Guid.NewGuid().ToString("N"));
			string build = Path.Combine(builds, "build-100");
			Directory.CreateDirectory(build);
			ResourceInfoMap.Save(ResourceGraphFileTests.MakeDocument(), Path.Combine(build, "town_pc-2026-12-13 10.00.00.info.gz"));
			string settings = Path.Combine(builds, "editorsettings.project.xml");
			File.WriteAllText(settings, "<Settings><Budget><Platform Name='PC'><Pool Name='System'><Owner Name='Core' Amount='12 MB' /></Pool></Platform></Budget></Settings>");
			using (new StatisticsDatabase())
			{
				try
				{
					// The program numbers new rows from 0 until the server gives their IDs; a database
					// in use has handed out IDs well above those.
					foreach (string table in new[] { "rp_data_sets", "rp_states", "rp_data_points" })
						Execute("ALTER TABLE " + table + " AUTO_INCREMENT = 1000");
					string output;
					int exitCode = ResourceProgramRunner.Run("ResourceGraphSummary.exe", "\"" + Path.Combine(builds, "build-*") + "\" \"" + settings + "\" *", out output);

					Assert.AreEqual(0, exitCode, output);
					StringAssert.Contains("Creating summary for build=build-100, scene=town, platform=pc", output);
					Assert.AreEqual(1, Scalar("SELECT COUNT(*) FROM rp_data_sets WHERE BuildLabel = 'build-100' AND SceneName = 'assembly:/levels/town.entity'"));
					Assert.AreEqual(2048 + 1000 + 500, Scalar("SELECT SUM(xValue) FROM rp_properties WHERE xKey = 'Filesize'"));
					Assert.AreEqual(4096, Scalar("SELECT SUM(xValue) FROM rp_properties WHERE xKey = 'GPU'"));
				}
				finally
				{
					Directory.Delete(builds, true);
				}
			}
		}

		[Test]
		public void Main_RefusesAPathWithoutBuilds()
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("ResourceGraphSummary.exe", "\"" + Path.Combine(Path.GetTempPath(), "no-builds-*") + "\" x.xml *", out output));
			StringAssert.Contains("Error: No snapshots found in build robot output path", output);
		}
	}
}
