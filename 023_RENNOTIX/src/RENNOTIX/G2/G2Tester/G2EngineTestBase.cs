/*
 * Base for engine tests on one target platform. It keeps the scene, build id, platform, timeout
 * and test switches for derived tests and offers them helpers. StartMemoryTracker starts a memory
 * tracker server on port 15400 with a console context, auto-dumping into a folder named after the
 * scene and build. ShutdownMemoryTracker stops that server and prints the root totals, so it must
 * follow a start. Other helpers fill a template file by replacing <key> markers and print or write
 * trace sink messages logged after TestStartTime.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using RENNOTIX.G2.G2Tester;
using memorytracker;
using System.Net.Sockets;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Budgets;
using System.Globalization;
using System.Net.NetworkInformation;

namespace RENNOTIX.G2.G2Tester
{
    abstract class G2EngineTestBase : TestBase
    {
        protected const string CODE_FOLDER = "code";
        protected const string HOST_IP = null;

        private const string MEMORY_TRACKER_DUMP_PATH = "MemoryTrackerDumps";
        private const string RID64_RESOLUTION_FAILED_MESSAGE_PREFIX = "Warning: Cannot resolve RID64 ";
        /// <summary>
        /// Milliseconds, as derived tests add TimeOut with AddMilliseconds: 1500000 is 25 minutes.
        /// </summary>
        public static readonly int DEFAULT_TIMEOUT = 1500000;

        private readonly uint? buildId;
        protected readonly ResourceID SceneId;
        protected readonly bool DoMemoryTracking;
        protected readonly bool DoCheckpointCycle;
        private readonly string runtimeFolder;
        protected readonly TargetPlatformID Platform;
        private Server server;
        protected DateTime TestStartTime;
        private readonly int timeOut;


        protected G2EngineTestBase(
            string commandLineArguments,
            string appPath,
            ResourceID sceneId,
            TargetPlatformID platform,
            uint? buildId,
            bool doMemTracking,
            string runtimeFolder,
            bool doCheckpointCycle,
            int timeOut
            )
            : base(appPath)
        {
            DoMemoryTracking = doMemTracking;
            CommandLineArguments = commandLineArguments;
            this.runtimeFolder = runtimeFolder;
            DoCheckpointCycle = doCheckpointCycle;
           
            SceneId = sceneId;
            Platform = platform;
            this.buildId = buildId;
            this.timeOut = timeOut;
        }

        protected int TimeOut { get { return timeOut; } }

        protected void StartMemoryTracker()
        {
            StartMemoryTracker(null);
        }

        /// <summary>
        /// Dumps go to &lt;base&gt;/MemoryTrackerDumps/&lt;scene&gt;-&lt;build&gt;, and the base
        /// defaults to the current directory. For example, scene name "Level01" with build 1234
        /// gives MemoryTrackerDumps/Level01-1234. The folder is created if it is missing. A dump is
        /// also taken whenever the streaming state changes.
        /// </summary>
        protected void StartMemoryTracker(string autoDumpBasePath)
        {
            Printer.PrintLine("Starting Memorytracker");
            ConsoleMemoryTrackerContext consoleMemoryTracker = new ConsoleMemoryTrackerContext();
            DomainStatistics stats = new DomainStatistics();
            var dumpDirectory = PathUtil.Combine(
                autoDumpBasePath ?? Directory.GetCurrentDirectory(), 
                MEMORY_TRACKER_DUMP_PATH,
                GetAutoDumpPath(SceneId, buildId));

            if (!Directory.Exists(dumpDirectory))
                Directory.CreateDirectory(dumpDirectory);
            
            server = new Server(
                consoleMemoryTracker, 
                stats, 
                15400, 
                new ProcessorStartupOptions
                {
                    EnableDumpOnStreamingStateChange = true,
                    AutoDumpPath = dumpDirectory
                }
                );
            server.Processor.RID64ResolutionFailed += ServerProcessorRid64ResolutionFailed;
            server.Start();
            // Pumps pending window messages and pauses 100 ms after the server starts, before
            // returning to the test.
            Application.DoEvents();
            Thread.Sleep(100);
        }

        private static void ServerProcessorRid64ResolutionFailed(RuntimeResourceID failedResourceId, string reason)
        {
            // Prints lines like "Warning: Cannot resolve RID64 <id>: <reason>" to standard error.
            Console.Error.WriteLine(RID64_RESOLUTION_FAILED_MESSAGE_PREFIX + "{0}: {1}", failedResourceId, reason);
        }

        /// <summary>
        /// server is set only by StartMemoryTracker, so this must come after it. A root size of
        /// zero is printed as an error, which fails tests that check Printer.HasErrors, and the
        /// totals are then skipped.
        /// </summary>
        protected void ShutdownMemoryTracker()
        {
            Printer.PrintLine("Stopping Memorytracker");
            server.Stop();
            server.Processor.RID64ResolutionFailed -= ServerProcessorRid64ResolutionFailed;

            if ( server.Processor.Model.Root.Size == 0 )
            {
                Printer.PrintError("No data obtained from memory tracker. Has memory tracking been turned off in engine?");
                return;
            }

            Printer.PrintLine("MEMTRACKER (Size): " + server.Processor.Model.Root.Size );
            Printer.PrintLine("MEMTRACKER (Count): " + server.Processor.Model.Root.Count);
            Printer.PrintLine("MEMTRACKER (DeltaSize): " + server.Processor.Model.Root.DeltaSize);
            Printer.PrintLine("MEMTRACKER (DeltaCount): " + server.Processor.Model.Root.DeltaCount);
            Printer.PrintLine("MEMTRACKER (Total Count): " + server.Processor.Model.Root.TotalCount);
        }


        /// <summary>
        /// Copies sourceFile line by line into destinationFile, overwriting it. In each line every
        /// &lt;key&gt; is replaced by its value, one key after another. A value that contains
        /// another key's marker can be replaced again by a later key. For example, {name: G2} turns
        /// "run &lt;name&gt;" into "run G2".
        /// </summary>
        protected void InstantiateFile(string sourceFile, string destinationFile, Dictionary<string, string> variableValues)
        {
            using (StreamWriter writer = File.CreateText(destinationFile))
            using( var reader = new StreamReader(sourceFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = variableValues.Keys.Aggregate(line, (current, key) => current.Replace("<" + key + ">", variableValues[key]));
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Uses the scene name if one resolves from the id, otherwise the display name without its
        /// extension. Then comes a dash and the build id in invariant culture, or "UnknownBuild"
        /// when there is none.
        /// </summary>
        private static string GetAutoDumpPath(ResourceID sceneResourceId, uint? buildId)
        {
            var sceneName = SceneName.GetSceneNameFromResourceID(sceneResourceId);
            string dumpFileName = sceneName != null ? sceneName : Path.GetFileNameWithoutExtension(sceneResourceId.DisplayName);
            return string.Format("{0}-{1}",
                dumpFileName,
                buildId.HasValue ? buildId.Value.ToString(CultureInfo.InvariantCulture) : "UnknownBuild"
                );
        }

        /// <summary>
        /// Reads the TraceSink event log and prints as errors the messages newer than TestStartTime
        /// whose channel starts with any given prefix. SelectMany yields a message once per
        /// matching prefix, so a message matching two prefixes prints twice.
        /// </summary>
        protected void PrintTraceSinkMessages(string[] channels)
        {
            EventLogMessageCollection eventLogMessageCollection = new EventLogMessageCollection("TraceSink");
            var collection = 
                eventLogMessageCollection.ReverseMessages.Where(t => t.TimeStamp.CompareTo(TestStartTime) > 0)
                .SelectMany(t => channels.Where(s=>t.Channel.StartsWith(s)), (t, s) => t);

            foreach(TraceMessage message in collection)
            {
                Printer.PrintError(message.ToString());
            }
        }

        /// <summary>
        /// Writes each TraceSink event log message newer than TestStartTime to filename, one per
        /// line, replacing any existing file.
        /// </summary>
        protected void DumpTraceSink(string filename)
        {
            using (var sw = new StreamWriter(filename))
            {
                var collection = new EventLogMessageCollection("TraceSink");
                var array = collection.ReverseMessages.ToArray();
                foreach (var message in array.Where(t => t.TimeStamp.CompareTo(TestStartTime) > 0))
                {
                    sw.WriteLine(message.ToString());
                }
            }
        }
    }
}
