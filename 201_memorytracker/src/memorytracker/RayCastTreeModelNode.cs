/*
 * Keeps raycast counts per caller in a tree and turns them into display strings and bar fractions
 * for a tree view. Callers find or add a child with GetOrCreateChildByName and record each raycast
 * with Hit and SetRaycastType. They call TickFrame on the root once per frame; it recurses through
 * every child and then advances the frame counter. frameCounter is static, so all nodes share one
 * frame count, and Reset on any node sets it back to zero. Bar values are a node's share of the
 * root's value, and the root itself shows 0.
 */
using System.Collections.ObjectModel;
using Aga.Controls.Tree;

namespace memorytracker
{
    /// <summary>
    /// Data container for TreeView to represent raycast structure.
    /// </summary>
    public class RayCastTreeModelNode : Node
    {
        /// <summary>
        /// Frames per averaging window: the averages are recomputed every 30th frame from the sums
        /// gathered since the last recompute.
        /// </summary>
        const int numberOfFramesToConsider = 30;

        public int totalHits;
        
        public int? minPerFrameHits;
        public int? maxPerFrameHits;
        public int? frameWhenMaxHitsWasMeasured;

        public float averagePerFrameHits;
        public float averagePerFrameTicks;

        public int hitsBeforeFirstFrameUpdate;

        /// <summary>
        /// Shared by all nodes. While it is null, the nullable division makes the milliseconds
        /// column format as an empty string.
        /// </summary>
        public static uint? ticksPerSecond;

        int totalHitsOnLastFrames;
        uint totalTicksOnLastFrames;

        int totalHitsCurrentFrame;
        uint totalTicksCurrentFrame;

        static int frameCounter = 0;

        enum RaycastType
        {
            Sync,
            Async,
            Both,
            None,
        }
        RaycastType raycastType = RaycastType.None;

        public RayCastTreeModelNode(string text) : base(text) { }


        public string Caller
        {
            get { return Text; }
        }


        public string Total
        {
            get { return totalHits.ToString(); }
        }


        public float TotalBar
        {
            get { return Root != this ? (float)totalHits / (float)Root.totalHits : 0; }
        }


        public string Prestart
        {
            get { return frameCounter == 0 ? "" : hitsBeforeFirstFrameUpdate.ToString(); }
        }


        public string Min
        {
            get
            {
                // Min stays blank until some frame has had at least one hit, because only such a
                // frame sets maxPerFrameHits.
                if (!maxPerFrameHits.HasValue || !minPerFrameHits.HasValue)
                    return "";

                return minPerFrameHits.ToString();
            }
        }


        public string Max
        {
            get
            {
                if (!maxPerFrameHits.HasValue)
                    return "";

                return string.Format("{0} (#{1})", maxPerFrameHits, frameWhenMaxHitsWasMeasured);
            }
        }


        public string AveragePerFrame
        {
            get { return string.Format("{0:#.##}", averagePerFrameHits); }
        }
        
        
        public float AveragePerFrameBar
        {
            get { return Root != this ? averagePerFrameHits / (float)Root.averagePerFrameHits : 0; }
        }


        public string AverageMillisecondsPerFrame
        {
            // Example: an average of 30000 ticks with ticksPerSecond 10000000 gives 30000 /
            // 10000000 * 1000 = 3 ms.
            get { return string.Format("{0:#.##}", averagePerFrameTicks / ticksPerSecond * 1000); }
        }


        public float AverageMillisecondsPerFrameBar
        {
            get { return Root != this ? averagePerFrameTicks / (float)Root.averagePerFrameTicks : 0; }
        }


        public string Async
        {
            get
            {
                switch (raycastType)
                {
                    case RaycastType.Async: return "Async";
                    case RaycastType.Sync:  return "Sync";
                    default: return "";
                }
            }
        }


        public RayCastTreeModelNode GetOrCreateChildByName(string name)
        {
            // Linear search by text. Nodes builds a copy, so the new child must be added through
            // base.Nodes to join the tree.
            foreach (RayCastTreeModelNode child in Nodes)
                if (child.Caller == name)
                    return child;
            RayCastTreeModelNode node = new RayCastTreeModelNode(name);
            base.Nodes.Add(node);
            return node;
        }


