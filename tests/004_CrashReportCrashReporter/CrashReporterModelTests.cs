using System;
using System.IO;
using System.Reflection;
using CrashReport.CrashReporter;
using CrashReport.CrashService;
using NUnit.Framework;

namespace Tests.CrashReporter
{
    /// <summary>
    /// The reporter's model submitting a crash read from a crash folder to the crash service at
    /// the address its settings name (loopback), with the crash-service stand-in answering there.
    /// Mono has no WPF, so the model's steps that end the WPF application (waiting for the ready
    /// file, shutting down) cannot run here; the crash data is handed to the model as its parse
    /// step does.
    /// </summary>
    [TestFixture]
    public class CrashReporterModelTests
    {
        private class Reports : IReportService
        {
            public string Last;
            public void Report(string message, Exception exception = null) { Last = message; }
        }

        [Test]
        public void SubmitCrashReport_FilesTicketWithServiceAndReportsFailureWhenItIsGone()
        {
            var dir = Path.Combine(Path.GetTempPath(), "crash_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "CrashContext"));
            var file = Path.Combine(dir, "CrashContext", "crash.json");
            File.WriteAllText(file, "{ \"ModuleName\": \"tool.exe\", \"Version\": \"1.2.3\", \"Platform\": \"Win64\", \"Exceptions\": [ { \"Type\": \"NullReferenceException\", \"Message\": \"boom\", " +
                "\"Callstack\": { \"Lines\": [ { \"ModuleName\": \"tool\", \"MethodName\": \"Foo.Bar\" } ] } } ] }");
            var host = new CrashServiceHost(Path.Combine(dir, "reports"));
            host.Start(CrashServiceHost.DefaultServiceAddress, CrashServiceHost.DefaultRestAddress);
            try
            {
                var model = new CrashReporterModel(new Reports(), new DirectoryInfo(dir), "tool", -1);
                Assert.IsFalse(model.CanSubmitCrashReport());

                typeof(CrashReporterModel).GetProperty("CrashData").SetValue(model, CrashData.Deserialize(model.CrashDataFileInfo));
                Assert.AreEqual("NullReferenceException: boom", model.Message);
                Assert.IsTrue(model.IsOfficial);
                Assert.IsTrue(model.CanSubmitCrashReport());

                model.Description = "It broke while saving";
                Assert.IsTrue(model.SubmitCrashReport());
                Assert.AreEqual("CRASH-1", model.JiraKey);
                Assert.AreEqual("created", model.JiraVerb);
                Assert.IsTrue(model.HasSubmitted);

                // The same crash again is found by its fingerprint and attached to its ticket.
                var fingerPrint = new CrashFingerPrint(model.CrashData);
                typeof(CrashReporterModel).GetMethod("FetchCrashAggregateInfo", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(model, new object[] { "CRASH", fingerPrint.Code, fingerPrint.Subcode });
                Assert.IsTrue(model.HasFetchedInfo);
                Assert.IsNull(model.FetchingError);
                Assert.IsTrue(model.SubmitCrashReport());
                Assert.AreEqual("attached to", model.JiraVerb);
                Assert.AreEqual("CRASH-1", model.JiraKey);

                host.Stop();
                host = null;
                Assert.IsFalse(model.SubmitCrashReport());
                StringAssert.StartsWith("Failed to submit crash report", model.Response);
                Assert.AreEqual("CRASH-1", model.JiraKey);
            }
            finally
            {
                if (host != null)
                {
                    host.Stop();
                }
                Directory.Delete(dir, true);
            }
        }
    }
}
