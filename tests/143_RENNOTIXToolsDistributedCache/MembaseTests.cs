/*
 * Starts a local memcached process on a free loopback port before the tests and kills it
 * afterwards. Each test opens a Membase client against that port and checks results of storing,
 * reading, removing and wiping. A last test points the client at a port with no server, where
 * failures come back as false or null.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.DistributedCache;

namespace Tests.DistributedCache
{
	// Runs the client against Debian's memcached, started here on loopback and stopped at the end.
	[TestFixture]
	public class MembaseTests
	{
		/// <summary>
		/// Stays null when the process could not start, which StopMemcached checks for.
		/// </summary>
		Process memcached;
		int port;

		[OneTimeSetUp]
		public void StartMemcached()
		{
			// Binding to port 0 makes the system choose a free port, which is read back and
			// released for memcached.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// The options are listen on loopback, no UDP, 16 MB of memory, run as root, and the
			// chosen TCP port.
			memcached = Process.Start(new ProcessStartInfo("memcached", "-l 127.0.0.1 -U 0 -m 16 -u root -p " + port) { UseShellExecute = false });
			// Polls for up to 50 × 100 ms, about five seconds, until a TCP connect succeeds.
			for (int i = 0; i < 50; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			Assert.Fail("memcached did not start");
		}

		[OneTimeTearDown]
		public void StopMemcached()
		{
			if (memcached != null && !memcached.HasExited) memcached.Kill();
		}

		[Test]
		public void StoreRetrieveRemoveAndWipe()
		{
			var cache = new Membase("127.0.0.1", port);
			// The value contains CR LF and a NUL, so the client must send the length it was given
			// rather than stop at these bytes.
			byte[] value = Encoding.ASCII.GetBytes("a\r\nb\0c");
			Assert.IsTrue(cache.StoreIfDoesntExist("key1", value));
			// Storing under an existing key fails, and the stored value is not replaced.
			Assert.IsFalse(cache.StoreIfDoesntExist("key1", new byte[] { 1 }), "add keeps an existing key");
			Assert.AreEqual(value, cache.Retrieve("key1"));

			Assert.IsTrue(cache.Remove("key1"));
			Assert.IsNull(cache.Retrieve("key1"));
			Assert.IsFalse(cache.Remove("key1"));

			// An empty value is stored and read back as an empty array, not as null.
			Assert.IsTrue(cache.StoreIfDoesntExist("key2", new byte[0]));
			Assert.AreEqual(new byte[0], cache.Retrieve("key2"));
			Assert.IsTrue(cache.Wipe());
			Assert.IsNull(cache.Retrieve("key2"));
			cache.Close();
		}

		[Test]
		public void InvalidKeysAreRefusedWithoutSending()
		{
			var cache = new Membase("127.0.0.1", port);
			// Keys with a space, line break or tab are refused, and the call returns a failure
			// instead of throwing.
			Assert.IsFalse(cache.StoreIfDoesntExist("two words", new byte[] { 1 }));
			Assert.IsNull(cache.Retrieve("line\nbreak"));
			Assert.IsFalse(cache.Remove("tab\t"));
			cache.Close();
		}

		[Test]
		public void NoServerGivesFailuresNotExceptions()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// Nothing listens on freePort, since its listener was stopped before the client was
			// built.
			var cache = new Membase("127.0.0.1", freePort);
			Assert.IsFalse(cache.StoreIfDoesntExist("k", new byte[] { 1 }));
			Assert.IsNull(cache.Retrieve("k"));
			Assert.IsFalse(cache.Wipe());
		}
	}
}
