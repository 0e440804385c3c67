// Stand-in for the crash service host (the server is not in the code base). It answers the
// ICrashService contract over WCF's basic HTTP binding: each submitted crash is written as XML to
// the reports folder and filed under a ticket key, one key per fingerprint (Code/Subcode), so a
// crash seen again is attached to its ticket. It also answers the crash query
// GET <rest>/crashes/<project>/<code>/<subcode> with the aggregate of the crashes filed so far.
// `CrashServiceHost [<service address>] [<rest address>] [<reports folder>]`, loopback by default;
// runs until Enter is pressed (or until Stop is called when hosted in a test).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace CrashReport.CrashService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class CrashServiceHost : ICrashService
    {
        public const string DefaultServiceAddress = "http://127.0.0.1:8733/CrashService";
        public const string DefaultRestAddress = "http://127.0.0.1:8734/CrashRest/";

        private readonly string reportsFolder;
        private readonly string project;
        private readonly Dictionary<string, string> keysByFingerPrint = new Dictionary<string, string>();
        private readonly List<CrashOccurence> occurences = new List<CrashOccurence>();
        private ServiceHost host;
        private HttpListener rest;

        public CrashServiceHost(string reportsFolder, string project = "CRASH")
        {
            this.reportsFolder = reportsFolder;
            this.project = project;
            Directory.CreateDirectory(reportsFolder);
        }

        public static int Main(string[] args)
        {
            var service = new CrashServiceHost(args.Length > 2 ? args[2] : "CrashReports");
            service.Start(args.Length > 0 ? args[0] : DefaultServiceAddress, args.Length > 1 ? args[1] : DefaultRestAddress);
            Console.WriteLine("Crash service listening; press Enter to stop.");
            Console.ReadLine();
            service.Stop();
            return 0;
        }

        public void Start(string serviceAddress, string restAddress)
        {
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(ICrashService), new BasicHttpBinding(), serviceAddress);
            host.Open();

            rest = new HttpListener();
            rest.Prefixes.Add(restAddress.EndsWith("/") ? restAddress : restAddress + "/");
            rest.Start();
            rest.BeginGetContext(OnRestRequest, null);
        }

        public void Stop()
        {
            rest.Close();
            host.Close();
        }

        public JiraResult SubmitCrashReport(CrashData crashData)
        {
            var fingerPrint = new CrashFingerPrint(crashData);
            string fingerPrintKey = fingerPrint.Code + "/" + fingerPrint.Subcode;
            string jiraKey;
            string verb = "attached to";
            lock (keysByFingerPrint)
            {
                if (!keysByFingerPrint.TryGetValue(fingerPrintKey, out jiraKey))
                {
                    // Ticket keys exist only in this process's memory and count up from
                    // <project>-1 on every run, so after a restart a known fingerprint gets a new
                    // key and earlier occurrences are gone from the query.
                    jiraKey = string.Format("{0}-{1}", project, keysByFingerPrint.Count + 1);
                    keysByFingerPrint.Add(fingerPrintKey, jiraKey);
                    verb = "created";
                }
                occurences.Add(new CrashOccurence
                {
                    id = occurences.Count + 1,
                    SessionId = crashData.SessionGuid,
                    Project = project,
                    Platform = crashData.Platform,
                    Code = fingerPrint.Code,
                    SubCode = fingerPrint.Subcode,
                    JiraKey = jiraKey,
                    ModuleName = crashData.ModuleName,
                    Username = crashData.UserName,
                    MachineName = crashData.MachineName,
                    Version = crashData.Version,
                    MiniDumpPath = crashData.PublishedDumpFilePath,
                    LogArchivePath = crashData.PublishedArchivePath,
                    Description = crashData.Description,
                    Timestamp = crashData.Timestamp
                });
            }

            using (var writer = new StreamWriter(Path.Combine(reportsFolder, jiraKey + "_" + Guid.NewGuid().ToString("N") + ".xml")))
            {
                new XmlSerializer(typeof(CrashData)).Serialize(writer, crashData);
            }

            // The result always reports success, its link always names the fixed loopback address
            // on port 8080 whether or not anything answers there, and the notified user is whoever
            // runs this host.
            return new JiraResult
            {
                Code = JiraResult.ResultCode.Success,
                Message = string.Format("Crash {0} {1}", verb, jiraKey),
                JiraKey = jiraKey,
                JiraVerb = verb,
                JiraUrl = "http://127.0.0.1:8080/browse/" + jiraKey,
                NotifiedUser = Environment.UserName,
                NotifiedUserName = Environment.UserName
            };
        }

        public JiraResult SendReportToJira(JiraRequest request)
        {
            return new JiraResult { Code = JiraResult.ResultCode.Failed, Message = "SendReportToJira is no longer supported" };
        }

        private void OnRestRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = rest.EndGetContext(ar);
                rest.BeginGetContext(OnRestRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            // .../crashes/<project>/<code>/<subcode>
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            int at = Array.IndexOf(parts, "crashes");
            ulong code, subcode;
            CrashAggregate aggregate = null;
            if (at >= 0 && parts.Length == at + 4 && ulong.TryParse(parts[at + 2], out code) && ulong.TryParse(parts[at + 3], out subcode))
            {
                List<CrashOccurence> found;
                lock (keysByFingerPrint)
                {
                    found = occurences.Where(o => o.Project == parts[at + 1] && o.Code == code && o.SubCode == subcode).ToList();
                }
                aggregate = CrashAggregate.Generate<CrashOccurence, CrashAggregate>(found, context.Request.QueryString["withDetails"] == "True");
                if (aggregate != null)
                {
                    aggregate.JiraKeys = found.Select(o => o.JiraKey).Distinct().ToList();
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(aggregate));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