        public void Hit(uint ticks)
        {
            ++totalHits;

            ++totalHitsCurrentFrame;
            totalTicksCurrentFrame += ticks;
        }


        public void SetRaycastType(bool async)
        {
            // The first call fixes Sync or Async. A later call with the other kind changes it to
            // Both, which the Async column shows as blank.
            if (raycastType == RaycastType.None)
                raycastType = async ? RaycastType.Async : RaycastType.Sync;
            else if (raycastType != (async ? RaycastType.Async : RaycastType.Sync))
                raycastType = RaycastType.Both;
        }


        public void TickFrame()
        {
            // At frame 0 the hits recorded before the first tick go to hitsBeforeFirstFrameUpdate
            // and are zeroed, so they stay out of min, max and the hit averages.
            if (frameCounter > 0)
            {
                // Min counts frames with zero hits, while max only looks at frames with hits and
                // remembers that frame's number.
                if (!minPerFrameHits.HasValue || minPerFrameHits > totalHitsCurrentFrame)
                    minPerFrameHits = totalHitsCurrentFrame;

                if (totalHitsCurrentFrame > 0)
                {
                    if (!maxPerFrameHits.HasValue || maxPerFrameHits < totalHitsCurrentFrame)
                    {
                        maxPerFrameHits = totalHitsCurrentFrame;
                        frameWhenMaxHitsWasMeasured = frameCounter;
                    }
                }
            }
            else
            {
                hitsBeforeFirstFrameUpdate = totalHitsCurrentFrame;
                totalHitsCurrentFrame = 0;
            }

            totalHitsOnLastFrames += totalHitsCurrentFrame;
            totalHitsCurrentFrame = 0;

            totalTicksOnLastFrames += totalTicksCurrentFrame;
            totalTicksCurrentFrame = 0;

            // The window clears at frame 0 and then closes at frames 30, 60 and so on; for example
            // 60 hits over frames 1 to 30 give an average of 2.
            if (frameCounter % numberOfFramesToConsider == 0)
            {
                averagePerFrameHits = totalHitsOnLastFrames / (float)numberOfFramesToConsider;
                averagePerFrameTicks = totalTicksOnLastFrames / (float)numberOfFramesToConsider;

                totalHitsOnLastFrames = 0;
                totalTicksOnLastFrames = 0;
            }

            // Children tick before the root increments the shared counter, so every node in the
            // tree sees the same frame number.
            foreach (RayCastTreeModelNode child in Nodes)
            {
                child.TickFrame();
            }

            if (Root == this)
                ++frameCounter;
        }


        public void Reset()
        {
            // Clears the frame count shared by every node, not only this one's.
            frameCounter = 0;

            totalHits = 0;

            minPerFrameHits = null;
            maxPerFrameHits = null;
            frameWhenMaxHitsWasMeasured = null;

            averagePerFrameHits = 0;

            hitsBeforeFirstFrameUpdate = 0;
            
            totalHitsOnLastFrames = 0;
            totalHitsCurrentFrame = 0;

            base.Nodes.Clear();
        }


        /// Properly typed Nodes collection.
        public Collection<RayCastTreeModelNode> Nodes
        {
            get
            {
                // Returns a fresh list on each call, so adding to it or clearing it leaves the
                // tree unchanged.
                Collection<RayCastTreeModelNode> typedNodes = new Collection<RayCastTreeModelNode>();
                foreach (Node node in (Collection<Node>)base.Nodes)
                    typedNodes.Add(node as RayCastTreeModelNode);
                return typedNodes;
            }
        }


        /// returns Root node, i.e. last node in parent chain
        public RayCastTreeModelNode Root
        {
            get
            {
                // Stops at the first parent that is not a RayCastTreeModelNode, so a plain Node
                // above the tree is never returned.
                RayCastTreeModelNode node = this;
                while (node.Parent != null && node.Parent is RayCastTreeModelNode) node = node.Parent as RayCastTreeModelNode;
                return node;
            }
        }

    }

}
