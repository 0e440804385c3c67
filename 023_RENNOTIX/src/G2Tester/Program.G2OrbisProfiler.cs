/*
 * Profiling variant of the Orbis tester. Its constructor passes every argument to the base
 * unchanged, and the base class itself switches to the profiler's ready marker and a one-second
 * post-load run when it sees this exact runtime type.
 */
using RENNOTIX.G2.G2Tester;

namespace G2Tester
{
    internal class G2OrbisProfiler : G2OrbisTester
    {

        public G2OrbisProfiler(string commandLineArguments, string appPath, RENNOTIX.Tools.G2Utility.ResourceID sceneId, string runtimefolder,
            uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut, string orbisIp, string dumpParserPath)
            : base(commandLineArguments, appPath, sceneId, runtimefolder, buildId, doMemTracking, doCheckpointCycle, timeOut, orbisIp, dumpParserPath)
        {
            Printer.PrintLine("Starting Orbis Profiling tester");
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            return base.TryRunInternal(out errorMessage, out errorDetails);
        }

    }
}
