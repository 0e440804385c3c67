using System;
using System.Diagnostics;
using System.IO;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.StatServerServices;
using SqlServerStandIn;

namespace Tests.StatServer
{
	// Runs bin/StatServer.exe as its own process; its StatServer.exe.config points it at the SQL
	// Server stand-in started here on 127.0.0.1:1433.
	[TestFixture, Timeout(120000)]
	public class StatServerTests
	{
		SqlServer sqlServer;
		Process statServer;
		string folder;

		[OneTimeSetUp]
		public void Start()
		{
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			sqlServer = new SqlServer(1433, Path.Combine(folder, "data"));
			sqlServer.Start();
			// The executable from the test output folder runs under mono. Standard output is
			// redirected so its start line can be read.
			statServer = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "StatServer.exe") + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = folder,
			});
			Assert.AreEqual("StatServer running...", statServer.StandardOutput.ReadLine());
			// Tries the service port up to 300 times with a 100 ms pause, about 30 seconds plus
			// connect time. After each refused connect it asserts the process is still alive, so a
			// crash fails at once.
			for (int i = 0; i < 300; i++)
			{
				// Opening and disposing a connection only proves that something listens on the
				// port.
				try { using (new TcpClient("127.0.0.1", StatServerSettings.Port)) return; }
				catch (SocketException) { Assert.IsFalse(statServer.HasExited); Thread.Sleep(100); }
			}
			Assert.Fail("StatServer did not open its endpoint");
		}

		[OneTimeTearDown]
		public void Stop()
		{
			// Only a running server is killed; WaitForExit then waits at most five seconds.
			if (statServer != null && !statServer.HasExited) statServer.Kill();
			statServer.WaitForExit(5000);
			SqlConnection.ClearAllPools();
			sqlServer.Dispose();
			Directory.Delete(folder, true);
		}

		// Mono's net.tcp client channel serves one request, so each call takes a new channel.
		static IStatServer Channel()
		{
			// Binary message encoding over streamed TCP; the client binding has to match the
			// server's for a call to be accepted.
			var binding = new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement { TransferMode = TransferMode.Streamed });
			var address = new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}/{1}", StatServerSettings.Port, StatServerSettings.ServiceName));
			return new ChannelFactory<IStatServer>(binding, address).CreateChannel();
		}

		static object Scalar(string sql)
		{
			using (var connection = new SqlConnection("Data Source=127.0.0.1;User ID=test;Password=test;Initial Catalog=ResourceServerStats"))
			using (var command = new SqlCommand(sql, connection))
			{
				connection.Open();
				// ExecuteScalar returns the first column of the first row as an object, which the
				// asserts compare with NUnit's numeric equality.
				return command.ExecuteScalar();
			}
		}

		[Test]
		public void ConnectStartsASessionAndStatsAreStoredPerBuildRule()
		{
			// 1UL << 34 is 17179869184 bytes. The value read back from Sessions has to equal 1L <<
			// 34.
			ServerSideStatsConfig config = Channel().Connect(new ClientInfo { MachineName = "build01", UserName = "tester", TotalPhysicalMemory = 1UL << 34, EnableCacheUploadSetting = true });
			Assert.AreEqual(60.0f, config.UpdateFrequency);
			Assert.AreEqual("build01", Scalar("SELECT machine_name FROM Sessions WHERE id = " + config.SessionID));
			Assert.AreEqual(1L << 34, Scalar("SELECT total_physical_memory FROM Sessions WHERE id = " + config.SessionID));

			Channel().UpdateStats(new RequestStats { SessionID = config.SessionID, BuildRule = "release_client.bat", PackCount = 3, PackTime = 1234 });
			// Rule names differing only in case share one BuildRules row.
			Channel().UpdateStats(new RequestStats { SessionID = config.SessionID, BuildRule = "RELEASE_client.bat", PackCount = 4 });
			Channel().UpdateStats(new RequestStats { SessionID = config.SessionID, BuildRule = "shaders.bat", PackCount = 5 });

			// Two rule rows are expected: one shared by the two case variants of
			// release_client.bat, and one for shaders.bat.
			Assert.AreEqual(2, Scalar("SELECT COUNT(*) FROM BuildRules"));
			// The shared row is found by the lower-case spelling sent in the first update, and it
			// has two Stats rows.
			Assert.AreEqual(2, Scalar("SELECT COUNT(*) FROM Stats WHERE build_rule_id = (SELECT id FROM BuildRules WHERE name = 'release_client.bat')"));
			// 3 + 4 + 5 = 12 across the three updates of this session.
			Assert.AreEqual(12, Scalar("SELECT SUM(packCount) FROM Stats WHERE session_id = " + config.SessionID));
			// Only the first update had packCount 3, so this reads its PackTime of 1234 back as a
			// long.
			Assert.AreEqual(1234L, Scalar("SELECT packTime FROM Stats WHERE packCount = 3"));
		}
	}
}
