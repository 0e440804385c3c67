using System.Collections.Generic;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    partial class SnapshotManager
    {
        /// <summary>
        /// Loads the resource-graph files of a build (one per target platform) or of a custom
        /// selection into one list. The streaming-state names are taken from the files. A file
        /// that cannot be read is reported and left out.
        /// </summary>
        private RuntimeResourceList LoadStaticList(ISnapshotSelection snapshotSelection, ref IEnumerable<FullStreamingStateName> streamingStateNames)
        {
            ICollection<ErrorMessage> errors = new List<ErrorMessage>();
            var names = new List<FullStreamingStateName>();
            var list = new RuntimeResourceList();

            using (Progress.Start("Loading resource graph snapshot"))
            {
                foreach (string path in snapshotSelection.Paths)
                {
                    ResourceGraphDocument doc = ResourceInfoMap.Load(path);
                    if (doc == null)
                    {
                        errors.Add(new ErrorMessage(System.DateTime.Now, "Cannot read the resource graph file.", new FileOrigin(path), Severity.Error));
                        continue;
                    }
                    doc.AddToRuntimeResourceList(list, errors, service.PoolInfo);
                    names.AddRange(GetFullStreamingStateNames(doc));
                }
            }

            if (errors.Count > 0)
            {
                ShowProfilerLoadErrors(errors);
            }

            streamingStateNames = names;
            return list;
        }
    }
}
