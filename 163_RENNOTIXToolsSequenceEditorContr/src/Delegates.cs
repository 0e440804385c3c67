/*
 * Handler signatures for events: player play-state and time changes, sequence item changes, moved
 * items, item double-clicks, and control state and time transitions.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    public delegate void PlayStateChangedHandler(ISequencePlayer player);
    public delegate void PlayerTimeChangedHandler(ISequencePlayer player, double newTime);
    public delegate void ItemChangedHandler(ISequence sequence, ITrackItem item);
    public delegate void ItemsMovedDelegate(SequenceEditorControl sender, List<ITrackItem> items);
    /// <summary>
    /// Handlers get the item's rectangle along with the mouse event and the item.
    /// </summary>
    public delegate void ItemDoubleClickedHandler(SequenceEditorControl sender, MouseEventArgs e, ITrackItem item, Rectangle itemRect);
    /// <summary>
    /// Handlers get both the previous and the current state, not just the new one.
    /// </summary>
    public delegate void StateChangedHandler(SequenceControlState previousState, SequenceControlState currentState);
    public delegate void TimeChangedHandler(SequenceEditorControl sender, double previousTime, double currentTime);
}
