/*
 * Resource reference whose Target is typed as a live runtime node, so profiler code can reach live
 * nodes without casting.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.EngineResourceGraph;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    internal sealed class LiveResourceReference : ResourceReference
    {
        public new LiveRuntimeResourceNode Target
        {
            get
            {
                // The constructor hands a LiveRuntimeResourceNode to the base as target, which
                // this cast relies on.
                return (LiveRuntimeResourceNode)base.Target;
            }
        }

        public LiveResourceReference( IRuntimeResourceGraphNode source, LiveRuntimeResourceNode target, bool installTime,
            StreamingPolicy streamingPolicy)
            :
            base( source, target, installTime, streamingPolicy)
        {
        }
    }
}
