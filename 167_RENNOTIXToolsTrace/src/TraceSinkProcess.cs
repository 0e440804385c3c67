namespace RENNOTIX.Tools.Trace
{
    /// <summary>
    /// This class provides a collection of static methods and properties for communicating
    /// with the TraceSink reader process.
    /// </summary>
    public static class TraceSinkProcess
    {
        /// <summary>
        /// TraceSink.StartTraceSink hard-codes the same file name, so keep the two equal.
        /// </summary>
        public const string TRACE_SINK_EXECUTABLE_NAME = "TraceSink.exe";
        public const string TRACE_SINK_DEBUG_EXECUTABLE_NAME = "TraceSink.vshost.exe";

        /// <summary>
        /// This name of the Mutex created by the TraceSink process on startup.
        /// We use this to detect a running TraceSink from elsewhere.
        /// If we needed to create a specific Mutex, we could use this name directly.
        /// See: http://msdn.microsoft.com/en-us/library/z6zx3e9t.aspx
        /// </summary>
        public const string SINGLETON_APPLICATION_MUTEX_NAME = @"Global\{1D03C19C-B5EF-4cb0-93CC-C53C5937482E}:TraceSinkMutex";
    }
}
