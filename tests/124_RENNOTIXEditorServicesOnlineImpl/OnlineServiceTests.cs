/*
 * Starts a separate OnlineServer.exe under mono on a free loopback port, loads the online service
 * as an editor plug-in with a settings service pointing it at that server, and checks what it
 * fetches and how it fails. The helpers run in a fixed order: pick a port, start the server and
 * wait for its first output line, start the service and wait while it is busy, then stop the
 * server by closing its input. The error test builds its own data folder, so the version list
 * loads while contract parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace Tests.OnlineServices
{
    [TestFixture]
    public class OnlineServiceTests
    {
        // The editor's settings, as /Settings/Online/@Url names the online server.
        sealed class Settings : IEditorSettingsService
        {
            /// <summary>
            /// Carries one node list per settings query; GetEditorSettingsNodes leaves Origin
            /// unset.
            /// </summary>
            sealed class Occurence : IXmlNodeListOccurence
            {
                public IErrorMessageOrigin Origin { get; set; }
                public XmlNodeList Nodes { get; set; }
            }

            readonly XmlDocument document = new XmlDocument();
            public Settings(string url) { document.LoadXml("<Settings><Online Url='" + url + "' /></Settings>"); }

            public IEnumerable<IXmlNodeListOccurence> GetEditorSettingsNodes(string path)
            {
                // Yields a single occurrence whose nodes are the XPath matches in the one-element
                // settings document, so /Settings/Online/@Url gives the URL passed to the
                // constructor.
                yield return new Occurence { Nodes = document.DocumentElement.SelectNodes(path) };
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port; the listener is stopped again
            // so the server process can bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static Process StartServer(string prefix, string dataFolder)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "OnlineServer.exe") + "\" " + prefix + " \"" + dataFolder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            var server = Process.Start(info);
            // Blocks until the server's first output line, which must mention listening, so no
            // request is sent before it accepts connections.
            StringAssert.Contains("listening", server.StandardOutput.ReadLine());
            return server;
        }

        static void Stop(Process server)
        {
            // Closing standard input lets the server end; if it has not exited within 5000 ms it
            // is killed, and the process is disposed either way.
            server.StandardInput.Close();
            if (!server.WaitForExit(5000))
            {
                server.Kill();
            }
            server.Dispose();
        }

        static IOnlineService StartService(ServiceManager manager, string url)
        {
            // The settings service is added before the plug-in folder is loaded and all services
            // start, so the online service can read the URL when it starts.
            manager.AddService(new PluginServiceDescriptor(ServiceIdentifier.Of<IEditorSettingsService>(), new Settings(url)));
            manager.LoadServicesInFolder(TestContext.CurrentContext.TestDirectory, new[] { "RENNOTIX.Editor.Services.Online.Implementation" }, ".plugin.dll");
            manager.StartAllServices();
            var service = manager.GetServiceInstance<IOnlineService>();
            // Polls at most 200 times, 50 ms apart, about 10 seconds in all, for the connection
            // attempt to finish before IsConnected is checked.
            for (int i = 0; i < 200 && service.IsBusy; i++)
            {
                Thread.Sleep(50);
            }
            Assert.IsFalse(service.IsBusy, "still connecting");
            return service;
        }

        [Test]
        public void ServiceLoadedAsEditorPlugIn_FetchesTheServedContractsAndAnswersTheUserChannel()
        {
            string prefix = string.Format("http://127.0.0.1:{0}/online/", FreePort());
            Process server = StartServer(prefix, Path.Combine(TestContext.CurrentContext.TestDirectory, "OnlineServerData"));
            try
            {
                var service = StartService(new ServiceManager(), prefix);
                Assert.IsTrue(service.IsConnected);
                Assert.AreEqual("dev", service.EnvironmentName);

                var contracts = service.FetchContracts().Result;
                Assert.IsTrue(contracts.HasSucceeded);
                // Titles are compared in order, so the order of the served list counts.
                CollectionAssert.AreEqual(new[] { "Courier Run", "Silent Ledger", "Rooftop Escape" }, contracts.Payload.Select(c => c.Metadata.Title));
                Assert.IsTrue(contracts.Payload.All(c => c.EditData.Source == ContractSource.ONLINE));

                var profile = service.IssueUserChannelRequest("ProfileService", "GetProfile").Result;
                StringAssert.Contains("Level Designer", profile.Payload);

                service.EnvironmentName = "staging";
                // Choosing another environment leaves the service disconnected.
                Assert.IsFalse(service.IsConnected);
            }
            finally
            {
                Stop(server);
            }
        }

        [Test]
        public void ServiceErrors_BadAddressServerDownBadJsonAndUnknownRequestFail()
        {
            // A URL that cannot be parsed and a port with no server both end not connected.
            Assert.IsFalse(StartService(new ServiceManager(), "http://bad address/").IsConnected);
            Assert.IsFalse(StartService(new ServiceManager(), string.Format("http://127.0.0.1:{0}/", FreePort())).IsConnected);

            string data = Path.Combine(Path.GetTempPath(), "onlinedata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "dev"));
            File.WriteAllText(Path.Combine(data, "versions.json"), "{ \"Versions\": [ { \"Name\": \"dev\", \"SERVER_VER\": \"1.4.0\" } ] }");
            // versions.json offers the dev environment, so the service connects, while dev's
            // contracts.json holds HTML instead of JSON.
            File.WriteAllText(Path.Combine(data, "dev", "contracts.json"), "<html>Service Unavailable</html>");
            string prefix = string.Format("http://127.0.0.1:{0}/online/", FreePort());
            Process server = StartServer(prefix, data);
            try
            {
                var service = StartService(new ServiceManager(), prefix);
                Assert.IsTrue(service.IsConnected);
                var badJson = service.FetchContracts().Result;
                Assert.IsTrue(badJson.HasFailed);
                StringAssert.Contains("Unexpected character", badJson.Information.Single().ToString());
                Assert.IsTrue(service.IssueUserChannelRequest("ProfileService", "GetProfile").Result.HasFailed);

                Stop(server);
                // Cleared so the finally block does not stop the server a second time.
                server = null;
                var down = service.FetchContracts().Result;
                Assert.IsTrue(down.HasFailed);
                StringAssert.Contains("FAILED", down.Information.Single().ToString());
            }
            finally
            {
                if (server != null)
                {
                    Stop(server);
                }
                Directory.Delete(data, true);
            }
        }
    }
}
