/*
 * Watches one target's TTY output and crash events and keeps the last 128 TTY lines in a ring
 * buffer. From these it produces crash records, SDK version errors and throttled activity
 * notifications. Results are not raised directly from the target's callbacks. They are posted
 * through a SafeAsyncOperation and dropped if this handler has been disposed by the time they run.
 * Crash records are appended under a lock, so TargetCrashes can copy them safely. Expected SDK
 * versions for every target type are read once from settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using System;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    internal sealed class TargetEventHandler : ManagedStrictDisposable
    {
        private const int BACKTRACE_LINES = 128;

        private const string XBOX360_ZBREAK_HEADING = "ZBREAK in ";
        private const string XBOX360_ZHALT_HEADING = "ZHALT in ";
        private const string SDK_VERSION_HEADING = "SDK Version: ";

        /// <summary>
        /// Crash report for crashes detected from TTY text. It carries the matched line as its
        /// message and an empty backtrace, so the EngineCrashInfo report lists no addresses.
        /// </summary>
        private sealed class CrashInfo : ICrashInfo
        {
            private readonly string message;

            public CrashInfo(string message)
            {
                this.message = message;
            }

            public string Message
            {
                get { return message; }
            }

            public IEnumerable<ulong> BackTrace
            {
                get
                {
                    yield break;
                }
            }
        }

        private readonly SafeAsyncOperation aop = SafeAsyncOperationManager.CreateOperation(null);

        /// <summary>
        /// Starting at MinValue guarantees that the first TTY line passes the 250 ms throttle.
        /// </summary>
        private DateTime lastActivityTime = DateTime.MinValue;

        //Points to the TTY tracing ring buffer
        private readonly string[] ttyTrace = new string[BACKTRACE_LINES];
        /// <summary>
        /// Index of the next slot to write. Once the buffer has wrapped, this slot also holds the
        /// oldest line.
        /// </summary>
        private int ttyTraceIndex;

        private readonly object crashesMutex = new object();
        private readonly List<EngineCrashInfo> crashes = new List<EngineCrashInfo>();

        /// <summary>
        /// Built once, when the class is first used, with a key for every TargetType value.
        /// </summary>
        private static readonly Dictionary<TargetType, IEnumerable<string>> expectedSDKVersions = GetExpectedSDKVersions();

        public TargetEventHandler(ITarget target)
        {
            this.target = target;
            target.TTYOutput += target_TTYOutput;
            target.TargetCrashed += target_TargetCrashed;
        }

        private ITarget target;

        public event TargetErrorsReportedHandler TargetErrorsReported;

        public event Action TargetActivity;

        public event EngineCrashedHandler EngineCrashed;

        public IEnumerable<EngineCrashInfo> TargetCrashes
        {
            // Returns a copy taken under the lock, so callers can enumerate it while new crashes
            // are being added.
            get { lock (crashesMutex) return crashes.ToList(); }
        }

        public ITarget Target
        {
            get { return target; }
        }

        /// <summary>
        /// Unsubscribing and clearing target stops further callbacks. VerifyTargetSDKVersion tests
        /// target for null.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (target != null)
            {
                target.TTYOutput -= target_TTYOutput;
                target.TargetCrashed -= target_TargetCrashed;
                target = null;
            }
        }

        private void target_TTYOutput(string line)
        {
            var targetOrigin = new TargetOrigin(target.CachedTargetInfo.Type, target.ID);

            AddToTrace(line);

            // For example, "SDK Version: 1.2" yields "1.2", which is then checked against the
            // expected list.
            if (line.StartsWith(SDK_VERSION_HEADING))
            {
                string detectedSDKVersion = line.Substring(SDK_VERSION_HEADING.Length);

                TraceSink.TraceInfo(GetType().Name, "Detected {0} SDK Version on Console: {1}", targetOrigin.TargetType, detectedSDKVersion);

                VerifyTargetSDKVersion(targetOrigin, detectedSDKVersion);
            }
            else if (line.StartsWith(XBOX360_ZBREAK_HEADING) || line.StartsWith(XBOX360_ZHALT_HEADING))
            {
                // A ZBREAK or ZHALT line counts as a crash even without a TargetCrashed event. The
                // line was already added to the trace, so it appears in the captured TTY text.
                target_TargetCrashed(new CrashInfo(line));
            }

            DateTime now = DateTime.Now;
            // Throttles activity notifications to at most one per 250 ms. For example, lines at 0,
            // 100 and 300 ms post only at 0 and 300.
            if ((now - lastActivityTime).TotalMilliseconds > 250)
            {
                lastActivityTime = now;

                aop.Post(
                    dummy => RaiseTargetActivity(),
                    null);
            }
        }

        private void target_TargetCrashed(ICrashInfo crashInfo)
        {
            bool outOfMemoryCrash;

            // The trace is snapshotted now, before posting, so later TTY lines do not alter this
            // crash's record.
            string ttyTrace = GetBackTrace(out outOfMemoryCrash);

            var engineCrashInfo = new EngineCrashInfo(ttyTrace, crashInfo, outOfMemoryCrash);

            lock (crashesMutex)
                crashes.Add(engineCrashInfo);

            aop.Post(
                dummy => RaiseTargetCrashed(engineCrashInfo),
                null);
        }

        private void VerifyTargetSDKVersion(TargetOrigin targetOrigin, string detectedSDKVersion)
        {
            // The indexer always finds a key. If the setting is missing, the list is empty, so
            // every detected version is reported as wrong.
            if (target != null &&
                !expectedSDKVersions[targetOrigin.TargetType].Contains(detectedSDKVersion))
            {
                var errorMessage = new ErrorMessage(
                    string.Format("Wrong system software version. Expected: {0}, installed: {1}",
                        StringUtil.Join(" or ", expectedSDKVersions[targetOrigin.TargetType]),
                        detectedSDKVersion),
                    targetOrigin,
                    Severity.Error,
                    new HelpTopic(string.Format("Upgrading your {0} system software", targetOrigin.TargetType)));

                aop.Post(
                    dummy => RaiseTargetErrorsReported(new[] { errorMessage }),
                    null);
            }
        }

        private void RaiseTargetErrorsReported(IEnumerable<ErrorMessage> errorMessages)
        {
            // Posted callbacks can run after disposal, so each Raise method checks IsDisposed
            // before invoking subscribers.
            if (IsDisposed)
                return;

            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            var handler = TargetErrorsReported;

            if (handler != null)
                handler(errorMessages);
        }

        private void RaiseTargetActivity()
        {
            if (IsDisposed)
                return;

            var handler = TargetActivity;

            if (handler != null)
                handler();
        }

        private void RaiseTargetCrashed(EngineCrashInfo crashInfo)
        {
            if (IsDisposed)
                return;

            var handler = EngineCrashed;

            if (handler != null)
                handler(crashInfo);
        }

        private void AddToTrace(string line)
        {
            // Once 128 lines have been written, each new line overwrites the oldest one.
            ttyTrace[ttyTraceIndex] = line;

            ttyTraceIndex++;
            if (ttyTraceIndex == BACKTRACE_LINES)
                ttyTraceIndex = 0;
        }

        private string GetBackTrace(out bool outOfMemoryCrash)
        {
            var sb = new StringBuilder();

            outOfMemoryCrash = false;

            // Reading starts at ttyTraceIndex, the oldest slot, so lines come out oldest to
            // newest. Slots still empty before the first wrap are skipped.
            for (int i = 0; i < BACKTRACE_LINES; i++)
            {
                string line = ttyTrace[(ttyTraceIndex + i) % BACKTRACE_LINES];
                if (line != null)
                {
                    sb.AppendLine(line);

                    // Any one of these exact lines anywhere in the buffered trace marks the crash
                    // as out of memory.
                    if (line == "OUT OF MEMORY." ||
                        line == "OUT OF RSX MEMORY" ||
                        line == "-------- Out of Texture memory -----------"
                        )
                        outOfMemoryCrash = true;
                }
            }
            return sb.ToString();
        }

        private static Dictionary<TargetType, IEnumerable<string>> GetExpectedSDKVersions()
        {
            // Maps each TargetType value to its list of versions parsed from the "SDKs" settings.
            return Enum.GetValues(typeof(TargetType))
                .Cast<TargetType>()
                .ToDictionary(
                    targetType => targetType,
                    GetExpectedSDKVersions);
        }

        private static IEnumerable<string> GetExpectedSDKVersions(TargetType targetType)
        {
            // The setting name comes from the enum value's name, Required followed by the type
            // name and SDKVersion.
            string propertyName = string.Format("Required{0}SDKVersion", targetType);

            string requiredSDKVersionsString = ProjectPath.GetSettingsString("SDKs", propertyName) ?? string.Empty;

            // A value such as "a, b,,c" yields a, b and c: empty entries are dropped and each
            // remaining entry is trimmed.
            var requiredSDKVersions = requiredSDKVersionsString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            return requiredSDKVersions.Select(version => version.Trim());
        }
    }
}
