namespace memorytracker
{
    public sealed class ProcessorStartupOptions
    {
        /// <summary>
        /// Resolve runtime resource ids through the runtime resource id file of the project.
        /// </summary>
        public bool LoadResourceMappingFile { get; set; }

        /// <summary>
        /// Save a snapshot (state-&lt;state&gt;-&lt;platform&gt;.mtsnapshot.gz in AutoDumpPath) whenever the
        /// application reports a new streaming state.
        /// </summary>
        public bool EnableDumpOnStreamingStateChange { get; set; }

        public string AutoDumpPath { get; set; }
    }
}
