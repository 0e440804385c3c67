/*
 * Checks remote calls between a listener and a client connection in the same process. The one-time
 * setup picks a free port, sets the main dispatcher and registers four functions, each under its
 * own thread policy. It then starts the listener, connects the client and registers the client as
 * the remote site "TestServer"; teardown disconnects and stops. The tests call by connection and
 * by site name, and check that serial calls arrive in order on a background thread. They also
 * check failures for unknown sites, unknown functions and functions that throw, and that a site
 * name can be registered again after a registration timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace Tests.RemoteCalls
{
	// A ConnectionListener and a client Connection of the same process, over 127.0.0.1.
	[TestFixture, Timeout(60000)]
	public class RemoteCallManagerTests
	{
		ConnectionListener listener;
		Connection client;
		/// <summary>
		/// Written by the SERIAL handler on its worker thread and read by the tests, so it is
		/// locked on both sides.
		/// </summary>
		readonly List<int> serialCalls = new List<int>();
		/// <summary>
		/// Set inside the serialCalls lock; |= makes a single foreground call set it for good.
		/// </summary>
		bool serialOnForegroundThread;

		static RemoteCallManager Manager { get { return Singleton<RemoteCallManager>.Instance; } }

		[OneTimeSetUp]
		public void Start()
		{
			// Port 0 lets the OS assign a free port; stopping the probe frees that port for the
			// listener.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			Manager.RegisterFunction("Test.Add", new GenericDelegates.Func<int, int, int>((a, b) => a + b), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			// The first argument is the list of parts and the second is the separator, matching
			// the call below.
			Manager.RegisterFunction("Test.Join", new GenericDelegates.Func<string, List<string>, string>((parts, separator) => string.Join(separator, parts)), "", RemoteCallManager.CallThreadPolicy.INLINE);
			// Always throws, with a message that includes n.
			Manager.RegisterFunction("Test.Find", new GenericDelegates.Func<string, int>(n => { throw new KeyNotFoundException("no item " + n); }), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Manager.RegisterFunction("Test.Record", new GenericDelegates.VoidFunc<int>(n => { lock (serialCalls) { serialCalls.Add(n); serialOnForegroundThread |= !Thread.CurrentThread.IsBackground; } }), "", RemoteCallManager.CallThreadPolicy.SERIAL);

			listener = new ConnectionListener();
			string error;
			Assert.IsTrue(listener.Start(port, out error), error);
			client = Singleton<ConnectionManager>.Instance.CreateConnection("127.0.0.1", port, 5000);
			Assert.IsNotNull(client);
			// This name lets calls address the client by site name instead of by connection.
			Manager.RegisterOutgoingRemoteSite(client, "TestServer");
		}

		[OneTimeTearDown]
		public void Stop()
		{
			client.Disconnect();
			listener.Stop();
		}

		[Test]
		public void CallsReturnTheRemoteResult()
		{
			Assert.AreEqual(5, Manager.Call(client, "Test.Add", 2, 3));
			Assert.AreEqual("a-b-c", Manager.Call("TestServer", "Test.Join", new List<string> { "a", "b", "c" }, "-"));
		}

		[Test]
		public void SerialCallsRunInOrder()
		{
			// Queues 20 calls without waiting for them to run.
			for (int i = 0; i < 20; i++) Manager.CallNoReturn(client, false, "Test.Record", i);
			// 20 + 120 = 140 = 20 × 7; this call waits for its result.
			Assert.AreEqual(20 * 7, Manager.Call(client, "Test.Add", 20, 120));
			// Polls up to 50 × 50 ms = 2.5 s until all 20 calls are recorded.
			for (int i = 0; i < 50; i++) { lock (serialCalls) if (serialCalls.Count == 20) break; Thread.Sleep(50); }
			lock (serialCalls) CollectionAssert.AreEqual(System.Linq.Enumerable.Range(0, 20), serialCalls);
			// The serial worker is never stopped; a foreground thread would keep the process alive.
			Assert.IsFalse(serialOnForegroundThread);
		}

		[Test]
		public void CallsToUnknownSitesOrFunctionsFail()
		{
			Assert.Throws<RemoteCallException>(() => Manager.Call("NoSuchSite", "Test.Add", 1, 2));
			var e = Assert.Throws<RemoteCallException>(() => Manager.CallWithTimeout(client, "Test.Missing", TimeSpan.FromSeconds(2), 1));
			// The error message names the missing function.
			StringAssert.Contains("unregistered function Test.Missing", e.Message);
		}

		[Test]
		public void CallsToAFunctionThatThrowsFailWithItsMessage()
		{
			// The function's own exception message comes back in the RemoteCallException.
			var e = Assert.Throws<RemoteCallException>(() => Manager.CallWithTimeout(client, "Test.Find", TimeSpan.FromSeconds(20), 7));
			StringAssert.Contains("no item 7", e.Message);
		}

		[Test]
		public void SiteNameIsFreeAgainAfterARegistrationTimeout()
		{
			// This peer accepts the connection but never answers the registration.
			var silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				int port = ((IPEndPoint)silent.LocalEndpoint).Port;
				// The second round registers "SilentPeer" again after the first has timed out;
				// each round must end in RemoteCallException after the 1 s wait.
				for (int i = 0; i < 2; i++)
				{
					Connection connection = Singleton<ConnectionManager>.Instance.CreateConnection("127.0.0.1", port, 5000);
					Assert.IsNotNull(connection);
					Assert.Throws<RemoteCallException>(() => Manager.RegisterOutgoingRemoteSite(connection, "SilentPeer", TimeSpan.FromSeconds(1)));
				}
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
