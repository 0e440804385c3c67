/*
 * Shows the selection sets of a SelectionSetManager as a two-level tree, with one node per set and
 * one child node per entity, and keeps that tree, the toolbar and the editor's scene selection in
 * step. Manager events either rebuild the tree or only repaint it. A change to the tree's
 * selection replaces the scene selection with the union of the selected entities. Toolbar buttons
 * and shortcut keys create, delete, fill and rename sets through the manager. The updatingTree
 * flag is set while the view changes the tree itself, so those changes are not sent back to the
 * scene selection.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Editor.SelectionSetServices
{
  public partial class SelectionSetView : DockWindow, IHasHelpTopics
  {
    /// <summary>
    /// Tree control that takes part in keyboard shortcut handling: Delete runs the same handler as
    /// the Delete button, and any other key is offered to the view's action group. Owner is set in
    /// the view's constructor and must be set before any key arrives.
    /// </summary>
    private sealed class SelectionSetViewTreeViewAdv : TreeViewAdv, IKeyboardShortcutScope
    {
      public SelectionSetView Owner { private get; set; }

      public bool HandleShortcutKey(Keys keys)
      {
        switch(keys)
        {
          // Built-in shortcuts.
          case Keys.Delete:
              Owner.tbtnDelete_Click(this, null);
            return true;
          default:
            return Owner.actions.HandleShortcut(keys);
        }
      }

      /// <summary>
      /// Repeat count and prior key state are ignored, so each auto-repeated key-down runs the
      /// shortcut again.
      /// </summary>
      public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
      {
        return HandleShortcutKey(keys);
      }

      /// <summary>
      /// Only key-down events are declared in SupportedEvents, so key-up never handles anything.
      /// </summary>
      public bool HandleShortcutKeyUp(Keys keys)
      {
        return false;
      }

      public KeyboardShortcutScopeEventType SupportedEvents
      {
        get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
      }
    }

    /// <summary>
    /// Top-level nodes are always set nodes and their children are entity nodes; FindNode and
    /// UpdateCollapsedStates depend on this shape.
    /// </summary>
    private readonly TreeModel model;
    private readonly SelectionSetManager selectionSetManager;
    private readonly IDOMService domService;

    private readonly ActionGroup actions;

    /// <summary>
    /// While this flag is set, tvaSets_SelectionChanged does nothing, so rebuilding the tree or
    /// deselecting nodes in code does not replace the scene selection.
    /// </summary>
    private readonly ScopeFlag updatingTree = new ScopeFlag();

    public SelectionSetView(SelectionSetManager selectionSetManager) : base()
    {
      domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

      InitializeComponent();
      // Must run after InitializeComponent, because the node controls are attached to tcName,
      // tcHidden, tcFrozen and ilStates, which that method creates.
      InitializeNodeControls();
      
      model = new TreeModel();
      tvaSets.Model = model;
      tvaSets.Owner = this;
      
      this.selectionSetManager = selectionSetManager;
      // The Dispose method of this class unsubscribes these three handlers again.
      selectionSetManager.SelectionSetsChanged += selectionSetManager_SelectionSetsChanged;
      selectionSetManager.SceneSelectionChanged += selectionSetManager_SceneSelectionChanged;
      selectionSetManager.SelectionSetCreated += selectionSetManager_SelectionSetCreated;

      // Fills the tree and sets the button states before the action group exists; neither method
      // uses the actions.
      UpdateNodes();
      UpdateButtons();

      ContextMenuStrip contextMenu = new ContextMenuStrip();

      // Build actions.
      actions = new ActionGroup("SelectionSetActions");
      // The context-menu group is a child of actions, so HandleShortcutKey can reach shortcuts for
      // the same commands through the actions group.
      ActionGroup sceneTreeActions = new ActionGroup("SelectionSetActions.ContextMenu", "", actions);
      sceneTreeActions.AddAction("Edit.ZoomGroup");
      sceneTreeActions.AddAction("Edit.FindReferencesGroup");
      sceneTreeActions.AddAction("Edit.HideGroup");
      sceneTreeActions.AddAction("Edit.FreezeGroup");
      sceneTreeActions.AddAction("File.SourceControlGroup");
      sceneTreeActions.AddAction("Edit.GraphViewGroup");
      // These two groups are added only when they are registered, whereas the groups above are
      // added without that check.
      sceneTreeActions.AddActionIfExists("SceneTree.Shortcuts");
      sceneTreeActions.AddActionIfExists("Edit.DebugGroup");

      sceneTreeActions.RegisterToolStrip(contextMenu);

      tvaSets.ContextMenuStrip = contextMenu;
      // The Opening handler cancels the menu when no tree node is selected.
      tvaSets.ContextMenuStrip.Opening += tvsSets_ContextMenuStripOpening;
    }

    public IEnumerable<HelpTopic> HelpTopics
    {
      get
      {
        // Help topics come from the editor's main entity selection, not from the nodes selected in
        // the tree.
        return HelpTopicUtils.GetHelpTopicsForEntities(SelectionManager.Instance.GetMainSelection<Entity>());
      }
    }

    /// <summary>
    /// The Name column draws an icon and an editable text for each row. The H and F columns draw
    /// clickable icons from ilStates, bound to the HiddenEntities and FrozenEntities properties of
    /// each node.
    /// </summary>
    private void InitializeNodeControls()
    {
      var nameIconControl = new NodeIcon();
      nameIconControl.ParentColumn = tcName;
      nameIconControl.DataPropertyName = "Icon";
      tvaSets.NodeControls.Add(nameIconControl);

      this.nodectlName = new NodeTextBox();
      this.nodectlName.ParentColumn = this.tcName;
      this.nodectlName.DataPropertyName = "Name";
      this.nodectlName.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
      this.nodectlName.IsEditEnabledValueNeeded += nodectlName_IsEditEnabledValueNeeded;
      this.nodectlName.LabelChanged += nodectlName_LabelChanged;
      // The Rename button is disabled while the editor is open and enabled again when it closes,
      // so the button cannot start a second edit.
      this.nodectlName.EditorShowing += nodectlName_EditorShowing;
      this.nodectlName.EditorHided += nodectlName_EditorHided;
      tvaSets.NodeControls.Add(nodectlName);

      this.tvaSets.NodeMouseDoubleClick += tvaSets_DoubleClick;

      var hiddenIconControl = new NodeClickableIcon("HiddenEntities", ilStates.Images, tcHidden);
      hiddenIconControl.OnMouseDown += nodectlHidden_OnMouseDown;
      tvaSets.NodeControls.Add(hiddenIconControl);

      var frozenIconControl = new NodeClickableIcon("FrozenEntities", ilStates.Images, tcFrozen);
      frozenIconControl.OnMouseDown += nodectlFrozen_OnMouseDown;
      tvaSets.NodeControls.Add(frozenIconControl);

    }

    private void tvsSets_ContextMenuStripOpening(object sender, CancelEventArgs cancelEventArgs)
    {
      // The context menu strip was the focus in the tree view control and the user hits
      // Shift+F10, hiding the menu strip is sufficient.
      if(tvaSets.SelectedNodes.IsNullOrEmpty())
      {
        cancelEventArgs.Cancel = true;
      }
    }

    private void tvaSets_DoubleClick(object sender, TreeNodeAdvMouseEventArgs treeNodeAdvMouseEventArgs)
    {
      // Zooms to the current scene selection; a click on a node has already replaced that
      // selection through tvaSets_SelectionChanged.
      domService.ZoomToSelected();
    }

    private void nodectlName_EditorShowing(object sender, CancelEventArgs e)
    {
      tbtnRenameSet.Enabled = false;
    }

    private void nodectlName_EditorHided(object sender, EventArgs e)
    {
      tbtnRenameSet.Enabled = true;
    }

    /// <summary>
    /// On a set row this flips the set's frozen flag and only repaints the tree. On an entity row
    /// it sends a frozen-state command for that single entity.
    /// </summary>
    private void nodectlFrozen_OnMouseDown(Node node, NodeControl control)
    {
      var snode = (SelectionSetNode)node;
      if(snode.IsSelectionSet)
      {
        snode.SelectionSet.IsFrozen = !snode.SelectionSet.IsFrozen;
        tvaSets.Invalidate();
      }
      else
      {
        CoreEntityCommands.SetEditorFrozenState(new[] { snode.Entity}, !snode.Entity.IsFrozen);
      }
    }

    /// <summary>
    /// Same toggle logic as nodectlFrozen_OnMouseDown, applied to the hidden state.
    /// </summary>
    private void nodectlHidden_OnMouseDown(Node node, NodeControl control)
    {
      var snode = (SelectionSetNode)node;
      if(snode.IsSelectionSet)
      {
        snode.SelectionSet.IsHidden = !snode.SelectionSet.IsHidden;
        tvaSets.Invalidate();
      }
      else
      {
        CoreEntityCommands.SetEditorHiddenState(new[] { snode.Entity }, !snode.Entity.IsHidden);
      }
    }

    /// <summary>
    /// A rename can move a set out of its sorted position, so the sets are sorted again and a
    /// structural update rebuilds the tree.
    /// </summary>
    private void nodectlName_LabelChanged(object sender, EventArgs e)
    {
      // We should renamed last.
      selectionSetManager.SortSelectionSetsByName();
      // Notify of structural changes because of the sort.
      selectionSetManager.Update(true);
    }

    /// <summary>
    /// Only set rows whose set allows renaming can be edited; entity rows never can.
    /// </summary>
    private void nodectlName_IsEditEnabledValueNeeded(object sender, NodeControlValueEventArgs e)
    {
      var node = (SelectionSetNode)(e.Node.Tag);
      e.Value = node.IsSelectionSet && node.SelectionSet.CanRename;
    }

    /// <summary>
    /// Searches only the top-level nodes, so it finds only set nodes; it returns null when the set
    /// has no node.
    /// </summary>
    private SelectionSetNode FindNode(ISelectionSet set)
    {
      return model.Nodes.Cast<SelectionSetNode>().FirstOrDefault(ssnode => ssnode.SelectionSet == set);
    }

    private TreeNodeAdv FindTreeNode(ISelectionSet set)
    {
      SelectionSetNode node = FindNode(set);
      if(node == null)
      {
        return null;
      }

      return tvaSets.FindNodeByTag(node);
    }

    // Update nodes based on selection sets's changes.
    private void selectionSetManager_SelectionSetsChanged(SelectionSetManager manager, bool structural)
    {
      // A structural change clears and refills the model. The flag keeps the cleared selection
      // from being pushed to the scene as an empty selection.
      using(updatingTree.Set())
      {
        if(structural)
        {
          UpdateNodes();
        }
        else
        {
          tvaSets.Refresh();
        }
      }
      UpdateButtons();
    }

    private void selectionSetManager_SelectionSetCreated(SelectionSetManager manager, ISelectionSet set)
    {
      // The node exists only if the tree was rebuilt before this event fired; otherwise nothing is
      // scrolled into view.
      var node = FindTreeNode(set);
      if(node != null)
      {
        tvaSets.EnsureVisible(node);
      }
    }

    private void selectionSetManager_SceneSelectionChanged(object sender, EventArgs e)
    {
      // Both live-set buttons need exactly one entity in the main selection.
      tbtnAddLiveFolder.Enabled = GetNewLiveEntity() != null;
      tbtnAddLiveType.Enabled = tbtnAddLiveFolder.Enabled;
    }

    private Image GetSetIcon(ISelectionSet set)
    {
      // Tests run in order: editable sets first, then live folder sets; any other set type, such
      // as an automated set, gets the black bullet.
      if(set is IEditableSelectionSet)
      {
        return icons.Images["set.png"];
      }
      else if(set is LiveFolderSelectionSet)
      {
        return icons.Images["folder.png"];
      }
      else
      {
        return icons.Images["bullet_black.png"];
      }
    }

    private Image GetEntityIcon(Entity entity)
    {
      // Every entity gets the same icon; the entity argument is not used.
      return icons.Images["bullet_white.png"];
    }

    /// <summary>
    /// Reapplies each set's stored IsCollapsed flag to its top-level tree node. This restores the
    /// expansion state after UpdateNodes discards all tree nodes.
    /// </summary>
    private void UpdateCollapsedStates()
    {
      tvaSets.BeginUpdate();
      foreach(var c in tvaSets.Root.Children)
      {
        var node = ((SelectionSetNode)c.Tag);
        G2Debug.Assert(node.IsSelectionSet);
        c.IsExpanded = !node.SelectionSet.IsCollapsed;
      }
      tvaSets.EndUpdate();
    }

    // Inefficient way to update nodes, fine for now.
    private void UpdateNodes()
    {
      // Rebuilds every node from the manager's sets, which loses the tree selection and expansion
      // state; the call to UpdateCollapsedStates afterwards restores the expansion.
      tvaSets.BeginUpdate();

      model.Nodes.Clear();

      foreach(var set in selectionSetManager.Sets)
      {
        SelectionSetNode setNode = new SelectionSetNode(set, GetSetIcon(set));
        foreach(var entity in set.Entities)
        {
          setNode.Nodes.Add(new SelectionSetNode(entity, GetEntityIcon(entity)));
        }
        model.Nodes.Add(setNode);
      }

      tvaSets.EndUpdate();

      UpdateCollapsedStates();
    }

    #region Selection

    /// <summary>
    /// If any set node is selected, every selected entity node is deselected. For example,
    /// selecting set A together with entity x in set B leaves only A selected.
    /// </summary>
    private void UpdateSelection()
    {
      using(updatingTree.Set())
      {
        var nodes = new List<TreeNodeAdv>(tvaSets.SelectedNodes);
        var nodeSets = nodes.Select(node => (SelectionSetNode)node.Tag).Where(n => n.IsSelectionSet);
        if(nodeSets.Any())
        {
          tvaSets.BeginUpdate();
          // Deselect any entity is a set is selected.
          foreach(var node in nodes)
          {
            var snode = ((SelectionSetNode)node.Tag);
            if(!snode.IsSelectionSet)
            {
              node.IsSelected = false;
            }
          }
          tvaSets.EndUpdate();
        }
      }

      UpdateButtons();
    }

    /// <summary>
    /// Builds the union of the entities of each selected set and each selected entity node; the
    /// dictionary keys remove duplicates. For example, set A holding e1 and e2 plus entity node e2
    /// gives e1 and e2, and that replaces the scene selection.
    /// </summary>
    private void UpdateSceneSelection()
    {
      List<TreeNodeAdv> nodes = new List<TreeNodeAdv>(tvaSets.SelectedNodes);

      var set = new Dictionary<Entity, bool>();

      // Do a unique set of all selected entities to remove duplicates.
      foreach(var node in nodes)
      {
        var snode = ((SelectionSetNode)node.Tag);

        if(snode.IsSelectionSet)
        {
          foreach(var e in snode.SelectionSet.Entities)
          {
            set[e] = true;
          }
        }
        else
        {
          if(!set.ContainsKey(snode.Entity))
          {
            set[snode.Entity] = true;
          }
        }
      }

      CoreEntityCommands.SelectEntities(set.Keys);
    }

    #endregion

    private List<SelectionSetNode> GetSelectedSetNodes()
    {
      // The result is turned into a list because callers use Count and First on it.
      return tvaSets.SelectedNodes.Select(node => (SelectionSetNode)node.Tag).Where(n => n.IsSelectionSet).ToList();
    }

    private IEnumerable<SelectionSetNode> GetSelectedEntityNodes()
    {
      return tvaSets.SelectedNodes.Select(node => (SelectionSetNode)node.Tag).Where(n => n.IsEntity);
    }

    // Update button enable status based on selection.
    private void UpdateButtons()
    {
      var setNodes = GetSelectedSetNodes();
      var entityNodes = GetSelectedEntityNodes();

      // Add is enabled when at least one set is selected and none of them is an automated or live
      // folder set. Delete is enabled for any selected set, or for an entity whose parent set is
      // editable. Rename needs exactly one selected set that allows renaming.
      tbtnAddToSet.Enabled = !setNodes.IsEmpty() &&
        setNodes.Select(node => node.SelectionSet).OfType<AutomatedSelectionSet>().IsEmpty() &&
        setNodes.Select(node => node.SelectionSet).OfType<LiveFolderSelectionSet>().IsEmpty();
      tbtnDelete.Enabled = !setNodes.IsEmpty() || !entityNodes.Where(node => ((SelectionSetNode)node.Parent).SelectionSet is IEditableSelectionSet).IsEmpty();
      tbtnRenameSet.Enabled = setNodes.Count == 1 && setNodes.First().SelectionSet.CanRename;

      tbtnAddLiveFolder.Enabled = GetNewLiveEntity() != null;
      tbtnAddLiveType.Enabled = tbtnAddLiveFolder.Enabled;
    }

    /// <summary>
    /// Returns the only entity of the main selection, or null when zero or several entities are
    /// selected.
    /// </summary>
    private static Entity GetNewLiveEntity()
    {
      if(!SelectionManager.Instance.GetMainSelection<Entity>().IsSingle())
      {
        return null;
      }
      return SelectionManager.Instance.GetMainSelection<Entity>().FirstOrDefault();
    }
    
    private void SelectionSetView_ParentChanged(object sender, EventArgs args)
    {
    }

    #region Actions

    private void tbtnAddSet_Click(object sender, EventArgs e)
    {
      // The new editable set takes its entities from the current main selection.
      var set = selectionSetManager.CreateEditableSelectionSet("Set", SelectionManager.Instance.GetMainSelection<Entity>());
      FocusNewSet(set);
    }

    /// <summary>
    /// Assumes the manager has already added a node for the new set, as the assert checks.
    /// Selecting only that node fires SelectionChanged, which replaces the scene selection with the
    /// set's entities.
    /// </summary>
    private void FocusNewSet(ISelectionSet newSet)
    {
      var node = FindTreeNode(newSet);
      G2Debug.Assert(node != null);
      tvaSets.EnsureVisible(node);
      tvaSets.ClearSelection();
      node.IsSelected = true;
      tvaSets.Focus();
    }

    private void tbtnAddLiveFolder_Click(object sender, EventArgs e)
    {
      var entity = GetNewLiveEntity();
      if(entity != null)
      {
        FocusNewSet(selectionSetManager.CreateLiveFolder(entity));
      }
    }

    private void tbtnAddLiveType_Click(object sender, EventArgs e)
    {
      var entity = GetNewLiveEntity();
      if(entity != null)
      {
        // The automated set is keyed by the first type found in the entity's TypeResource.
        ResourceID type = AspectUtil.GetFirstType(entity.TypeResource);
        var set = selectionSetManager.CreateAutomatedSelectionSet(type);
        FocusNewSet(set);
      }
    }

    /// <summary>
    /// Deletes every selected set in a single call; selected entity nodes are ignored.
    /// </summary>
    private void DeleteSet()
    {
      var setNodes = GetSelectedSetNodes();
      var sets = setNodes.Select(node => node.SelectionSet);

      selectionSetManager.DeleteSets(sets);
    }

    /// <summary>
    /// Groups adjacent selected entities of the same editable set into one Remove call and skips
    /// entities of sets that are not editable. For example, entity nodes from sets A, A, B, A give
    /// Remove(A, two entities), then Remove(B, one), then Remove(A, one).
    /// </summary>
    private void RemoveFromSet()
    {
      var entityNodes = GetSelectedEntityNodes();
      bool removed = false;

      IEditableSelectionSet lastSet = null;
      var removedEntities = new List<Entity>();

      foreach(var entityNode in entityNodes)
      {
        var set = ((SelectionSetNode)entityNode.Parent).SelectionSet;
        if(set is IEditableSelectionSet)
        {
          var editableSet = set as IEditableSelectionSet;
          if(editableSet != lastSet)
          {
            // Remove batch.
            if(removedEntities.Count > 0)
            {
              lastSet.Remove(removedEntities);
            }

            // Switch to the new set.
            lastSet = editableSet;
            removedEntities.Clear();
          }
          removedEntities.Add(entityNode.Entity);
          removed = true;
        }
      }

      // Remove last batch.
      if(removedEntities.Count > 0)
      {
        lastSet.Remove(removedEntities);
      }

      if(removed)
      {
        // After all removals, one structural update rebuilds the tree and informs the other
        // listeners.
        selectionSetManager.Update(true);
      }
    }

    private void tbtnAddToSet_Click(object sender, EventArgs e)
    {
      bool added = false;
      // Adds the main selection to each selected editable set; the update runs only if at least
      // one Add returned true.
      foreach(var snode in GetSelectedSetNodes())
      {
        var set = snode.SelectionSet as IEditableSelectionSet;
        if(set != null && set.Add(SelectionManager.Instance.GetMainSelection<Entity>()))
        {
          added = true;
        }
      }
      if(added)
      {
        // Tell other tree listeners that the tree changed.
        selectionSetManager.Update(true);
      }
    }

    private void tbtnRenameSet_Click(object sender, EventArgs e)
    {
      // Opens the name editor; only rows allowed by nodectlName_IsEditEnabledValueNeeded can be
      // edited.
      nodectlName.BeginEdit();
    }

    private void tvaSets_SelectionChanged(object sender, EventArgs e)
    {
      // Programmatic changes, made while updatingTree is set, are skipped.
      if(!updatingTree)
      {
        UpdateSelection();
        UpdateSceneSelection();
      }
    }

    private void tbtnDelete_Click(object sender, EventArgs e)
    {
      // Sets take priority: if any set is selected, the selected entity nodes are not removed.
      if(GetSelectedSetNodes().Count > 0)
      {
        DeleteSet();
      }
      else
      {
        RemoveFromSet();
      }
    }

    #endregion

    /// <summary>
    /// Stores the collapsed state on the set, so UpdateCollapsedStates can restore it after the
    /// tree is rebuilt; a non-structural update only repaints.
    /// </summary>
    private void tvaSets_Collapsed(object sender, TreeViewAdvEventArgs e)
    {
      SelectionSetNode snode = (SelectionSetNode)e.Node.Tag;
      if(snode != null && snode.IsSelectionSet)
      {
        snode.SelectionSet.IsCollapsed = true;
        // The model hasn't changed, but its visible UI state has.
        selectionSetManager.Update(false);
      }
    }

    /// <summary>
    /// Mirrors tvaSets_Collapsed and marks the set as expanded.
    /// </summary>
    private void tvaSets_Expanded(object sender, TreeViewAdvEventArgs e)
    {
      SelectionSetNode snode = (SelectionSetNode)e.Node.Tag;
      if(snode != null && snode.IsSelectionSet)
      {
        snode.SelectionSet.IsCollapsed = false;
        // The model hasn't changed, but its visible UI state has.
        selectionSetManager.Update(false);
      }
    }
  }
}
