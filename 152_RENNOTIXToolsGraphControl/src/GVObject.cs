/*
 * Base for graph visuals, holding only the DrawState each object is drawn with.
 */
namespace RENNOTIX.Tools.GraphControl
{
    abstract class GVObject
    {
        DrawState drawState;

        public DrawState DrawState
        {
            get { return drawState; }
            set { drawState = value; }
        }
    }
}
