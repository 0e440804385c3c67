/*
 * Records which top-level gadget and graph object a point hit, and how far the point lay from it.
 * It also picks the best such record across a set of gadgets. GetBestResultAtPoint asks each
 * gadget to hit-test the point and keeps the hit with the smallest Distance. It returns null when
 * the sequence is empty or no gadget reports a hit. A Distance of zero or less counts as a direct
 * hit; the two-argument constructor produces one, and a direct hit ends the search early.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
    class HitTestResult
    {
        public HitTestResult(ITopLevelGraphGadget topLevelGadget, GVObject objectHit, float distance)
        {
            this.topLevelGadget = topLevelGadget;
            this.objectHit = objectHit;
            this.distance = distance;
        }

        public HitTestResult(ITopLevelGraphGadget topLevelGadget, GVObject objectHit)
            : this(topLevelGadget, objectHit, 0)
        {
        }

        /// <summary>
        /// The comparison is strict, so ties keep the earlier gadget. For example, distances 3, 0
        /// and 0 select the second gadget, and the third gadget is never tested.
        /// </summary>
        public static HitTestResult GetBestResultAtPoint(PointF point, IEnumerable<IGraphGadget> gadgets)
        {
            HitTestResult bestResult = null;
            foreach (IGraphGadget gadget in gadgets)
            {
                HitTestResult result = gadget.HitTest(point);
                if (result != null)
                {
                    if (bestResult == null || result.Distance < bestResult.Distance)
                    {
                        bestResult = result;
                        if (bestResult.Distance <= 0)
                        {
                            break;
                        }
                    }
                }
            }

            return bestResult;
        }

        public override string ToString()
        {
            return String.Format("{0} {1} {2}", TopLevelGadget, ObjectHit, Distance);
        }

        public ITopLevelGraphGadget TopLevelGadget
        {
            get { return topLevelGadget; }
            set { topLevelGadget = value; }
        }

        public GVObject ObjectHit
        {
            get { return objectHit; }
            set { objectHit = value; }
        }

        public float Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        private ITopLevelGraphGadget topLevelGadget;
        private GVObject objectHit;
        private float distance;
    }
}
