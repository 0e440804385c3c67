/*
 * Checks that OnlineVersionConfig reads the environment list from an HTTP server, and that a bad
 * URI, an unreachable server and badly shaped JSON each give a failed result. The first test
 * serves one response from an in-process HttpListener on its own thread while Retrieve runs on the
 * test thread.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Editor.Services.Online.Implementation;

namespace Tests.OnlineVersionConfig
{
    [TestFixture]
    public class OnlineVersionConfigTests
    {
        /// <summary>
        /// One SERVER_VER is a string and one a number; both are read back as strings, "1.4.0" and
        /// "3".
        /// </summary>
        private const string Json = "{ \"Versions\": [ { \"Name\": \"dev\", \"SERVER_VER\": \"1.4.0\" }, { \"Name\": \"live\", \"SERVER_VER\": 3 } ] }";

        [Test]
        public void Retrieve_ReadsTheEnvironmentsFromAServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var prefix = string.Format("http://127.0.0.1:{0}/", port);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Answers exactly one request, with the JSON above, whatever path is asked for.
                var server = new Thread(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(Json);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                server.Start();

                var result = RENNOTIX.Editor.Services.Online.Implementation.OnlineVersionConfig.Retrieve(prefix + "versions.json");
                // Join returns true only once the thread has served its request, within 5 seconds.
                Assert.IsTrue(server.Join(5000));
                Assert.IsFalse(result.HasFailed);
                Assert.AreEqual(2, result.Payload.Versions.Count);
                Assert.AreEqual("dev", result.Payload.Versions[0].Name);
                Assert.AreEqual("1.4.0", result.Payload.Versions[0].SERVER_VER.Value);
                Assert.AreEqual("3", result.Payload.Versions[1].SERVER_VER.Value);
            }
        }

        [Test]
        public void RetrieveAndParse_FailOnBadUriUnreachableServerAndBadJson()
        {
            Assert.IsTrue(RENNOTIX.Editor.Services.Online.Implementation.OnlineVersionConfig.Retrieve("not a uri").HasFailed);
            // Port 1 on loopback is expected to have no listener.
            Assert.IsTrue(RENNOTIX.Editor.Services.Online.Implementation.OnlineVersionConfig.Retrieve("http://127.0.0.1:1/versions.json").HasFailed);
            // A Versions entry that is a number rather than an object fails to parse.
            Assert.IsTrue(RENNOTIX.Editor.Services.Online.Implementation.OnlineVersionConfig.Parse("{ \"Versions\": [ 5 ] }").HasFailed);
        }
    }
}
