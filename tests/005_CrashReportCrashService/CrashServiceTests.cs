/*
 * Starts a local crash service host over a scratch folder and submits one crash through a WCF
 * channel on the SOAP endpoint. It then looks up the same crash by its fingerprint through the
 * REST client on the second endpoint. The fingerprint computed from the submitted CrashData links
 * the two halves: a query with that code finds the key the submit returned, and the same query
 * with the code shifted by one finds nothing. Host and folder are torn down in finally, so a
 * failed assertion still frees both ports and the disk.
 */
using System;
using System.IO;
using System.ServiceModel;
using CrashReport.CrashService;
using NUnit.Framework;

namespace Tests.CrashService
{
    /// <summary>
    /// The crash service contract as the reporter uses it (WCF basic HTTP binding, XmlSerializer
    /// format) and the crash query client, against the loopback crash-service stand-in.
    /// </summary>
    [TestFixture]
    public class CrashServiceTests
    {
        [Test]
        public void SubmitCrashReport_ReachesServiceAndQueryFindsTicket()
        {
            var folder = Path.Combine(Path.GetTempPath(), "crashsvc_" + Guid.NewGuid().ToString("N"));
            var host = new CrashServiceHost(folder);
            host.Start("http://127.0.0.1:18733/CrashService", "http://127.0.0.1:18734/CrashRest/");
            try
            {
                var crash = new CrashData
                {
                    ModuleName = "tool.exe",
                    Platform = Platform.Win64,
                    Description = "broke",
                    PatchedChangelists = new[] { "11", "12" },
                    Exceptions = new[] { new ExceptionData { Type = "E", Message = "m", Callstack = new CallstackData { Lines = new[] { new CallstackLineData { ModuleName = "tool", MethodName = "A.B" } } } } }
                };
                var factory = new ChannelFactory<ICrashService>(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:18733/CrashService"));
                var result = factory.CreateChannel().SubmitCrashReport(crash);
                Assert.AreEqual(JiraResult.ResultCode.Success, result.Code);
                // The first report into a fresh folder gets key number 1 under CRASH, the same
                // project name the later query passes.
                Assert.AreEqual("CRASH-1", result.JiraKey);
                factory.Close();

                var print = new CrashFingerPrint(crash);
                var aggregate = new CrashRestService("http://127.0.0.1:18734/CrashRest").GetCrash("CRASH", print.Code, print.Subcode, true);
                CollectionAssert.AreEqual(new[] { "CRASH-1" }, aggregate.JiraKeys);
                // Raising only the code by one gives a fingerprint no stored crash has, and
                // GetCrash then returns null rather than an empty aggregate.
                Assert.IsNull(new CrashRestService("http://127.0.0.1:18734/CrashRest").GetCrash("CRASH", print.Code + 1, print.Subcode, true));
            }
            finally
            {
                host.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
