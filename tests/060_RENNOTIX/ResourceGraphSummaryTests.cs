/*
 * Runs ResourceGraphSummary.exe on build folders matched by a wildcard and checks the rows it
 * writes to the statistics database over ODBC. The main test saves the same graph document into
 * two build folders, writes a budget settings file and runs the program inside a
 * StatisticsDatabase scope; Scalar then reads single numbers back. NonParallelizable keeps these
 * tests from running alongside others.
 */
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
		/// <summary>
		/// Opens a new connection per query and returns the first column of the first row;
		/// Convert.ToInt64 accepts whichever numeric type the driver returns for COUNT or SUM.
		/// </summary>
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
		/// Two build folders holding one graph snapshot each give one data set a build whose
		/// owners' file sizes add up to the graph's resources, on a fresh database.
		/// </summary>
		[Test]
		public void Main_WritesTheTotalsOfEachBuildsSnapshots()
		{
			string builds = Path.Combine(Path.GetTempPath(), "summary_" + Guid.NewGuid().ToString("N"));
			foreach (string build in new[] { Path.Combine(builds, "build-100"), Path.Combine(builds, "build-101") })
			{
				Directory.CreateDirectory(build);
				// The last character of the folder name, '0' for build-100 and '1' for build-101,
				// is appended so the two snapshot file names differ.
				ResourceInfoMap.Save(ResourceGraphFileTests.MakeDocument(), Path.Combine(build, "town_pc-2026-12-13 10.00.0" + build.Substring(build.Length - 1) + ".info.gz"));
			}
			string settings = Path.Combine(builds, "editorsettings.project.xml");
			File.WriteAllText(settings, "<Settings><Budget><Platform Name='PC'><Pool Name='System'><Owner Name='Core' Amount='12 MB' /></Pool></Platform></Budget></Settings>");
			using (new StatisticsDatabase())
			{
				try
				{
					string output;
					// Arguments: a wildcard over the build folders, the settings file, and '*'
					// last.
					int exitCode = ResourceProgramRunner.Run("ResourceGraphSummary.exe", "\"" + Path.Combine(builds, "build-*") + "\" \"" + settings + "\" *", out output);

					Assert.AreEqual(0, exitCode, output);
					StringAssert.Contains("Creating summary for build=build-101, scene=town, platform=pc", output);
					Assert.AreEqual(1, Scalar("SELECT COUNT(*) FROM rp_data_sets WHERE BuildLabel = 'build-100' AND SceneName = 'assembly:/levels/town.entity'"));
					Assert.AreEqual(2, Scalar("SELECT COUNT(DISTINCT BuildLabel) FROM rp_data_sets JOIN rp_data_points dp ON dp.DataSetID = rp_data_sets.ID JOIN rp_properties p ON p.DataPointID = dp.ID"));
					// Both builds hold the same document, so each sum is twice the per-build
					// total: 2 × (2048 + 1000 + 500) = 7096 for file size and 2 × 4096 = 8192 for
					// GPU.
					Assert.AreEqual(2 * (2048 + 1000 + 500), Scalar("SELECT SUM(xValue) FROM rp_properties WHERE xKey = 'Filesize'"));
					Assert.AreEqual(2 * 4096, Scalar("SELECT SUM(xValue) FROM rp_properties WHERE xKey = 'GPU'"));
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
			// A wildcard that matches no folder in the temp path gives exit 1 and the no-snapshots
			// error.
			Assert.AreEqual(1, ResourceProgramRunner.Run("ResourceGraphSummary.exe", "\"" + Path.Combine(Path.GetTempPath(), "no-builds-*") + "\" x.xml *", out output));
			StringAssert.Contains("Error: No snapshots found in build robot output path", output);
		}
	}
}
