/*
 * Caches the track items of the visible tracks and keeps item locks, item groups and snap
 * positions for the sequence editor; it also checks and applies item moves, resizes and
 * alignments. BuildItemData removes groups, locks and map entries whose tracks left the layout,
 * then rebuilds the track-to-items map that CanMoveItemTo reads, so it must run before move
 * checks. BuildSnapPositions fills a sorted list of item edge times, which GetSnapTime,
 * GetSnapTimeForItem and GetClosestSnapPosition search. Changes go through the item's track, then
 * the editor is invalidated and, for moves and resizes, notified. The snap line's visibility and
 * pixel position are exposed as properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TelmeVex;
using System.Diagnostics;
namespace RENNOTIX.Tools.SequenceEditorControl
{
  internal class TrackItems
  {
    /// <summary>
    /// Maximum pixel distance between the wanted and snapped position: GetSnapTimeForItem accepts
    /// up to 3 pixels, while GetClosestSnapPosition uses a strict test and so accepts up to 2.
    /// </summary>
    private const int SNAP_THRESHOLD = 3;
    private readonly SequenceEditorControl editor;
    /// <summary>
    /// Holds only tracks that were visible at the last rebuild; CanMoveItemTo indexes it by the
    /// item's track, so that track must be present.
    /// </summary>
    private readonly Dictionary<ITrack, List<ITrackItem>> mTrackItems = new Dictionary<ITrack, List<ITrackItem>>();
    /// <summary>
    /// Flat list of the same visible items, the only source of snap positions.
    /// </summary>
    private readonly List<ITrackItem> mVisibleItems = new List<ITrackItem>();
    /// <summary>
    /// Per-item locks, kept apart from track locks; IsItemLockedEx combines both.
    /// </summary>
    private readonly List<ITrackItem> mLockedItems = new List<ITrackItem>();
    private readonly List<double> mSnapPositions = new List<double>();
    /// <summary>
    /// Each group is created with at least two items, and an item sits in at most one group because
    /// GroupItems first removes the items from every group; groups that become empty are deleted.
    /// </summary>
    private readonly List<List<ITrackItem>> mItemGroups = new List<List<ITrackItem>>();
    /// <summary>
    /// Starts at double.MaxValue so that the first item start found lowers it.
    /// </summary>
    private double mItemsStartTime = double.MaxValue;
    private double mItemsEndTime;

    public TrackItems(SequenceEditorControl editor)
    {
      CheckMouseUp = false;
      SnapLinePixelX = 0;
      SnapLineVisible = false;
      this.editor = editor;
    }

    public double ItemsStartTime
    {
      get { return mItemsStartTime; }
    }

    public double ItemsEndTime
    {
      get { return mItemsEndTime; }
    }

    public Dictionary<ITrack, List<ITrackItem>> Items
    {
      get { return mTrackItems; }
    }

    public void BuildItemData()
    {
      // If the layout is null, every entry is dropped; otherwise only tracks no longer in the
      // layout are.
      NxEnum.RemoveAll(mTrackItems, track => editor.TrackLayout == null || !editor.TrackLayout.NodeExists(track));
      mLockedItems.RemoveAll(item => editor.TrackLayout == null || item.Track == null || !editor.TrackLayout.NodeExists(item.Track));

      // The index advances only when nothing was removed, so the group that shifts into slot i is
      // not skipped.
      for (int i = 0; i < mItemGroups.Count; )
      {
        var group = mItemGroups[i];

        group.RemoveAll(item => editor.TrackLayout == null || item.Track == null || !editor.TrackLayout.NodeExists(item.Track));

        if (group.Count == 0)
          mItemGroups.RemoveAt(i);
        else
          i++;
      }

      // With a null layout this returns early, leaving the map empty after the pruning above.
      BuildVisibleItemsData();
    }

    /// <summary>
    /// When building for a drag, selected items are left out so a dragged item cannot snap to its
    /// own edges, and the play start and end are added as targets.
    /// </summary>
    public void BuildSnapPositions(bool buildForItemDragging)
    {
      mSnapPositions.Clear();

      foreach (ITrackItem item in mVisibleItems)
      {
        if (!buildForItemDragging || !editor.Selection.Contains(item))
        {
          AddToSnapPositions(item.Start);

          double singleLoopEnd = item.Start + item.Length;
          AddToSnapPositions(singleLoopEnd);

          // int.MaxValue marks an endless loop, which gets no full-loop end; e.g. start 2, length
          // 3, loop count 4 adds 2, 5 and 14.
          if (item.LoopCount > 1 && item.LoopCount != int.MaxValue)
          {
            double fullLoopEnd = item.Start + item.LoopCount*item.Length;
            AddToSnapPositions(fullLoopEnd);
          }
        }
      }

      if (buildForItemDragging)
      {
        AddToSnapPositions(editor.Sequence.PlayStart);
        AddToSnapPositions(editor.Sequence.PlayEnd());
      }

      // Sorted ascending; the start pass in GetSnapTimeForItem stops early based on this order.
      mSnapPositions.Sort();
    }

    /// <summary>
    /// Walks the whole sequence tree, not only visible tracks; with no items at all both bounds end
    /// up at 0.
    /// </summary>
    public void UpdateItemTimeRange()
    {
      mItemsEndTime = 0;
      mItemsStartTime = double.MaxValue;

      UpdateItemTimeRange(editor.Sequence);

      if (mItemsStartTime == double.MaxValue)
        mItemsStartTime = 0;
    }

    /// <summary>
    /// Only items of tracks in the visible-track map.
    /// </summary>
    public IEnumerable<ITrackItem> ItemsFlatList
    {
      get { return Items.Values.SelectMany(items => items); }
    }

    /// <summary>
    /// Non-track nodes are skipped; each track's items are copied into a new list, so the cache
    /// does not follow later changes on the track until the next rebuild.
    /// </summary>
    private void BuildVisibleItemsData()
    {
      if (editor.TrackLayout == null)
        return;

      mTrackItems.Clear();
      mVisibleItems.Clear();

      foreach (var node in editor.TrackLayout.VisibleNodes)
      {
        if (node is ITrack)
        {
          var track = node as ITrack;
          var items = new List<ITrackItem>();

          foreach (var item in track.Items)
          {
            items.Add(item);
            mVisibleItems.Add(item);
          }

          mTrackItems.Add(track, items);
        }
      }

      UpdateItemTimeRange();
      editor.TrackItemEditors.UpdateTrackItemEditorSizes(null);
    }

    private void UpdateItemTimeRange(ISequenceNode node)
    {
      if (node is ITrack)
      {
        foreach (var item in (node as ITrack).Items)
        {
          // An endless loop counts only one length; e.g. start 1, length 2, loop count 3 ends at
          // 7.
          double itemEnd = item.LoopCount < int.MaxValue ? item.Start + item.Length*item.LoopCount : item.Start + item.Length;
          if (item.Start < mItemsStartTime)
            mItemsStartTime = item.Start;
          if (itemEnd > mItemsEndTime)
            mItemsEndTime = itemEnd;
        }
      }

      foreach (var subNode in node.SubNodes)
        UpdateItemTimeRange(subNode);
    }

    private void AddToSnapPositions(double pos)
    {
      // Exact duplicates are skipped, so an edge shared by two items appears once.
      if (!mSnapPositions.Contains(pos))
        mSnapPositions.Add(pos);
    }

    /// <summary>
    /// An endless item is treated as reaching double.MaxValue, so nothing may be placed after it
    /// without overlapping.
    /// </summary>
    public double CalcItemEndTime(ITrackItem item)
    {
      if (item.LoopCount != int.MaxValue)
        return item.Start + item.LoopCount*item.Length;

      return double.MaxValue;
    }

    /// <summary>
    /// Same as the overload above, but for the item placed at the given start time instead of its
    /// current one.
    /// </summary>
    public double CalcItemEndTime(ITrackItem item, double time)
    {
      if (item.LoopCount != int.MaxValue)
        return time + item.LoopCount*item.Length;

      return double.MaxValue;
    }

    public void SortItems(List<ITrackItem> items)
    {
      items.Sort((i1, i2) => i1.Start.CompareTo(i2.Start));
    }

    /// <summary>
    /// Linear scan that returns the stored group list itself, so changing the result changes the
    /// group.
    /// </summary>
    public List<ITrackItem> GetItemGroup(ITrackItem item)
    {
      foreach (var group in mItemGroups)
      {
        if (group.Contains(item))
          return group;
      }

      return null;
    }

    /// <summary>
    /// An ungrouped item gets a new single-item list that is not stored.
    /// </summary>
    public List<ITrackItem> GetItemGroupIncl(ITrackItem item)
    {
      var group = GetItemGroup(item);

      if (group == null)
        group = new List<ITrackItem> {item};

      return group;
    }

    public bool IsItemGrouped(ITrackItem item)
    {
      return GetItemGroup(item) != null;
    }

    public bool IsItemLocked(ITrackItem item)
    {
      return mLockedItems.Contains(item);
    }

    public bool IsItemLockedEx(ITrackItem item)
    {
      // Also counts a lock on the item's track, which needs a non-null track layout.
      return mLockedItems.Contains(item) || editor.TrackLayout.IsNodeLocked(item.Track);
    }

    public void LockItems(IEnumerable<ITrackItem> items)
    {
      foreach (var item in items)
      {
        if (!mLockedItems.Contains(item))
          mLockedItems.Add(item);
      }

      editor.Invalidate();
    }

    public void UnlockItems(IEnumerable<ITrackItem> items)
    {
      foreach (var item in items)
      {
        var idx = mLockedItems.IndexOf(item);

        if (idx >= 0)
          mLockedItems.RemoveAt(idx);
      }

      editor.Invalidate();
    }

    /// <summary>
    /// Passing false only ungroups; a single item never forms a group. The items are enumerated
    /// twice, once here and once in the list copy.
    /// </summary>
    public void GroupItems(IEnumerable<ITrackItem> items, bool group)
    {
      RemoveItemsFromItemGroups(items);

      var itemList = new List<ITrackItem>(items);

      if (group && itemList.Count > 1)
        mItemGroups.Add(itemList);

      editor.Invalidate();
    }

    public void RemoveItemsFromItemGroups(IEnumerable<ITrackItem> items)
    {
      // Same index rule as in BuildItemData: i advances only when the group survives.
      for (int i = 0; i < mItemGroups.Count; )
      {
        foreach (var item in items)
          mItemGroups[i].Remove(item);

        if (mItemGroups[i].Count == 0)
          mItemGroups.RemoveAt(i);
        else
          i++;
      }
    }

    /// <summary>
    /// The whole group is acted on. Any selection other than items is replaced; Ctrl toggles the
    /// group, Shift adds it, and no modifier replaces the selection.
    /// </summary>
    public void ChangeItemSelection(ITrackItem item, Keys modifiers)
    {
      var group = GetItemGroupIncl(item);

      if (editor.Selection.Type != SelectionType.Item)
        editor.Selection.Set(group);
      else if ((modifiers & Keys.Control) != 0)
        editor.Selection.Switch(group);
      else if ((modifiers & Keys.Shift) != 0)
        editor.Selection.Add(group);
      else
        editor.Selection.Set(group);
    }

    /// <summary>
    /// A left double-click raises the item event with the item's rectangle; a middle double-click
    /// resets the track's zoom for that editor type if the item has an editor.
    /// </summary>
    public void TrackItemDoubleClick(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        var bounds = editor.TrackLayout.GetItemRect(editor.HitTestInfo.Item, false);
        editor.RaiseItemDoubleClicked(e, editor.HitTestInfo.Item, bounds);
      }
      else if (e.Button == MouseButtons.Middle)
      {
        var itemEditor = editor.HitTestInfo.Item.Editor;

        if (itemEditor != null)
        {
          editor.TrackLayout.ResetZoomInfo(editor.HitTestInfo.Item.Track, itemEditor.GetType());
          editor.Invalidate();
        }
      }
    }

    public void TrackBackgroundDoubleClick(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        // The cast assumes the hit node is a track.
        editor.TrackLayout.SwitchTrackHeight((ITrack) editor.HitTestInfo.Node);
      }
    }

    public void InsertNewItem(Point p)
    {
      if (editor.HitTestInfo.Node != null && editor.HitTestInfo.Node is ITrack)
      {
        // The click pixel is turned into seconds and then quantized before the track creates an
        // item there; a null result leaves the selection unchanged.
        var time = editor.Time.ClientPixelXToSeconds(p.X);
        time = editor.Time.QuantizeTimeSeconds(time);

        var item = (editor.HitTestInfo.Node as ITrack).CreateItemAt(time);

        if (item != null)
        {
          editor.Selection.Set(item);
          editor.Invalidate();
        }
      }
    }

    public void ShowSnapLine(int atPixelX)
    {
      SnapLineVisible = true;
      SnapLinePixelX = atPixelX;
    }

    public void HideSnapLine()
    {
      SnapLineVisible = false;
    }

    public bool SnapLineVisible { get; private set; }

    public int SnapLinePixelX { get; private set; }

    public bool CheckMouseUp { get; set; }

    public bool MoveItem(ITrackItem trackItem, double time)
    {
      // Only this item moves, so it alone is checked, whether selected or not.
      bool canMove = CanMoveItemTo(trackItem, time, false);

      if (canMove)
      {
        // CanMoveItemTo refuses negative times, so the clamp at 0 is only a guard.
        trackItem.Track.MoveItemTo(trackItem, Math.Max(0, time));
        editor.Invalidate();
        editor.OnItemsMoved(new List<ITrackItem> {trackItem});
      }

      return canMove;
    }

    /// <summary>
    /// Every selected item is tested at its original time plus dt, so originalItemTimes must hold
    /// each selected item. Items are checked in start order when moving left and in reverse start
    /// order when moving right, and the first refusal returns false.
    /// </summary>
    public bool CanMoveItemsBy(double dt, Dictionary<ITrackItem, double> originalItemTimes, bool allowOverlap)
    {
      var allItems = new List<ITrackItem>(editor.Selection.TrackItems);
      SortItems(allItems);

      if (dt < 0)
        return allItems.All(t => CanMoveItemTo(t, originalItemTimes[t] + dt, allowOverlap));

      for (int i = allItems.Count - 1; i >= 0; i--)
      {
        if (!CanMoveItemTo(allItems[i], originalItemTimes[allItems[i]] + dt, allowOverlap))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Tests, in order: negative time, start plus one length reaching MaxPlayLength, overlap with
    /// unselected items on the same track using loop-aware ends, then the track's own rule.
    /// Example: length 2, loop count 3 at time 10 ends at 16 and clashes with an item at 15 to 17,
    /// while an item starting at 16 only touches it and is allowed.
    /// </summary>
    public bool CanMoveItemTo(ITrackItem item, double time, bool allowOverlap)
    {
      if (time < 0)
        return false;

      // The check is >=, so an item ending exactly at MaxPlayLength is refused.
      if (time + item.Length >= editor.Sequence.MaxPlayLength)
        return false;

      var trackItems = mTrackItems[item.Track];
      double itemEnd = CalcItemEndTime(item, time);

      if (!allowOverlap)
      {
        foreach (var itemI in trackItems)
        {
          if (itemI != item && !editor.Selection.Contains(itemI))
          {
            double iStart = itemI.Start;
            double iEnd = CalcItemEndTime(itemI);

            if (time < iEnd && itemEnd > iStart)
              return false;
          }
        }
      }

      return item.Track.CanMoveItemTo(item, time);
    }

    /// <summary>
    /// Any distance below SnapStep counts as 0, and only a strictly smaller distance replaces the
    /// best, so among several positions within one step the lowest one wins. Returns null when
    /// there are no snap positions.
    /// </summary>
    public double? GetSnapTime(double wantedTime)
    {
      double? snapTime = null;
      double minDistance = 100000;

      foreach (double snapPosition in mSnapPositions)
      {
        double pos = snapPosition;
        var diff = Math.Abs(pos - wantedTime);

        if (diff < editor.Time.SnapStep)
          diff = 0;

        if (diff < minDistance)
        {
          snapTime = pos;
          minDistance = diff;
        }
      }

      return snapTime;
    }

    /// <summary>
    /// Holding Ctrl turns snapping off. Up to three passes compare the snap positions with the
    /// wanted start, the single-loop end and the full-loop end; the third pass is skipped for
    /// endless loops, and on equal distances an earlier pass keeps the match.
    /// </summary>
    public double? GetSnapTimeForItem(ITrackItem draggedItem, double time)
    {
      SnapLineVisible = false;

      if ((Control.ModifierKeys & Keys.Control) != 0)
        return null;

      if (time < 0)
        time = 0;

      double wantedEnd = time + draggedItem.Length;
      double wantedMaxEnd = CalcItemEndTime(draggedItem, time);
      double? snapTime = null;
      double minDistance = 100000;
      // Distances below one frame count as an exact hit.
      double minDistanceWithoutQuantize = 1d/editor.Time.FPS_DEPRECATED;
      int minIdx = 0;
      double wanted = time;

      for (int wantedIdx = 0; wantedIdx < 3; wantedIdx++)
      {
        if (wantedIdx == 2 && draggedItem.LoopCount == int.MaxValue)
          break;

        foreach (var snapPosition in mSnapPositions)
        {
          double pos = snapPosition;
          var diff = Math.Abs(pos - wanted);
          if (diff < minDistanceWithoutQuantize)
            diff = 0;

          if (snapTime == null)
          {
            snapTime = pos;
            minDistance = diff;
            minIdx = wantedIdx;
          }
          else if (diff < minDistance)
          {
            snapTime = pos;
            minDistance = diff;
            minIdx = wantedIdx;
          }
          else if (wantedIdx == 0)
            break;
        }

        // Sets the target for the next pass: the single-loop end after pass 0, the full-loop end
        // afterwards.
        wanted = wantedIdx == 0 ? wantedEnd : wantedMaxEnd;
      }

      if (snapTime != null)
      {
        // While resizing, the conversion and pixel test below run only for a single-loop-end
        // match.
        if (minIdx == 1 || editor.State != SequenceControlState.ResizingItem)
        {
          // A matched end is turned back into a start; e.g. length 2 matched at 10 gives start 8.
          if (minIdx == 1)
            snapTime -= draggedItem.Length;
          else if (minIdx == 2)
            snapTime -= draggedItem.LoopCount*draggedItem.Length;

          int origPixelX = editor.Time.SecondsToClientPixelXFloor(time);
          int pixelX = editor.Time.SecondsToClientPixelXFloor(snapTime.Value);

          // The snap is kept only within SNAP_THRESHOLD pixels of the unsnapped start, otherwise
          // null is returned.
          if (Math.Abs(pixelX - origPixelX) <= SNAP_THRESHOLD)
          {
            SnapLineVisible = true;

            // The line is placed at the edge that matched, not at the item start.
            if (minIdx == 1)
              SnapLinePixelX = editor.Time.SecondsToClientPixelXFloor(snapTime.Value + draggedItem.Length);
            else if (minIdx == 2)
              SnapLinePixelX = editor.Time.SecondsToClientPixelXFloor(snapTime.Value + draggedItem.LoopCount*draggedItem.Length);
            else
              SnapLinePixelX = pixelX;
          }
          else
            snapTime = null;
        }
      }

      return snapTime;
    }

    public bool CanResizeItem(ITrackItem item, ref double wantedSize, ItemResizeMode resizeMode, bool suggestSize)
    {
      // Each resize mode needs its own option flag on the item.
      if (resizeMode == ItemResizeMode.Scale && (item.Options & TrackItemOptions.ScaleResizable) == 0)
        return false;

      if (resizeMode == ItemResizeMode.TrimLeft && (item.Options & TrackItemOptions.LeftTrimResizable) == 0)
        return false;

      if (resizeMode == ItemResizeMode.TrimRight && (item.Options & TrackItemOptions.RightTrimResizable) == 0)
        return false;

      // With suggestSize, a negative size is replaced by one snap step instead of being refused.
      if (wantedSize < 0)
      {
        if (!suggestSize)
          return false;

        wantedSize = editor.Time.SnapStep;
      }

      // The end may not reach MaxPlayLength; when suggesting, the size is cut to end exactly there
      // and accepted if still positive.
      if (item.Start + wantedSize >= editor.Sequence.MaxPlayLength)
      {
        if (!suggestSize)
          return false;
        else
        {
          wantedSize = editor.Sequence.MaxPlayLength - item.Start;
          return wantedSize > 0;
        }
      }

      // Uses the track's live items, not the cache; the first item in the track's order that
      // starts inside the wanted span limits the size, e.g. start 4, wanted 5, next item at 7
      // gives 3.
      foreach (var itemI in item.Track.Items)
      {
        if (item.Start < itemI.Start && item.Start + wantedSize > itemI.Start)
        {
          if (!suggestSize)
            return false;

          wantedSize = itemI.Start - item.Start;
          return wantedSize > 0;
        }
      }

      // The item's own rule decides last and may change the size too.
      return item.CanResize(ref wantedSize, suggestSize);
    }

    public bool ResizeItem(ITrackItem item, double size, ItemResizeMode resizeMode)
    {
      double newEnd = item.Start + size;
      double actualSize = size;

      // newEnd greater than the start means size is positive; suggestSize is false, so the size is
      // never adjusted here.
      if (newEnd > item.Start && CanResizeItem(item, ref actualSize, resizeMode, false))
      {
        item.Track.ResizeItem(item, actualSize, resizeMode);
        editor.TrackItemEditors.UpdateTrackItemEditorSizes(item.Track);
        editor.Invalidate();
        editor.OnItemsMoved(new List<ITrackItem> {item});
        return true;
      }

      return false;
    }

    /// <summary>
    /// Only the first selected item of each track is aligned. Aligning ends puts the start at time
    /// minus the length, clamped to 0; items already there or unable to move stay put.
    /// </summary>
    public void AlignSelection(double time, bool starts)
    {
      var alreadyAssignedTracks = new Dictionary<ITrack, bool>();

      foreach (var item in editor.Selection.TrackItems)
      {
        var itemTrack = item.Track;

        if (!alreadyAssignedTracks.ContainsKey(itemTrack))
        {
          alreadyAssignedTracks.Add(itemTrack, true);
          var newTime = starts ? time : Math.Max(time - item.Length, 0);

          if (item.Start != newTime && CanMoveItemTo(item, newTime, false))
            itemTrack.MoveItemTo(item, newTime);
        }
      }

      UpdateItemTimeRange();
      editor.Invalidate();
    }

    /// <summary>
    /// True when no two selected items share a track, which AlignSelection needs to move every
    /// selected item.
    /// </summary>
    public bool CanAlignSelection()
    {
      var alreadyAssignedTracks = new Dictionary<ITrack, bool>();

      foreach (var item in editor.Selection.TrackItems)
      {
        var itemTrack = item.Track;

        if (alreadyAssignedTracks.ContainsKey(itemTrack))
          return false;
        else
          alreadyAssignedTracks.Add(itemTrack, true);
      }

      return true;
    }

    public void ArrangeSelectionSideBySide()
    {
      // If the start of changes is refused nothing moves, yet RaiseEndedChanges below is still
      // called.
      if (editor.RaiseBeginningChanges("Align items side by side"))
      {
        var alreadyAssignedTracks = new Dictionary<ITrack, bool>();
        var sortedItems = new List<ITrackItem>(editor.Selection.TrackItems);
        sortedItems.Sort((a, b) => a.Start < b.Start ? -1 : (a.Start > b.Start ? 1 : 0));

        foreach (var item in sortedItems)
        {
          var itemTrack = item.Track;

          if (!alreadyAssignedTracks.ContainsKey(itemTrack))
            alreadyAssignedTracks.Add(itemTrack, true);
        }

        // AttachItems runs once for every track that holds a selected item, working from the
        // start-sorted list.
        foreach (var track in alreadyAssignedTracks.Keys)
        {
          var track1 = track;
          AttachItems(NxEnum.Select(sortedItems, ti => ti.Track == track1));
        }

        UpdateItemTimeRange();
        editor.Invalidate();
      }

      editor.RaiseEndedChanges();
    }

    public bool IsInItemGroup(ITrackItem item)
    {
      return mItemGroups.Any(itemGroup => itemGroup.Contains(item));
    }

    /// <summary>
    /// Unlike GetSnapTime there is no SnapStep tolerance; with no snap positions the candidate
    /// stays 0 and is still tested against the pixel threshold.
    /// </summary>
    public double? GetClosestSnapPosition(double time)
    {
      double snapTime = 0;
      double minDistance = double.MaxValue;

      foreach (double snapPosition in mSnapPositions)
      {
        double pos = snapPosition;
        var diff = Math.Abs(pos - time);
        if (diff < minDistance)
        {
          minDistance = diff;
          snapTime = pos;
        }
      }

      int origPixelX = editor.Time.SecondsToClientPixelXFloor(time);
      int pixelX = editor.Time.SecondsToClientPixelXFloor(snapTime);

      if (Math.Abs(pixelX - origPixelX) < SNAP_THRESHOLD)
        return snapTime;
      else
        return null;
    }

    /// <summary>
    /// The first item keeps its place and each later one is moved to where the previous one ends,
    /// loop count included; e.g. start 5, length 2, loop count 2 puts the next at 9. A refused move
    /// leaves that item in place, and the next target comes from its actual position. An endless
    /// item ends the chain.
    /// </summary>
    private void AttachItems(IEnumerable<ITrackItem> items)
    {
      ITrack itemsTrack = null;
      double time = 0;

      foreach (var item in items)
      {
        if (itemsTrack == null)
          itemsTrack = item.Track;
        else
        {
          if (itemsTrack.CanMoveItemTo(item, time))
            itemsTrack.MoveItemTo(item, time);
        }

        if (item.LoopCount == int.MaxValue)
          break;

        time = CalcItemEndTime(item);
      }
    }
  }
}
