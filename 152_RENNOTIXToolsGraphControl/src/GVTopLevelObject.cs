/*
 * Adds a ZIndex to GVObject; elements reset it to 20 and connections to 0.
 */
namespace RENNOTIX.Tools.GraphControl
{
    abstract class GVTopLevelObject : GVObject
    {
        int zIndex;

        public int ZIndex
        {
            get { return zIndex; }
            set { zIndex = value; }
        }
    }
}
