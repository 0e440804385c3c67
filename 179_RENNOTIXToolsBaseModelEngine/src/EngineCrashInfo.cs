/*
 * Bundles one engine crash into a single readable report. It holds the captured TTY text, the
 * target's own crash report and an out-of-memory flag.
 */
using System.Collections.Generic;
using System.Text;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Contains information about an engine crash.
    /// </summary>
    public sealed class EngineCrashInfo
    {
        private readonly bool outOfMemoryCrash;
        private readonly string ttyTrace;
        private readonly ICrashInfo targetCrashInfo;

        public EngineCrashInfo(string ttyTrace, ICrashInfo targetCrashInfo, bool outOfMemoryCrash)
        {
            this.ttyTrace = ttyTrace;
            this.outOfMemoryCrash = outOfMemoryCrash;
            this.targetCrashInfo = targetCrashInfo;
        }

        public string TTYTrace
        {
            get { return ttyTrace; }
        }

        public ICrashInfo TargetCrashInfo
        {
            get { return targetCrashInfo; }
        }

        public bool OutOfMemoryCrash
        {
            get { return outOfMemoryCrash; }
        }

        /// <summary>
        /// Builds the report in a fixed order: an optional out-of-memory banner, the target's
        /// message, one backtrace address per line, then the TTY text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (outOfMemoryCrash)
            {
                sb.AppendLine("Out of memory.");
                sb.AppendLine();
            }

            // targetCrashInfo is read here without a check, so a crash info must always be
            // supplied.
            sb.Append(targetCrashInfo.Message);
            sb.AppendLine();

            sb.AppendLine("Stack trace:");
            // X8 pads to at least eight uppercase hex digits, so 0x1A4 prints as 000001A4. Wider
            // values are printed in full.
            foreach (ulong v in targetCrashInfo.BackTrace)
                sb.AppendFormat("  {0:X8}\n", v);

            sb.AppendLine();

            sb.AppendLine("TTY output:");
            sb.Append(ttyTrace);

            return sb.ToString();
        }
    }
}
