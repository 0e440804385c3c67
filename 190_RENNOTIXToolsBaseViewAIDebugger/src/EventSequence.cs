/*
 * Records a debugger timeline as a tree of nodes: top-level TrackGroups for situations,
 * EventTrackGroups inside them for actors or generic groups, and EventTracks inside those holding
 * timed items. Two lazily created instances exist, told apart by eventtype. Callers open items
 * with AddActorItem or AddGenericItem and close them with EndActorItem or EndGenericItem; items
 * that start very close together are merged into one composite item. Breakpoints are kept in a map
 * keyed by group and track name, attached to tracks as the tracks are created, and tested by
 * CheckBreakpoints, which asks the owner window to pause or assert. Save and Load write and read
 * the whole tree as XML, and the Raise methods notify listeners.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
#endregion

namespace RENNOTIX.ToolsBase.View.AIDebugger {
  /// <summary>
  /// The loops below cast nodes to TrackGroup, EventTrackGroup and EventTrack at the first, second
  /// and third levels; a foreach with an explicit element type throws InvalidCastException if a
  /// node of another type sits at one of those levels.
  /// </summary>
  public class EventSequence : SequenceNodeBase, ISequence
  {
    /// <summary>
    /// Created lazily on first access. Reset drops the instance it is called on, so the next access
    /// builds a fresh one.
    /// </summary>
    public static EventSequence InstanceSituations
    {
      get
      {
        if (InternalInstanceSituations == null)
        {
          InternalInstanceSituations = new EventSequence(0);
        }
        return InternalInstanceSituations;
      }
    }
    /// <summary>
    /// Same lazy pattern as InstanceSituations, with eventtype 1; Reset reads eventtype to decide
    /// which of the two static fields to clear.
    /// </summary>
    public static EventSequence InstanceCharacters
    {
      get
      {
        if (InternalInstanceCharacters == null)
        {
          InternalInstanceCharacters = new EventSequence(1);
        }
        return InternalInstanceCharacters;
      }
    }
    /// <summary>
    /// 0 marks the situations instance and 1 the characters instance; Reset treats any non-zero
    /// value as characters. The constructor always overwrites the -1 start value.
    /// </summary>
    private int eventtype = -1;
    /// <summary>
    /// Serves both as the window for merging items and as the shortest length an ended item can
    /// have: an item starting at 5.00 followed by one at 5.05 gives 0.05 &lt; 0.1, so the two are
    /// merged.
    /// </summary>
    public static float MIN_ITEM_DURATION = 0.1f;

    /// <summary>
    /// Private, so only the two static properties create instances. Each instance starts with an
    /// empty breakpoint map and its own breakpoint dialog.
    /// </summary>
    private EventSequence(int et)
      : base(null)
    {//Base sequence constructor
      breakpoints = new MultiMap<string, TrackBreakpoint>();
      breakpointDlg = new BreakpointDialog();
      eventtype = et;
    }

    private static EventSequence InternalInstanceSituations = null;
    private static EventSequence InternalInstanceCharacters = null;

    /// <summary>
    /// The stored map is cleared as well as the tracks, so cleared breakpoints are not attached
    /// again when tracks are created later.
    /// </summary>
    public void ClearBreakpoints() {
      breakpoints.Clear();
      foreach (ISequenceNode node in this.SubNodes) {
        foreach (ISequenceNode groupNode in node.SubNodes)
        {
          foreach(ISequenceNode trackNode in groupNode.SubNodes)
          {
            EventTrack track = trackNode as EventTrack;
            if (track != null && track.Breakpoint != null)
            {
              track.ClearBreakpoint();
            }
          }
        }
      }
      RaiseNodesChanged();
    }

    /// <summary>
    /// Clears the active indent area of every second-level group. Listeners are notified once, at
    /// the end.
    /// </summary>
    public void ClearSelections() {
      foreach (ISequenceNode node in this.SubNodes) {
        foreach (EventTrackGroup groupNode in node.SubNodes)
              {
                groupNode.IndentAreaIsActive = false;
        }
      }
      RaiseNodesChanged();
    }

    /// <summary>
    /// Builds a fresh map from the tracks that currently hold a breakpoint, keyed as parent group
    /// name, a dot, then track name, for example "Guard.3".
    /// </summary>
    public MultiMap<string,TrackBreakpoint> FindBreakpoints()
    {
      MultiMap<string,TrackBreakpoint> breaks = new MultiMap<string,TrackBreakpoint>();
      foreach (ISequenceNode node in this.SubNodes) {
        foreach (ISequenceNode groupNode in node.SubNodes)
        {
            foreach(ISequenceNode trackNode in groupNode.SubNodes)
            {
              EventTrack track = trackNode as EventTrack;
              if (track != null && track.Breakpoint != null) {
                breaks.Add(track.ParentTrackGroup.Name + "." + track.Name, track.Breakpoint);
              }
            }
        }
      }
      return breaks;
    }

    /// <summary>
    /// Breakpoints are read from the live tracks before the singleton reference is dropped. They
    /// are kept in the new instance's map so they can be reattached by key when tracks are recreated.
    /// </summary>
    public void Reset() {
      // Breakpoints have to be collected first, because once the static field is cleared this
      // instance is no longer the one the property returns.
      MultiMap<string,TrackBreakpoint> breaks = FindBreakpoints();

      if (eventtype == 0)
        InternalInstanceSituations = null;
      else
        InternalInstanceCharacters = null;

      // Reading the property after its field was cleared runs the lazy getter, which builds the
      // new empty instance. Any caller still holding the old reference keeps seeing the old tree.
      EventSequence fresh = eventtype == 0 ? InstanceSituations : InstanceCharacters;
      fresh.breakpoints = breaks;
    }

    double playStart = 0.0;
    double playLength = 0.0;

    public double PlayStart
    {
      get
      {
        return playStart;
      }
      set
      {
        playStart = value;
      }
    }

    public double PlayLength
    {
      get
      {
        return playLength;
      }
      set
      {
        playLength = value;
      }
    }

    /// <summary>
    /// Fixed upper bound of 10000, independent of PlayLength.
    /// </summary>
    public double MaxPlayLength
    {
      get
      {
        return 10000d;
      }
    }
    #region ISequence Members

    public ISequenceNode CreateTrackGroup(ISequenceNode under, IEnumerable<ITrack> tracks) {
      return null;
    }

    /// <summary>
    /// Deletes the specified nodes.
    /// </summary>
    public void DeleteNodes(IEnumerable<ISequenceNode> nodes) {
      // Each node must have a Parent. No change event is raised here.
      foreach (ISequenceNode node in nodes)
        node.Parent.DeleteChildNode(node);
    }

    /// <summary>
    /// Deletes the specified items.
    /// </summary>
    public void DeleteItems(IEnumerable<ITrackItem> items) {
      foreach (ITrackItem item in items)
        item.Track.DeleteItem(item);
    }

    /// <summary>
    /// Notifies that tracks have changed.
    /// </summary>
    public void RaiseTrackChange() {
      if (this.TracksChanged != null)
        this.TracksChanged.Invoke();
    }

    /// <summary>
    /// Notifies that nodes have changed.
    /// </summary>
    public void RaiseNodesChanged() {
      // Listeners receive null in place of EventArgs.
      if (this.NodesChanged != null)
        this.NodesChanged(this, null);
    }

    /// <summary>
    /// Notifies that items have changed.
    /// </summary>
    public void RaiseItemsChanged() {
      if (this.ItemChanged == null)
        return;
      this.ItemChanged(this, null);
    }

    /// <summary>
    /// Notifies that tracks have changed.
    /// </summary>
    public event GenericDelegates.VoidFunc TracksChanged;

    /// <summary>
    /// Notifies that nodes have changed.
    /// </summary>
    public event EventHandler NodesChanged;

    /// <summary>
    /// Notifies that a <see cref="ITrackItem"/> has changed.
    /// </summary>
    public event ItemChangedHandler ItemChanged;

    /// <summary>
    /// Begins a change scope.
    /// </summary>
    public IDisposable BeginChange(string name1) {
      // Returns a scope whose Dispose does nothing, so changes are never grouped and name1 is
      // ignored.
      return new EventSequence.DummyChangeScope();
    }

    #endregion

    /// <summary>
    /// Determines whether or not a node can be created from the data in a DragEventArgs object.
    /// </summary>
    public override bool CanCreateNodesFromDrag(DragEventArgs e, ref string[] nodelabels) {
      // Nodes are never created by dragging onto this sequence.
      return false;
    }
        
    /// <summary>
    /// Every node insertion, including each AddTrackGroup call, raises NodesChanged right after the
    /// base insert.
    /// </summary>
    public override void InsertNode(ISequenceNode node, ISequenceNode before) {
      base.InsertNode(node, before);
      RaiseNodesChanged();
    }

    /// <summary>
    /// Finds or creates the track for groupID/trackId, then either merges the new event into the
    /// track's last item or closes the open item and starts a new one. Breakpoints are tested on
    /// both paths.
    /// </summary>
    public EventTrackItem AddGenericItem( string groupID, string trackId,string name, double time, string formattedTime, ER64 entity, bool moveToTop = false)
    {
      UpdateLatestTime(time);
      EventTrackItem item = null;
      EventTrack updateTrack = null;

      bool bCreateBreakpoints = false;
      foreach (TrackGroup situationgroup in this.SubNodes)
      {
        // Groups that TrackGroupEnd has deactivated are skipped, so events for an ended situation
        // land in a newer active group.
        if (!situationgroup.Active) continue;

            // The break statements below leave only this inner loop, so a later active top-level
            // group with the same GroupID replaces the track found in an earlier one.
            foreach(EventTrackGroup updateTrackGroup in situationgroup.SubNodes)
            {
                if (updateTrackGroup.GroupID == groupID)
                {
                  updateTrack = updateTrackGroup.GetSubTrack(trackId);

                  if (updateTrack == null)
                  {
                    // When no track has this trackId, the first track with no open item is reused
                    // and given the new TrackType, which keeps the number of rows down.
                    foreach (EventTrack eventTrack in updateTrackGroup.SubNodes)
                    {
                      if (eventTrack.ActiveItem == null)
                      {
                            updateTrack = eventTrack;
                            eventTrack.TrackType = trackId;
                            break;
                      }
                    }
                    if (updateTrack != null)
                    {
                        break;
                    }

                    updateTrack = updateTrackGroup.AddSubTrack(trackId);
                    updateTrack.BreakpointSupported = false;
                    // New tracks are named by their index in the group: the third track gets
                    // SubNodeCount 3, so its name is "2".
                    updateTrack.Name = "" + (updateTrackGroup.SubNodeCount - 1);
                    bCreateBreakpoints = true;
                    break;
                  }
                }
            }
        }

        if (updateTrack == null)
        {
            // No active group carries this GroupID, so a new generic group is created under the
            // last top-level group, which becomes "Default" if the sequence is empty.
            EventTrackGroup group = AddGenericTrack(groupID);
            updateTrack = group.AddSubTrack(trackId);
            updateTrack.BreakpointSupported = false;
            updateTrack.Name = "" + (group.SubNodeCount - 1);
            bCreateBreakpoints = true;
        }

        if (bCreateBreakpoints && updateTrack != null)
        {
          // Only a newly created track has a stored breakpoint attached, and only the first
          // breakpoint stored under the key is used.
          string breakpointTrack = groupID + "." + trackId;
          List<TrackBreakpoint> list = breakpoints[breakpointTrack];
          if (list != null && list.Count > 0)
          {
            TrackBreakpoint bp = list[0];
            if (bp != null)
              updateTrack.AddBreakpoint(bp);
          }
        }

        if (updateTrack != null)
        { // Moved into if, because it would crash if updateTrack == null

          // The track is moved to the top of its parent group and renamed after the item.
          if (moveToTop)
          {
            var parent = updateTrack.ParentTrackGroup;
            parent.MoveTrackToTop(updateTrack);
            updateTrack.Name = name;
          }

          item = updateTrack.LastItem;

          if (item != null)
          {
            // Start 2.00 with a new time of 2.04 gives a length of 0.04, below MIN_ITEM_DURATION,
            // so the event is appended to that item's text and log instead of creating a new item.
            double length = time - item.Start;
            if (length < MIN_ITEM_DURATION)
            {
              item.CompositeItem = true;
              item.DisplayText += " + " + name;
              item.Log += "\r\n----------------------------------\r\n\r\n";                
              item.Log += "Name: " + name + "\r\n";
              item.Log += "Start time: " + formattedTime + "\r\n";

              // Generic items pass ER64.Null, so a pause breakpoint never selects or zooms to an
              // actor for them.
              CheckBreakpoints(ER64.Null, updateTrack, item, null);

              // A merged item that had already been ended is reopened and made the track's active
              // item again.
              if (!item.Active)
              {
                item.Active = true;
                SetCurrentGenericItem(groupID,trackId, item, true);
              }
              // The merge path returns without raising TracksChanged or NodesChanged.
              return item;
            }
          }

          // The open item is closed at the new item's start time so items on one track do not
          // overlap.
          if (updateTrack.ActiveItem != null)
            EndGenericItem(groupID,trackId, time, formattedTime);

          item = updateTrack.CreateActorItem(time, name);
          item.Log += "Name: " + name + "\r\n";
          item.Log += "Start time: " + formattedTime + "\r\n";
          item.Active = true;
          item.Entity = entity;

          SetCurrentGenericItem(groupID,trackId, item, true);

          RaiseTrackChange();
          RaiseNodesChanged();

          // Breakpoints are checked after the change events, so the view already shows the new
          // item if a pause is requested.
          CheckBreakpoints(ER64.Null, updateTrack, item, null);
        }

        return item;
        
    }

    /// <summary>
    /// The new actor group is always created under the last top-level group, after "Default" has
    /// been created if there are no groups yet.
    /// </summary>
    public EventTrackGroup AddActorTrack(string nodeName, string id, ER64 actor) {
      if (SubNodeCount == 0) {
        this.AddTrackGroup("Default");
      }
      TrackGroup topLevelGroup = (TrackGroup)this.LastSubNode;
      EventTrackGroup group = topLevelGroup.CreateTrackGroup(nodeName, id, actor,true,false);
      RaiseNodesChanged();
      return group;
    }

    public EventTrackGroup AddGenericTrack(string nodeName)
    {
      if (SubNodeCount == 0)
      {
        AddTrackGroup("Default");
      }
      TrackGroup topLevelGroup = (TrackGroup)this.LastSubNode;
      EventTrackGroup group = topLevelGroup.CreateTrackGroup(nodeName, "", ER64.Null, false, true);
      // GroupID is set to nodeName so that the GroupID lookups in the generic methods find this
      // group.
      group.GroupID = nodeName;
      group.SupportSelection = false;
      RaiseNodesChanged();
      return group;
    }

    public TrackGroup AddTrackGroup(string nodeName) {
      TrackGroup newSubNode = new TrackGroup(this, this, nodeName);
      this.InsertNode(newSubNode, null);
      return newSubNode;
    }

    /// <summary>
    /// Each call appends a new top-level group, even when one with the same name already exists.
    /// </summary>
    public void TrackGroupBegin(string name) {
      TrackGroup group = AddTrackGroup(name);
    }

    public void TrackGroupEnd(string name) {
      
      // Only the first active top-level group with this name is ended. Later item lookups skip inactive
      // groups, so a new group is created for the next situation.
      foreach (TrackGroup group in this.SubNodes) {
        
        if (group.Name == name && group.Active) {
          group.Active = false;
          foreach (EventTrackGroup child in group.SubNodes) {
            child.IndentAreaIsActive = false;
          }

          // Needs owner to be set. The group is collapsed in the window for this instance's
          // eventtype.
          owner.SetExpandedState(group, false, eventtype);

          RaiseNodesChanged();
          return;
        }

      }
    }

    /// <summary>
    /// Returns the actor any of the characters that is being processed in this event as an ER64.
    /// </summary>
    /// <returns>ER64</returns>
    public ER64 GetActor() {
      // Returns the first non-null actor found in tree order, so newer groups are reached last.
      foreach (var trackGroup in this.SubNodes) {
        foreach (EventTrackGroup actorTrackGroup in trackGroup.SubNodes) {
          if (!actorTrackGroup.Actor.IsNull) {
            return actorTrackGroup.Actor;
          }
        }
      }
      return ER64.Null;
    }

    /// <summary>
    /// Looks the item up with bSkipInactive false, so items in groups that TrackGroupEnd has ended
    /// can still be closed.
    /// </summary>
    public void EndGenericItem(string groupID,string trackId, double time,string formattedTime)
    {
      UpdateLatestTime(time);
      EventTrackItem item = GetCurrentGenericItem(groupID,trackId, false);
      if (item != null)
      {
        // An end at 3.02 for an item started at 3.00 gives 0.02, which is raised to 0.1. Generic
        // items are never marked as errors.
        item.Length = time - item.Start;
        if (item.Length < MIN_ITEM_DURATION)
        {
          item.Length = MIN_ITEM_DURATION;
        }
        item.ErrorItem = false;
        item.Active = false;
        item.Log += "End time: " + formattedTime + "\r\n";

        SetCurrentGenericItem(groupID,trackId, null, false);

        RaiseTrackChange();
        RaiseNodesChanged();
      }
    }

    /// <summary>
    /// Works like AddGenericItem, but matches groups by Actor, never reuses an idle track, and keys
    /// breakpoints by actorName.
    /// </summary>
    public EventTrackItem AddActorItem(ER64 actor, string actorName, string actorPath,string trackId, string name, double time, string formattedTime, ER64 entity)
    {
      UpdateLatestTime(time);
      EventTrackItem item = null;
      EventTrack updateTrack = null;
      bool bCreateBreakpoints = false;

      // Loop through groups and update the track that is being added to
      foreach (TrackGroup situationgroup in this.SubNodes)
      {
        if (!situationgroup.Active) continue;

        foreach (EventTrackGroup updateTrackGroup in situationgroup.SubNodes)
        {
          if (updateTrackGroup.Actor == actor)
          {
            updateTrack = updateTrackGroup.GetSubTrack(trackId);

            // An existing track ends the inner loop. Outer loops over later active groups can
            // still replace it, as in AddGenericItem.
            if (updateTrack != null) break;

            updateTrack = updateTrackGroup.AddSubTrack(trackId);
            bCreateBreakpoints = true;
            break; // Break, because we don't need to search other track groups
          }
        }
      }

      if (updateTrack == null)
      { // If no track is yet added, a new EventTrackGroup is added, and a track is added.
        // GetSubTrack is tried first on the new group, so a track that CreateTrackGroup already
        // created is reused instead of being added twice.
        EventTrackGroup group = AddActorTrack(actorName, actorPath, actor);
                updateTrack = group.GetSubTrack(trackId);

                if(updateTrack == null)
                    updateTrack = group.AddSubTrack(trackId);
                bCreateBreakpoints = true;
            }

        // Create the breakpoints if we need to
        if (bCreateBreakpoints && updateTrack != null)
        {
          // The lookup key uses the actor's display name, matching keys that FindBreakpoints
          // builds from group names.
          string breakpointTrack = actorName + "." + trackId;
          List<TrackBreakpoint> list = breakpoints[breakpointTrack];
          if (list != null && list.Count > 0)
          {
            TrackBreakpoint bp = list[0];
            if (bp != null)
              updateTrack.AddBreakpoint(bp);
          }
        }

        if (updateTrack != null)
        {  // Moved into if, because it would crash if updateTrack == null
                    item = updateTrack.LastItem;

          if (item != null)
          {
            double length = time - item.Start;
            if (length < MIN_ITEM_DURATION)
            {
              item.CompositeItem = true;
              item.DisplayText += " + " + name;
              item.Log += "\r\n----------------------------------\r\n\r\n";                
              item.Log += "Name: " + name + "\r\n";
              item.Log += "Start time: " + formattedTime + "\r\n";

              CheckBreakpoints(actor, updateTrack, item, null);

              if (!item.Active)
              {
                item.Active = true;
                SetCurrentActorItem(actor, trackId, item, true);
              }
              return item;
            }
          }

          if (updateTrack.ActiveItem != null)
            EndActorItem(actor, trackId, time, true, formattedTime);

          item = updateTrack.CreateActorItem(time, name);
          item.Log += "Name: " + name + "\r\n";
          item.Log += "Start time: " + formattedTime + "\r\n";
          item.Active = true;
          item.Entity = entity;

          SetCurrentActorItem(actor, trackId, item, true);

          RaiseTrackChange();
          RaiseNodesChanged();

          CheckBreakpoints(actor, updateTrack, item, null);
        }

        return item;
    }

    /// <summary>
    /// A null sLogAdded means a new or merged item, tested against DisplayText for BC_ITEM or
    /// BC_BOTH. Any other value is log text, tested for BC_LOG or BC_BOTH. Matching is a
    /// case-insensitive regex.
    /// </summary>
    public void CheckBreakpoints(ER64 actor, EventTrack inTrack, EventTrackItem inItem, string sLogAdded)
    {
      if (inTrack == null) return;

      if (inTrack.Breakpoint != null)
            {
        bool breaks = false;

        if (sLogAdded == null)
        {
          if (inTrack.Breakpoint.Check == BreakpointCheck.BC_ITEM || inTrack.Breakpoint.Check == BreakpointCheck.BC_BOTH)
          {
            try
            {
              // If Condition is not a valid pattern, Regex throws and the catch falls back to a
              // case-insensitive test of whether the condition text contains the item text.
              breaks = Regex.IsMatch(inItem.DisplayText,
                inTrack.Breakpoint.Condition, RegexOptions.IgnoreCase);
            }
            catch (Exception)
            {
              // Unusual case - regex might be invalid until edited
              breaks = inTrack.Breakpoint.Condition.ToLower().Contains(inItem.DisplayText.ToLower());
            }
          }
        }
        if (!breaks && sLogAdded != null)
        {
          if (inTrack.Breakpoint.Check == BreakpointCheck.BC_LOG || inTrack.Breakpoint.Check == BreakpointCheck.BC_BOTH)
          {
            try
            {
              breaks = Regex.IsMatch(sLogAdded,
                inTrack.Breakpoint.Condition, RegexOptions.IgnoreCase);
            }
            catch (Exception)
            {
              // Unusual case - regex might be invalid until edited
              breaks = inTrack.Breakpoint.Condition.ToLower().Contains(sLogAdded.ToLower());
            }
          }
        }
              if (breaks) {
                if (inTrack.Breakpoint.Operation == BreakpointOperation.BO_PAUSE)
                {
                  // A paused item shorter than 0.1 is lengthened so it can be seen, and the view
                  // is refreshed before the pause request.
                  if (inItem.Length < 0.1f) {
                    inItem.Length = 0.1f;
                    RaiseTrackChange();
                    RaiseNodesChanged();
                  }
                  Owner.RequestPause();
                  if (!actor.IsNull)
                    Owner.SelectAndZoom(actor);
                }
                else if (inTrack.Breakpoint.Operation == BreakpointOperation.BO_BREAK)
                {
                  // The assert name is the breakpoint's ID, or the track name when the ID is
                  // empty, upper-cased. Actor groups assert on the actor, and generic groups
                  // assert on the track's TrackType.
                  string breakpoint = inTrack.Breakpoint.BreakpointID;
                  if (breakpoint == "")
                    breakpoint = inTrack.Name;

                  if (!inTrack.ParentTrackGroup.Actor.IsNull)
                    owner.SetActorAssert(inTrack.ParentTrackGroup.Actor, breakpoint.ToUpper(), true);
                  else
                    owner.SetGenericAssert(inTrack.TrackType, breakpoint.ToUpper(), true);
                }
              }
            }
          }
    
    /// <summary>
    /// Unsuccessful ends mark the item as an error and update the track's error count; lengths are
    /// clamped as in EndGenericItem.
    /// </summary>
    public void EndActorItem(ER64 actor, string trackId, double time, bool successful, string formattedTime) {
      UpdateLatestTime(time);
      EventTrackItem item = GetCurrentActorItem(actor, trackId, false);
      if (item != null) {
        item.Length = time - item.Start;
        if (item.Length < MIN_ITEM_DURATION) {
          item.Length = MIN_ITEM_DURATION;
        }
        item.ErrorItem = !successful;
        item.Active = false;
        item.Log += "End time: " + formattedTime + "\r\n";
        if (!successful) {
          ((EventTrack)item.Track).UpdateErrorCount();
        }

        SetCurrentActorItem(actor, trackId, null, false);

        RaiseTrackChange();
        RaiseNodesChanged();
      }
    }

    public EventTrackItem GetCurrentActorItem(ER64 actor, string trackId, bool bSkipInactive) {

      // ReverseSubNodes visits the newest top-level group first, so the latest situation holding
      // this actor wins. A group with the actor but not the track lets the search go on.
      foreach (TrackGroup situationgroup in this.ReverseSubNodes) {
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach (EventTrackGroup track in situationgroup.SubNodes) {
          if (track.Actor == actor) {
            EventTrack subtrack = track.GetSubTrack(trackId);
            if (subtrack != null) {
              return subtrack.ActiveItem;
            }
          }
        }
      }
      return null;
    }

    public EventTrackGroup GetCurrentActorTrack(ER64 actor, bool bSkipInactive) {
      foreach (TrackGroup situationgroup in this.ReverseSubNodes)
      {
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach (EventTrackGroup track in situationgroup.SubNodes) {
          if (track.Actor == actor) {
            return track;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Reports whether any group, searched from the newest, belongs to the actor.
    /// </summary>
    public bool HasActor(ER64 actor, bool bSkipInactive) {
      foreach (TrackGroup situationgroup in this.ReverseSubNodes)
      {
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach (EventTrackGroup track in situationgroup.SubNodes) {
          if (track.Actor == actor) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Unlike GetCurrentActorItem, this stops at the first group with the actor even if that group
    /// lacks the track, in which case nothing is set.
    /// </summary>
    public void SetCurrentActorItem(ER64 actor, string trackId, EventTrackItem item, bool bSkipInactive) {
      foreach (TrackGroup situationgroup in this.ReverseSubNodes){
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach(EventTrackGroup track in situationgroup.SubNodes){
          if (track.Actor == actor) {
            EventTrack subtrack = track.GetSubTrack(trackId);
            if (subtrack != null) {
              subtrack.ActiveItem = item;
            }
            return;
          }
        }
      }
    }

    /// <summary>
    /// Searches every group, active or not, from oldest to newest, and needs an exact text match.
    /// Composite items have " + name" appended to their text, so only their first name matches.
    /// </summary>
    public EventTrackItem FindGenericItemFromDisplayText(string groupID, string name)
    {
      foreach (TrackGroup situationgroup in this.SubNodes)
      {
        foreach (EventTrackGroup track in situationgroup.SubNodes)
        {
          if (track.GroupID == groupID) {
            foreach (EventTrack subtrack in track.SubNodes) {
              foreach (EventTrackItem item in subtrack.Items) {
                if (item.DisplayText == name) {
                  return item;
                }
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Stops at the newest group with this GroupID, whether or not that group has the track.
    /// </summary>
    public void SetCurrentGenericItem(string groupID, string trackId, EventTrackItem item, bool bSkipInactive)
    {
      foreach (TrackGroup situationgroup in this.ReverseSubNodes)
      {
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach (EventTrackGroup track in situationgroup.SubNodes)
        {
          if (track.GroupID == groupID)
          {
            EventTrack subtrack = track.GetSubTrack(trackId);
            if (subtrack != null)
            {
              subtrack.ActiveItem = item;
            }
            return;
          }
        }
      }
    }

    public EventTrackItem GetCurrentGenericItem(string groupID, string trackId, bool bSkipInactive)
    {
      foreach (TrackGroup situationgroup in this.ReverseSubNodes)
      {
        if (bSkipInactive && !situationgroup.Active) continue;
        foreach (EventTrackGroup track in situationgroup.SubNodes)
        {
          if (track.GroupID == groupID)
          {
            EventTrack subtrack = track.GetSubTrack(trackId);
            if (subtrack != null)
              return subtrack.ActiveItem;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// FileMode.Create overwrites an existing file. The document is written with ASCII encoding.
    /// </summary>
    public void Save(string fileName) {
      FileStream stream = new FileStream(fileName, FileMode.Create);
      using (XmlWriter writer = new XmlTextWriter(stream, Encoding.ASCII)) {
        XmlDocument xmlDoc = new XmlDocument();

        CreateXmlNode(xmlDoc);

        xmlDoc.Save(writer);
      }
      stream.Close();
    }

    /// <summary>
    /// DTDs are ignored and no external resources are resolved. The document's last child is taken
    /// as the root element, after any XML declaration. Loaded groups are appended to the groups
    /// already present.
    /// </summary>
    public void Load(string fileName) {
      FileStream stream = new FileStream(fileName, FileMode.Open);
      using (XmlTextReader xmlReader = new XmlTextReader(stream)) {
        xmlReader.DtdProcessing = DtdProcessing.Ignore;
        xmlReader.XmlResolver = null;
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.Load(xmlReader);

        LoadXmlNode(xmlDoc.LastChild);
      }

      stream.Close();
      RaiseTrackChange();
      RaiseNodesChanged();
    }

    public XmlAttribute CreateXmlAttribute(XmlNode xmlNode, string name) {
      XmlAttribute newAttrib = xmlNode.OwnerDocument.CreateAttribute(name);
      xmlNode.Attributes.Append(newAttrib);
      return newAttrib;
    }

    /// <summary>
    /// An XmlDocument has no OwnerDocument, so when the parent is the document itself it is used to
    /// create the element. Returns null when no document can be found.
    /// </summary>
    public XmlNode CreateXmlNode(XmlNode parentNode, string tag) {
      if (parentNode == null) return null;
      var ownddoc = parentNode.OwnerDocument;
      if (ownddoc == null) {
        ownddoc = parentNode as XmlDocument;
      }
      if (ownddoc == null) return null;
      XmlNode newNode = ownddoc.CreateElement(tag);
      parentNode.AppendChild(newNode);
      return newNode;
    }

    /// <summary>
    /// Writes an ActorEventAnimation root with length and start attributes, then lets each
    /// top-level group write its own subtree.
    /// </summary>
    public XmlNode CreateXmlNode(XmlNode parentNode) {
      XmlNode animationTrackGroup = CreateXmlNode(parentNode, "ActorEventAnimation");
      XmlAttribute attr1 = CreateXmlAttribute(animationTrackGroup, "length");
      // Values are written with the invariant culture. Load reads them the same way, falling back
      // to the current culture for values that do not parse as invariant.
      attr1.Value = PlayLength.ToString(CultureInfo.InvariantCulture);
      XmlAttribute attr2 = CreateXmlAttribute(animationTrackGroup, "start");
      attr2.Value = PlayStart.ToString(CultureInfo.InvariantCulture);

      foreach (TrackGroup subnode in this.SubNodes) {
        subnode.CreateXmlNode(animationTrackGroup);
      }

      return animationTrackGroup;
    }

    /// <summary>
    /// A root without length or start attributes throws at the attribute read. Only children named
    /// TrackGroup are loaded, and each one raises NodesChanged as it is inserted.
    /// </summary>
    public void LoadXmlNode(XmlNode node) {
      if (node != null) {
        PlayLength = EventTrackItem.ParseDouble(node.Attributes["length"].Value);
        PlayStart = EventTrackItem.ParseDouble(node.Attributes["start"].Value);
        foreach (XmlNode subnode in node.ChildNodes) {
          if (subnode.Name == "TrackGroup") {
            TrackGroup trackGroup = AddTrackGroup("loading...");
            trackGroup.LoadXmlNode(subnode);
          }
        }
      }
    }

    public void UpdateTime(){
      foreach (TrackGroup n in this.SubNodes) {
                n.UpdateTime();
            }

    }

    /// <summary>
    /// PlayLength only grows: after 12.5, a time of 8 leaves it at 12.5. Every Add and End call
    /// passes its time through here.
    /// </summary>
    public void UpdateLatestTime(double inTime) {
      if (inTime > playLength)
        playLength = inTime;
    }

    /// <summary>
    /// Breakpoints keyed by group name and track name. Only newly created tracks take a breakpoint
    /// from this map, and Reset carries it over to the new instance.
    /// </summary>
    private MultiMap<string,TrackBreakpoint> breakpoints;

    BreakpointDialog breakpointDlg;

    public BreakpointDialog GetBreakpointDialog() {
      return breakpointDlg;
    }

    /// <summary>
    /// Has to be set before TrackGroupEnd or a firing breakpoint, because both call into it without
    /// a null check.
    /// </summary>
    private AIFlightRecorderWindow owner;

    public AIFlightRecorderWindow Owner
    {
      get
      {
        return owner;
      }
      set
      {
        owner = value;
      }
    }

    private SequenceEditorControl controller;
    /// <summary>
    /// No-op scope returned by BeginChange.
    /// </summary>
    private sealed class DummyChangeScope : IDisposable
    {
      #region IDisposable Members

      public void Dispose()
      {
      }
      #endregion
    }
    public SequenceEditorControl Controller
    {
      get
      {
        return controller;
      }
      set
      {
        controller = value;
      }
    }
  }
}
