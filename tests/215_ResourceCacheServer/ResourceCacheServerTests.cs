/*
 * Starts the cache server once for the fixture in an empty temporary working folder and calls it
 * through its remote-call proxy. Start waits for the server's banner line, then retries the
 * connection until it succeeds, failing early if the process has exited. Stop kills the process
 * and removes the folder. The helpers build client info that carries a protocol version, and
 * queries for one fixed texture target. One test uploads a build and walks through the query
 * outcomes, one checks cache data parsing on its own, and one checks refusals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using ResourceCacheServer;

namespace Tests.ResourceCacheServer
{
	// Runs bin/ResourceCacheServer.exe in a folder of its own and calls it through the project's
	// ResourceCacheServerProxy on 127.0.0.1.
	[TestFixture, Timeout(120000)]
	public class ResourceCacheServerTests
	{
		Process server;
		string folder;
		ResourceCacheServerProxy proxy;

		static readonly ResourceID Target = new ResourceID("[assembly:/textures/wall.texture](AsColorMap).pc_tex");
		static readonly ResourceID Source = new ResourceID("assembly:/textures/wall.texture");
		static readonly byte[] Packed = Encoding.ASCII.GetBytes("packed texture");

		[OneTimeSetUp]
		public void Start()
		{
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "ResourceCacheServer.exe") + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = folder,
			});
			// Reading the banner blocks until the server prints it, so connection attempts start
			// only after it is running.
			Assert.AreEqual("ResourceCacheServer running...", server.StandardOutput.ReadLine());
			RENNOTIX.Tools.Connection.RemoteCallManager.SetMainDispatcher(new RENNOTIX.Tools.Connection.ThreadPoolDispatcher());
			for (int i = 0; i < 100 && proxy == null; i++)
			{
				// Each failed attempt waits 100 ms, giving up after 100 tries, about 10 seconds in
				// all.
				try { proxy = new ResourceCacheServerProxy("127.0.0.1", ResourceCacheServerSettings.RemoteCallPort); }
				catch (Exception) { Assert.IsFalse(server.HasExited); Thread.Sleep(100); }
			}
			Assert.IsNotNull(proxy, "no connection to the server");
		}

		[OneTimeTearDown]
		public void Stop()
		{
			if (server != null && !server.HasExited) server.Kill();
			// Waits up to 5 seconds for the killed process to end before its working folder is
			// deleted.
			server.WaitForExit(5000);
			Directory.Delete(folder, true);
		}

		static ClientInfo Client(string version)
		{
			// The protocol version travels in AdditionalInfo under the version key; the refusal
			// test passes "2" to be turned away.
			return new ClientInfo { UserName = "tester", HostName = "localhost", HostIP = "127.0.0.1", AdditionalInfo = new Dictionary<string, string> { { ResourceCacheProtocolVersion.VersionKey, version } } };
		}

		static QueryInfo Query(params ResourceVersionID[] dependencies)
		{
			// Every query asks for the same Target; only the dependency list varies between calls.
			return new QueryInfo { ID = Target, PotentialDependencies = new List<ResourceVersionID>(dependencies) };
		}

		[Test]
		public void UploadedResourceIsFoundForTheSameDependencyVersions()
		{
			ConnectInfo connected = proxy.Connect(Client(ResourceCacheProtocolVersion.Version));
			Assert.IsNull(connected.ErrorMessage);
			Guid client = connected.ClientGuid;
			// Before any upload the target is not cached.
			Assert.AreEqual(QueryResult.Outcome.Unavailable, proxy.Query(client, Query()).outcome);

			MD5 sourceVersion = new MD5(Encoding.ASCII.GetBytes("source v1"));
			Guid upload = Guid.NewGuid();
			// The upload is a file named by its GUID in the upload folder under the server's
			// working folder, and it must exist before ResourceUploaded announces it.
			Directory.CreateDirectory(Path.Combine(folder, ResourceCacheServerSettings.UploadFolder));
			File.WriteAllBytes(Path.Combine(folder, ResourceCacheServerSettings.UploadFolder, upload.ToString()), ResourceCacheServerData.Serialize(
				new Dictionary<ResourceCacheServerData.ContentType, byte[]> { { ResourceCacheServerData.ContentType.Resource, Packed }, { ResourceCacheServerData.ContentType.BuildInfo, new byte[] { 1 } } }));
			proxy.ResourceUploaded(client, upload, Target, new MD5(Packed), new MD5(new byte[] { 1 }), new List<ResourceVersionID> { ResourceVersionID.Create(Source, sourceVersion) });

			QueryResult result = null;
			// The upload may not be stored yet when ResourceUploaded returns, so the query is
			// repeated every 100 ms, up to 50 times, until it stops answering Unavailable.
			for (int i = 0; i < 50 && (result == null || result.outcome == QueryResult.Outcome.Unavailable); i++)
			{
				Thread.Sleep(100);
				result = proxy.Query(client, Query());
			}
			// The server names the dependency the cached build rests on.
			Assert.AreEqual(QueryResult.Outcome.MoreDependenciesNeeded, result.outcome);
			CollectionAssert.AreEqual(new[] { Source }, result.PotentialDependencies);

			// A different hash for the same source doesn't match the stored build.
			result = proxy.Query(client, Query(ResourceVersionID.Create(Source, new MD5(Encoding.ASCII.GetBytes("source v2")))));
			Assert.AreEqual(QueryResult.Outcome.Unavailable, result.outcome);

			result = proxy.Query(client, Query(ResourceVersionID.Create(Source, sourceVersion)));
			Assert.AreEqual(QueryResult.Outcome.Available, result.outcome);
			Assert.AreEqual(new MD5(Packed), result.QueryAvailableInfo.MD5);
			// The returned FilePath is relative to the server's working folder, and the stored
			// file holds the same packed bytes.
			var stored = ResourceCacheServerData.Deserialize(File.ReadAllBytes(Path.Combine(folder, result.QueryAvailableInfo.FilePath)));
			Assert.AreEqual(Packed, stored[ResourceCacheServerData.ContentType.Resource]);
			proxy.Disconnect(client);
		}

		[Test]
		public void CacheDataWithALengthPastItsEndIsRefused()
		{
			byte[] data = ResourceCacheServerData.Serialize(new Dictionary<ResourceCacheServerData.ContentType, byte[]> { { ResourceCacheServerData.ContentType.TextOutput, new byte[] { 1, 2, 3 } } });
			Assert.AreEqual(new byte[] { 1, 2, 3 }, ResourceCacheServerData.Deserialize(data)[ResourceCacheServerData.ContentType.TextOutput]);
			// Dropping the last byte leaves the recorded length pointing past the data, which
			// Deserialize rejects with ArgumentException.
			Array.Resize(ref data, data.Length - 1);
			Assert.Throws<ArgumentException>(() => ResourceCacheServerData.Deserialize(data));
		}

		[Test]
		public void OtherProtocolVersionsAndUnknownClientsAreTurnedAway()
		{
			Assert.IsNotNull(proxy.Connect(Client("2")).ErrorMessage);
			// A GUID that Connect never returned is denied.
			Assert.AreEqual(QueryResult.Outcome.Denied, proxy.Query(Guid.NewGuid(), Query()).outcome);
			Guid client = proxy.Connect(Client(ResourceCacheProtocolVersion.Version)).ClientGuid;
			// An empty QueryInfo from a connected client is reported as malformed.
			Assert.AreEqual(QueryResult.Outcome.MalformedRequest, proxy.Query(client, new QueryInfo()).outcome);
		}
	}
}
