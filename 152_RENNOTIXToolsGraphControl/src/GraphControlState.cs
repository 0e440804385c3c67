/*
 * Modes the graph control can be in: idle, panning, selecting, dragging, connecting, and resizing
 * or creating comment boxes.
 */
namespace RENNOTIX.Tools.GraphControl
{
    enum GraphControlState
    {
        Idle,
        Panning,
        Selecting,
        MovingElements,
        Connecting,
        ResizingContextElement,
        MovingCommentBox,
        ResizingCommentBox,
        CreatingCommentBox,
    }
}
