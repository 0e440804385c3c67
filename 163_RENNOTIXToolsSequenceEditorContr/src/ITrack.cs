/*
 * Timeline track contract: it owns the items and the operations the editor calls to create, drop,
 * move, loop, resize and delete them, mostly paired with a Can method to check first. TrackLayout
 * reads the inherited heights and asks CanZoomEditor per editor type to decide which item editors
 * share zoom ranges.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  /// <summary>
  /// Repräsentiert eine (sichtbare) Zeitleistenspur in einer <see cref="ISequence"/> im <see cref="SequenceEditorControl"/>.
  /// </summary>
  public interface ITrack : ISequenceNode, IDisposable, IHasToolTip, ISelectionItem
  {
    bool IndentAreaIsActive { get; set; }
    void PaintIndentArea(Graphics g, Rectangle r);

    IEnumerable<ITrackItem> Items { get; }

    string GapText { get; }
    string EndText { get; }

    ITrackItem CreateItemAt(double time);
    TrackItemCreateInfo CreateItemInfoFromDrag(DragEventArgs e);

    bool CanDragObjectTo(TrackItemCreateInfo info, DragEventArgs e, double time);
    ITrackItem DropObject(TrackItemCreateInfo info, DragEventArgs e);

    void DeleteItem(ITrackItem item);
    bool CanMoveItemTo(ITrackItem item, double time);
    void MoveItemTo(ITrackItem item, double time);
    bool CanLoopItem(ITrackItem item, int newloopvalue);
    void LoopItem(ITrackItem item, int loop);
    void ResizeItem(ITrackItem item, double length, ItemResizeMode mode);

    /// <summary>
    /// TrackLayout only computes, stores and resets zoom ranges for editor types for which this
    /// returns true.
    /// </summary>
    bool CanZoomEditor(Type trackitemeditortype);

    bool CanFitNewItem(double startTime, double endTime);
  }
}
