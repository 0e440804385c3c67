/*
 * Enumerations for time units, track item text alignment and truncation, item resize modes,
 * selection targets and the editor control's interaction states, plus flag sets for movement axes,
 * track item capabilities and handle behaviour. Each flag member has its own bit, so members can
 * be combined with bitwise OR and tested with AND.
 */
using System;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    public enum TimeUnit
    {
        Seconds,
        Frames25FPS,
        Frames30FPS
    }

    public enum TrackItemTextAlignment
    {
        Left,
        Right,
        Center,
    }

    public enum TrackItemDisplayTextTruncate
    {
        Left,
        Right,
    }

    public enum ItemResizeMode
    {
        Scale,
        TrimLeft,
        TrimRight,
    }

    public enum SelectionType
    {
        Empty,
        Node,
        Item,
        Handle
    }

    public enum SequenceControlState
    {
        Idle,
        Zooming,
        Panning,
        MovingActualTime,
        ResizingTrackHeaders,
        ResizingTrack,
        MovingTrackHeader,
        AdjustingPlayRange,
        SelectingItems,
        DraggingItems,
        ResizingItem,
        MovingHandles,
        ZoomingItemEditor,
        PanningItemEditor,
        SelectingHandles
    }

    [Flags]
    public enum MoveAxis
    {
        None = 0x0,
        X = 0x1,
        Y = 0x2,
        /// <summary>
        /// XY is the union of X and Y, so (axis &amp; MoveAxis.X) != 0 holds for both X and XY.
        /// </summary>
        XY = X | Y
    }

    [Flags]
    public enum TrackItemOptions
    {
        None = 0x0,
        /// <summary>
        /// No member uses bit 0x1; the values start at 0x2.
        /// </summary>
        ScaleResizable = 0x2,
        LeftTrimResizable = 0x4,
        RightTrimResizable = 0x8,
        Cutable = 0x10,
        Loopable = 0x20
    }

    [Flags]
    public enum TrackItemHandleOptions
    {
        /// <summary>
        /// Each option is a separate bit; for example Selectable | Clickable equals 0x11.
        /// </summary>
        None = 0x0,
        Selectable = 0x1,
        HorizontallyMovable = 0x2,
        VerticallyMovable = 0x4,
        ShowTipWhileDragging = 0x8,
        Clickable = 0x10,
        DoubleClickable = 0x20,
        Deletable = 0x40,
        HandlesMouseMove = 0x80,
        HandlesMouseOver = 0x100
    }
}
