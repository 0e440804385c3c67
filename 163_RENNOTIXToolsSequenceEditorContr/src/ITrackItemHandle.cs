/*
 * Contract for a selectable handle owned by an item editor. It exposes a location, time, value and
 * tooltip, checks a move before making it along chosen axes, and takes click and mouse-hover
 * callbacks.
 */
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    public interface ITrackItemHandle : ISelectionItem
    {
        ITrackItemEditor Editor { get; }
        TrackItemHandleOptions Options { get; }

        string Tooltip { get; }

        Point Location { get; }

        double Time { get; set; }

        double Value { get; set; }

        string Name { get; }

        /// <summary>
        /// The axis argument is a MoveAxis flag value and may be combined, such as XY.
        /// </summary>
        bool CanMoveTo(Point location, MoveAxis onaxis);
        void MoveTo(Point location, MoveAxis onaxis);
        void Click();
        void DoubleClick();

        void OnMouseEnter();
        void OnMouseLeave();
        void OnMouseMove(Point pos);
    }
}
