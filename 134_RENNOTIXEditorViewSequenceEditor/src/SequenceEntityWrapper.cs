/*
 * Wraps a sequence entity so the sequence editor can read and edit it. Start and length are stored
 * as GameTime properties on the entity and always exposed clamped to [0, MaxPlayLength].
 * Structural edits (creating groups, deleting nodes or items, correcting lengths) go through
 * entity commands, and multi-step edits are batched in a CompositeCommandScope. The preview state
 * is pushed to the engine service whenever the play mode, a scene reset or a synchronization might
 * have changed it. The constructor subscribes to engine events and Dispose removes them, so a
 * wrapper must be disposed to stop receiving them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor
{
  internal sealed class SequenceEntityWrapper : EntityWrapper, ISequence
  {
    public delegate bool BeginningChangesHandler(string commandName);
    public delegate void EndedChangesHandler();

    /// <summary>
    /// Suffix for default group names; post-incremented, so the first group is "Group 1" and the
    /// next "Group 2", per wrapper instance and never reused after deletion.
    /// </summary>
    private int count = 1;
    private BeginningChangesHandler beginningChanges;
    private EndedChangesHandler endedChanges;
    private IEngineService mEngineService;

    public SequenceEntityWrapper(RENNOTIX.Tools.Editor.Model.Entity entityInstance)
      : base(entityInstance, null)
    {
      // The engine service is fetched once and kept; its events hold references to this wrapper
      // until Dispose unsubscribes.
      mEngineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
      mEngineService.PlayModeChanged += OnPlaymodeChanged;

      mEngineService.SceneResetComplete += OnSceneResetComplete;
      mEngineService.SceneSynchronizedComplete += OnSceneSynchronizedCompleted;

      masterItemUtility = new MasterItemUtility(this);
    }

    public double PlayStart
    {
      get
      {
        // A missing m_startTime yields 0; a stored 12000 reads as 10000 and -3 reads as 0.
        G2Debug.Assert(!IsDisposed);

        object value;
        if (EntityInstance.TryGetPropertyValue("m_startTime", out value))
        {
          GameTime start = (GameTime)value;
          return G2Math.Clamp(start.Time, 0.0, MaxPlayLength);
        }

        return 0;
      }
      set
      {
        // The value is clamped before the command is issued, and the self-trigger flag is reset
        // when the using block ends, even if the command throws.
        using (propertyChangeIsTriggeredBySelf.Set())
        {
          CoreEntityCommands.SetProperty(EntityInstance, "m_startTime", new GameTime(G2Math.Clamp(value, 0.0, MaxPlayLength)));
        } // propertyChangeIsTriggeredBySelf.Set
      }
    }

    public double PlayLength
    {
      get
      {
        G2Debug.Assert(!IsDisposed);

        object value;
        if (EntityInstance.TryGetPropertyValue("m_duration", out value))
        {
          GameTime duration = (GameTime)value;
          return G2Math.Clamp(duration.Time, 0.0, MaxPlayLength);
        }

        return 0;
      }
      set
      {
        using (propertyChangeIsTriggeredBySelf.Set())
        {
          // Length is clamped on its own, independent of start, so start plus length may exceed
          // MaxPlayLength.
          CoreEntityCommands.SetProperty(EntityInstance, "m_duration", new GameTime(G2Math.Clamp(value, 0.0, MaxPlayLength)));
        } // propertyChangeIsTriggeredBySelf.Set
      }
    }

    /// <summary>
    /// Nothing is committed until the caller disposes the returned object, and nothing at all if no
    /// commands were issued inside it.
    /// </summary>
    public IDisposable BeginChange(string name)
    {
      return new ChangeScope(name);
    }

    private sealed class ChangeScope : IDisposable
    {
      private CompositeCommandScope commandScope;

      public ChangeScope(string name)
      {
        commandScope = new CompositeCommandScope(name);
      }

      public void Dispose()
      {
        // The null check makes a second Dispose call do nothing.
        if (commandScope != null)
        {
          commandScope.CommitIfNonEmpty();
          DisposableUtil.DisposeAndNull(ref commandScope);
        }
      }
    }

    private ISequencePlayer sequencePlayer;
    public ISequencePlayer SequencePlayer
    {
      get
      {
        return sequencePlayer;
      }
      set
      {
        sequencePlayer = value;
      }
    }

    public ISequenceNode CreateTrackGroup(ISequenceNode under, IEnumerable<ITrack> tracks)
    {
      // A null parent means the group goes directly under the sequence root.
      if (under == null)
      {
        under = this;
      }

      var namedGroup = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZNamedGroup.class].entitytype");

      // The entity is always created under the sequence entity; only its node is placed under the
      // chosen parent.
      var newGroup = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance,
                                                                                      namedGroup,
                                                                                      "Group " + count++,
                                                                                      false) as RENNOTIX.Tools.Editor.Model.Entity;
      // On failure nothing is inserted, but the name counter has already advanced.
      if (newGroup == null)
      {
        return null;
      }

      var trackGroup = new NamedGroupWrapper(newGroup, null);
      // Only a debug assertion; release builds insert the group even if the parent rejects it.
      G2Debug.Assert(under.CanInsertNode(trackGroup));
      under.InsertNode(trackGroup, null);

      if (tracks != null)
      {
        // Each given track is moved into the new group in enumeration order.
        foreach (var item in tracks)
        {
          trackGroup.InsertNode(item, null);
        }
      }

      return trackGroup;
    }

    public void DeleteNodes(IEnumerable<ISequenceNode> nodes_)
    {
      // Materialized so the input is enumerated once for the check and once for the deletion.
      var nodes = nodes_.ToList();

      // Ensure we can delete these entities
      var entities = nodes.Cast<EntityWrapper>().Select(n => n.EntityInstance);
      // The whole set is validated first, so no deletion starts unless all entities may be
      // deleted.
      ConstraintResult result = DocumentActions.TryEnsureCanDeleteEntities(entities, null);
      if (!result.IsAllowed)
      {
        Dialog.ShowError(result.ErrorText);
        return;
      }

      foreach (ISequenceNode item in nodes)
      {
        // Each node is removed through its own parent, so nodes from different groups can be
        // mixed.
        item.Parent.DeleteChildNode(item);
      }
    }

    public void DeleteItems(IEnumerable<ITrackItem> items_)
    {
      var items = items_.ToList();

      // Ensure we can delete these entities
      var entities = items.Cast<ItemBase>().Select(i => i.EntityInstance);
      // Same all-or-nothing check as DeleteNodes; Cast throws if an item is not an ItemBase.
      ConstraintResult result = DocumentActions.TryEnsureCanDeleteEntities(entities, null);
      if (!result.IsAllowed)
      {
        Dialog.ShowError(result.ErrorText);
        return;
      }

      foreach (var item in items)
      {
        item.Track.DeleteItem(item);
      }
    }

    public override bool CanInsertNode(ISequenceNode node)
    {
      // The root accepts only track groups and render destination tracks.
      return node.IsTrackGroup || node is RenderDestinationTrackWrapper;
    }

    public double MaxPlayLength
    {
      get
      {
        return 10000;
      }
    }

    public override bool CanCreateNodesFromDrag(DragEventArgs e, ref string[] labels)
    {
      if (CanAcceptEntityCreateNodeSource(e, ref labels))
      {
        return true;
      }

      return false;
    }

    public override ISequenceNode[] CreateNodesFromDrag(DragEventArgs e)
    {
      return CreateNodesFromEntitySource(e);
    }

    public void EnablePreview(bool value)
    {
      mEngineService.SequenceEnablePreview(EntityInstance.ID, value);
      PreviewEnableChanged(value);
    }

    public bool IsPreviewing
    {
      get
      {
        return sequencePlayer != null ? sequencePlayer.IsPreviewing : false;
      }
    }

    void OnPlaymodeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
    {
      // On leaving play mode the current player state is pushed again, so the engine matches the
      // editor.
      if (currentPlayMode != EditorPlayMode.Playing)
      {
        EnablePreview(IsPreviewing);
      }
    }

    void UpdatePreviewState()
    {
      // Skipped while disconnected, without an entity, or before a player is attached.
      if (mEngineService.IsConnected && EntityInstance != null && sequencePlayer != null)
      {
        mEngineService.SequenceEnablePreview(EntityInstance.ID, sequencePlayer.IsPreviewing);
      }
    }

    void OnSceneResetComplete(IEngineController engine)
    {
      // Resets of engines that are not active controllers are ignored.
      if (!(engine is IActiveEngineController))
      {
        return;
      }

      UpdatePreviewState();
    }
    void OnSceneSynchronizedCompleted(IEngineController engine)
    {
      if (engine == mEngineService.ActiveEngine)
      {
        UpdatePreviewState();
      }
    }

    private VoidFunc tracksChanged;
    public event VoidFunc TracksChanged
    {
      add { tracksChanged += value; }
      remove { tracksChanged -= value; }
    }

    private EventHandler nodesChanged;
    public event EventHandler NodesChanged
    {
      add { nodesChanged += value; }
      remove { nodesChanged -= value; }
    }

    private ItemChangedHandler itemChanged;
    public event ItemChangedHandler ItemChanged
    {
      add { itemChanged += value; }
      remove { itemChanged -= value; }
    }
    public void RaiseItemChange(ITrackItem item)
    {
      if (itemChanged != null)
      {
        itemChanged(this, item);
      }
    }

    public bool RaiseBeginningChanges(string description)
    {
      // Returns false when no handler is subscribed; with several handlers, C# returns only the
      // last handler's result.
      return beginningChanges != null && beginningChanges(description);
    }
    public void RaiseEndedChanges()
    {
      if (endedChanges != null)
      {
        endedChanges();
      }
    }

    public RENNOTIX.Tools.Editor.Model.Entity GetSequenceOrigin()
    {
      // A null reference gives null; the cast throws if the property holds another type.
      var sequenceReference = (EntityReference)EntityInstance.GetPropertyValue(@"m_sequenceOrigin");

      if (sequenceReference == null)
      {
        return null;
      }

      var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
      return domService.CurrentScene.FindEntity(sequenceReference);
    }

    public void EnableAllTracksExcept(TrackBase track)
    {
      var nodes  = new List<ISequenceNode>(this.GetSubNodesRecursive());

      // Toggles all other tracks: if any other track is enabled, all others become disabled,
      // otherwise all become enabled. For example, with target A, B enabled and C disabled, B and
      // C end up disabled; A is never changed.
      bool anyAreActive = nodes.Where(item => item is TrackBase && item != track).Select(item=>item as TrackBase).Any(t=>t.Enabled);

      foreach (var item in nodes.Where(node => node is TrackBase && node != track).Cast<TrackBase>())
      {
        item.Enabled = !anyAreActive;
      }

    }

    public event BeginningChangesHandler BeginningChanges
    {
      add { beginningChanges += value; }
      remove { beginningChanges -= value; }
    }

    public event EndedChangesHandler EndedChanges
    {
      add { endedChanges += value; }
      remove { endedChanges -= value; }
    }

    [Flags]
    public enum CorrectLengthsOptions
    {
      None = 0,
      AlsoMoveNeighbours = 1 << 0,
    }

    public void CorrectLengths(CorrectLengthsOptions options)
    {
      // Attempts to adjust the lengths of all track items. When enabling AlsoMoveNeighbours,
      // the items that start at or after an item's previous end are moved by the change
      // in that item's length (effectively keeping their distance).
     

      var allItems = new List<ItemBase>();
      // Tracks reporting errors are skipped entirely, so their items are neither corrected, moved
      // nor counted in the new range.
      foreach (var track in this.GetSubNodesRecursive())
      {
        var trackBase = track as TrackBase;
        if (trackBase != null && !trackBase.HasErrors)
        {
          foreach (var item in trackBase.Items)
          {
            G2Debug.Assert(item is ItemBase, "All track items must inherit from ItemBase!");
            allItems.Add(item as ItemBase);
          }
        }
      }

      if (allItems.Any())
      {
        using (var commandScope = new CompositeCommandScope("Correct lengths and move neighbours on all tracks"))
        {
          // Sorted ascending by start; Math.Sign turns the double difference into the comparer's
          // int.
          allItems.Sort((itemA, itemB) => Math.Sign(itemA.Start - itemB.Start));
          for (int i = 0; i < allItems.Count; i++)
          {
            // Items without a resource length are not corrected but keep their place and can still
            // be moved by earlier items.
            var item = allItems[i] as ResourceWithLengthItemBase;

            if (item == null)
            {
              continue;
            }


            // The end is captured before correction so neighbours are found relative to the old
            // end.
            double prevEnd = item.End;
            double previousLength = item.Length;

            // A failed correction is only traced; the loop continues with whatever length
            // resulted.
            bool success = item.CorrectLength(true);
            if (!success)
            {
              TraceSink.TraceError("SequenceEditor", "CorrectLengthsAndMoveNeighbors was unable to correct the length on one of the track items");
            }

            var newLength = item.Length;
            var deltaLength = newLength - previousLength;
            if (options.HasFlag(CorrectLengthsOptions.AlsoMoveNeighbours))
            {
              // Only later items in sorted order move. Example: an item at 0..5 corrected to
              // length 7 gives delta 2, so a later item starting at 5 moves to 7 while one
              // starting at 3 stays.
              for (int j = i + 1; j < allItems.Count; j++)
              {
                if (allItems[j].Start >= prevEnd)
                {
                  allItems[j].Start += deltaLength;
                }
              }
            }
          }

          // Sequence offset and length was changed as well, to adjust for the moved and changed items.

          var startTime = allItems.First().Start;
          // Starts at 0 and takes the maximum end; startTime comes from the first sorted item,
          // which is never moved. Items at 2..5 and 6..9 give PlayStart 2 and PlayLength 7, both
          // then clamped by the setters.
          var endTime = 0d;
          foreach (var item in allItems)
          {
            endTime = Math.Max(endTime, item.End);
          }
          this.PlayStart = startTime;
          this.PlayLength = (endTime - startTime);

          // Commits item corrections, moves and the new start and length as one composite command.
          commandScope.CommitIfNonEmpty();

        }
      }
    }


    protected override void RaiseNodeChange()
    {
      // Copying the delegate first keeps a handler removed between the check and the call from
      // causing a null invocation; the event args are passed as null.
      EventHandler eventHandler = nodesChanged;

      if (eventHandler != null)
      {
        eventHandler(this, null);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        if (disposing)
        {
          // Must run before the service field is cleared, since EnablePreview calls the engine
          // service.
          EnablePreview(false);
          mEngineService.PlayModeChanged -= OnPlaymodeChanged;

          mEngineService.SceneResetComplete -= OnSceneResetComplete;
          mEngineService.SceneSynchronizedComplete -= OnSceneSynchronizedCompleted;
          mEngineService = null;
        }
      }

      // The base class is disposed even when this wrapper already was.
      base.Dispose(disposing);
    }

    internal MasterItemUtility MasterItemUtility
    {
      get
      {
        return this.masterItemUtility;
      }
    }

    private readonly MasterItemUtility masterItemUtility;

    internal IEnumerable<Items.ItemBase> GetAllItems()
    {
      // Lazily evaluated; unlike CorrectLengths, it includes items from tracks with errors, and
      // Cast throws if an item is not an ItemBase.
      return this.GetSubNodesRecursive().OfType<TrackBase>().SelectMany(node => node.Items.Cast<Items.ItemBase>());
    }
  }
}
