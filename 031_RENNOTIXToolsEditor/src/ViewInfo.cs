/*
 * Immutable pair of a view's top-left position and its scale, set once in the constructor and
 * exposed through read-only properties.
 */
using System.Drawing;
using RENNOTIX.Tools.Editor.EntityGraph;

namespace RENNOTIX.Tools.Editor
{
    sealed class ViewInfo
    {
        public ViewInfo(PointF topLeftViewPos, float scale)
        {
            this.topLeftViewPos = topLeftViewPos;
            this.scale = scale;
        }

        public PointF TopLeftViewPos
        {
            get
            {
                return topLeftViewPos;
            }
        }

        public float Scale
        {
            get
            {
                return scale;
            }
        }

        private readonly PointF topLeftViewPos;
        private readonly float scale;
    }
}
