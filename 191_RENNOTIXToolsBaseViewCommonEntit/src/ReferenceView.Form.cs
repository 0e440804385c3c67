/*
 * Shows a non-modal editor for one entity-reference property of one or more selected entities,
 * with a filtered tree of the scene on the left and the current reference list on the right. The
 * static Edit entry point collects each entity's current references, reuses an already open window
 * for the same entities and property, or builds a new one whose constructor registers it in the
 * static view tables, builds the tree and places the window. While open, the form listens to
 * scene, selection, constraint and document events, patching the tree incrementally or closing
 * itself when the edited property stops making sense. Every list change goes through the
 * ReferenceCollection, and UpdateButtonStates re-derives all button enablement afterwards. On
 * close it saves its bounds per slot index, unsubscribes and frees its slot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    public sealed partial class ReferenceView : Form
    {
        /// <summary>
        /// Maps the identity of an edit (entity IDs plus property name) to the open window, so Edit
        /// activates an existing window instead of opening a second one for the same request.
        /// </summary>
        private static readonly Dictionary<ReferenceViewInfo, ReferenceView> openViews = new Dictionary<ReferenceViewInfo, ReferenceView>();
        /// <summary>
        /// Slot table of open windows; a closed window leaves a null slot that the next new window
        /// reuses, so slot indexes stay stable and line up with boundsInfos.
        /// </summary>
        private static readonly List<ReferenceView> views = new List<ReferenceView>();
        /// <summary>
        /// Remembered window bounds and splitter positions, indexed by the same slot index as views
        /// and persisted in user settings.
        /// </summary>
        private static readonly List<BoundsInfo> boundsInfos = new List<BoundsInfo>();
        /// <summary>
        /// Set only while a Move hierarchy change is handled, so RemoveNodes drops tree nodes
        /// without also removing the moved entities' references.
        /// </summary>
        private readonly ScopeFlag movingEntities = new ScopeFlag();
        private readonly IEnumerable<Entity> referringEntities;
        private readonly string propertyName;
        /// <summary>
        /// Unsorted backing model; BuildTree wraps it in a SortedTreeModel, and incremental updates
        /// edit this model directly.
        /// </summary>
        private readonly TreeModel sceneModel = new TreeModel();
        private readonly ReferenceCollection propertyValueCollection;
        /// <summary>
        /// Set to null by DetachEvents, after which BuildTree does nothing and Rebuild treats the
        /// view as read-only.
        /// </summary>
        private Scene scene;
        private bool readOnlyMode;
        private readonly ReferenceNodeBackgroundControl referenceNodeBackgroundControl;
        private readonly IPanelService panelService;
        /// <summary>
        /// True once the user changed the list in this session; it enables Cancel and is cleared
        /// when read-only mode flips.
        /// </summary>
        private bool valueChanged;
        private ReferenceViewInfo viewInfo;
        /// <summary>
        /// Slot in views and boundsInfos; shown one-based in the title.
        /// </summary>
        private int viewIndex;

        /// <summary>
        /// The dictionary must hold at least one entity, since the scene is taken from the first
        /// key and First throws on an empty sequence.
        /// </summary>
        private ReferenceView( ReferenceViewInfo viewInfo, Dictionary<Entity, List<EntityReference>> entityPropertyDictionary, string propertyName )
        {
            // Controls must exist before anything below touches treeView, arrayListView or
            // splitContainer1.
            InitializeComponent();
            Disposed += ReferenceArrayView_Disposed;

            this.viewInfo = viewInfo;

            panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();

            // The node control receives this view so the tree rows can be drawn against this
            // view's state.
            treeView.NodeControls.Add( new ReferenceNodeControl( this, treeView.Font ) );
            referenceNodeBackgroundControl = new ReferenceNodeBackgroundControl();
            treeView.RowBackgroundControl = referenceNodeBackgroundControl;

            // Copied to a list once so later First and Count calls see a fixed set of entities.
            referringEntities = entityPropertyDictionary.Keys.ToList();
            scene = referringEntities.First().Scene;
            this.propertyName = propertyName;

            // The collection is handed the list view and manages its items itself; the form only
            // calls into it and reacts to its boolean results.
            propertyValueCollection = new ReferenceCollection( scene, propertyName, referringEntities, entityPropertyDictionary, arrayListView );

            // Load all last open bounds infos.
            if ( boundsInfos.Count == 0 )
                LoadBoundsInfos();

            // Must run before Rebuild and CalculateInitialBounds, because the title and the
            // remembered bounds both depend on viewIndex.
            AddToViews();

            Rebuild();

            CalculateInitialBounds();

            // Column width and unique-constraint state are set only once the window has its final
            // bounds and tree.
            propertyValueCollection.FitArrayListViewColumnToView();
            propertyValueCollection.UpdateUniqueConstraint();
        }

        /// <summary>
        /// The background control is created in code rather than added to the designer's components
        /// container, so it is disposed here when the form is disposed.
        /// </summary>
        private void ReferenceArrayView_Disposed( object sender, EventArgs e )
        {
            if ( referenceNodeBackgroundControl != null )
                referenceNodeBackgroundControl.Dispose();
        }

        /// <summary>
        /// Runs only while the static list is empty, so the stored settings are read at most once
        /// unless nothing had been saved.
        /// </summary>
        private static void LoadBoundsInfos()
        {
            var settingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

            List<BoundsInfo> boundsInfoSettings;
            // Absent or unreadable settings leave the list empty, and windows then fall back to
            // staggered placement.
            if ( settingsService.UserSettings.TryGetSetting( "ReferenceArrayView.BoundsInfos", out boundsInfoSettings ) )
            {
                boundsInfos.AddRange( boundsInfoSettings );
            }
        }

        /// <summary>
        /// Stores the whole shared list, so closing one window also saves the latest entries of any
        /// other window that closed earlier.
        /// </summary>
        private static void SaveBoundsInfos()
        {
            var settingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            settingsService.UserSettings.SetUserSetting( "ReferenceArrayView.BoundsInfos", boundsInfos );
        }

        /// <summary>
        /// Registering in openViews throws if the same viewInfo is already open; Edit guards
        /// against that by checking openViews first.
        /// </summary>
        private void AddToViews()
        {
            openViews.Add( viewInfo, this );

            // Reuses the lowest free slot: with slots [A, null, C], a new window takes index 1 and
            // so inherits the bounds last saved for slot 1.
            for ( int i = 0; i < views.Count; ++i )
            {
                if ( views[i] == null )
                {
                    viewIndex = i;
                    views[i] = this;
                    return;
                }
            }

            // No free slot, so the window appends and takes the next index.
            viewIndex = views.Count;
            views.Add( this );
        }

        /// <summary>
        /// Uses the saved bounds for this slot when one exists; otherwise offsets from the last
        /// slot's window and records a new entry so OnClosed can overwrite boundsInfos[viewIndex].
        /// </summary>
        private void CalculateInitialBounds()
        {
            if ( viewIndex < boundsInfos.Count )
            {
                // Uses the previously used window locations and divider placements.
                Bounds = boundsInfos[viewIndex].Bounds;
                splitContainer1.SplitterDistance = boundsInfos[viewIndex].SplitterDistance;
            }
            else
            {
                // Staggers the location of each window editor by 20 pixels both horizontally and vertically.
                if ( views.Count > 0 )
                {
                    // Takes the bounds of whichever window holds the last slot; for example a last
                    // window at (100, 100, 600, 400) yields (120, 120, 600, 400).
                    var viewRect = views[views.Count - 1].Bounds;
                    viewRect.Offset( 20, 20 );
                    Bounds = viewRect;
                }
                // Appending keeps boundsInfos.Count equal to at least viewIndex + 1 for a newly
                // appended slot.
                boundsInfos.Add( GetBoundsInfo() );
            }
        }

        private BoundsInfo GetBoundsInfo()
        {
            return new BoundsInfo {Bounds = Bounds, SplitterDistance = splitContainer1.SplitterDistance};
        }

        /// <summary>
        /// For example, entity "Door", property "Targets", slot 0 and two referring entities give
        /// "Door.Targets - Reference View [1] - Multiple selected".
        /// </summary>
        private void UpdateTitle()
        {
            var entity = referringEntities.First();

            Text = $"{entity.Name}.{propertyName} - Reference View [{viewIndex + 1}]{( referringEntities.Count() > 1 ? " - Multiple selected" : "" )}";
        }

        /// <summary>
        /// Events are attached before Show so no scene change between showing and subscribing is
        /// missed; owning the window by the main form keeps it above it without being topmost.
        /// </summary>
        private void Open()
        {
            Owner = panelService.MainForm;
            TopMost = false;
            ShowInTaskbar = false;
            AttachEvents();
            Show( panelService.MainForm );
        }

        /// <summary>
        /// Every subscription here must be mirrored in DetachEvents; the static constraint event in
        /// particular would otherwise keep this closed form alive and keep calling Rebuild on it.
        /// </summary>
        private void AttachEvents()
        {
            ConstraintResult.DisableSoftConstraintsChanged += constraintResult_DisableSoftConstraintsChanged;

            if ( scene != null )
            {
                scene.ActiveBrickChanged += scene_ActiveBrickChanged;
                scene.HierarchyChanged += scene_HierarchyChanged;
                scene.ExposedEntitiesChanged += scene_ExposedEntitiesChanged;
                scene.ExposedEntityAdded += scene_ExposedEntityAdded;
                scene.ExposedEntityRemoved += scene_ExposedEntityRemoved;
                scene.EntityRenamed += scene_EntityRenamed;
                scene.EntityReferenceChanged += scene_EntityReferenceChanged;
                scene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
                scene.PropertyAliasRemoved += scene_PropertyAliasRemoved;
                SelectionManager.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;

                // CheckOutHandler checks out on beginning any editing, so we don't need to take care of it here.
                scene.PropertyChanged += scene_PropertyChanged;
            }

            // Subscribed even when scene is null, so a document switch always closes the window.
            IDOMService domSvc = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domSvc.CurrentDocumentChanged += domSvc_CurrentDocumentChanged;
        }

        /// <summary>
        /// Clearing scene afterwards makes any later Rebuild treat the view as read-only and skip
        /// tree building.
        /// </summary>
        private void DetachEvents()
        {
            ConstraintResult.DisableSoftConstraintsChanged -= constraintResult_DisableSoftConstraintsChanged;

            if ( scene != null )
            {
                scene.ActiveBrickChanged -= scene_ActiveBrickChanged;
                scene.HierarchyChanged -= scene_HierarchyChanged;
                scene.ExposedEntitiesChanged -= scene_ExposedEntitiesChanged;
                scene.ExposedEntityAdded -= scene_ExposedEntityAdded;
                scene.ExposedEntityRemoved -= scene_ExposedEntityRemoved;
                scene.EntityRenamed -= scene_EntityRenamed;
                scene.EntityReferenceChanged -= scene_EntityReferenceChanged;
                scene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
                scene.PropertyAliasRemoved -= scene_PropertyAliasRemoved;
                SelectionManager.Instance.GetMainSelectionContext().SelectionChanged -= OnSelectionChanged;
                scene.PropertyChanged -= scene_PropertyChanged;
                scene = null;
            }

            IDOMService domSvc = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domSvc.CurrentDocumentChanged -= domSvc_CurrentDocumentChanged;
        }

        /// <summary>
        /// A different current document invalidates the scene this window edits, so the window
        /// simply closes.
        /// </summary>
        private void domSvc_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            Close();
        }

        /// <summary>
        /// Ignores selection changes that do not involve entities, since only entity selection
        /// affects the scene-selection buttons.
        /// </summary>
        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            if ( !changedSelectionTypes.Contains( typeof ( Entity ) ) )
                return;

            UpdateButtonStates();
        }

        /// <summary>
        /// Reachability from the active brick decides which entities appear in the tree, so the
        /// whole tree is rebuilt.
        /// </summary>
        private void scene_ActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
        {
            Rebuild();
        }

        /// <summary>
        /// Soft-constraint changes can alter which entities are valid targets, so node validity is
        /// recomputed by a full rebuild.
        /// </summary>
        private void constraintResult_DisableSoftConstraintsChanged(bool disabled)
        {
            Rebuild();
        }

        /// <summary>
        /// Read-only is derived first because UpdateButtonStates depends on it; the model is
        /// cleared before BuildTree so nodes are not duplicated.
        /// </summary>
        private void Rebuild()
        {
            readOnlyMode = scene == null || propertyValueCollection.IsReadOnly;

            UpdateTitle();
            sceneModel.Nodes.Clear();
            BuildTree();
            UpdateButtonStates();
        }

        /// <summary>
        /// Only changes to this property on one of the edited entities matter; changes the
        /// collection itself is writing are skipped to avoid reacting to its own updates.
        /// </summary>
        private void scene_EntityReferenceChanged( Entity entity, string changedPropertyName, object previousValue )
        {
            if ( changedPropertyName != propertyName || !propertyValueCollection.Contains( entity ) )
            {
                return;
            }
            if ( propertyValueCollection.UpdatingValue )
                return;

            var newReferences = ReferenceCollection.CopyEntityPropertyReferences( entity, propertyName );
            // With one entity, the external change is adopted into the list; with several, the
            // shared list can no longer be kept in sync unless the collection accepts the new
            // list, otherwise the window closes.
            if ( propertyValueCollection.NumberOfEntities == 1 )
            {
                propertyValueCollection.ReplaceReferences( entity, newReferences );
            }
            else
            {
                if ( !propertyValueCollection.IsValidForUpdatedReferenceList( entity, newReferences ) )
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// The node text and the list view labels both follow the new name; the title changes only
        /// when the renamed entity is one of the edited entities.
        /// </summary>
        private void scene_EntityRenamed( Entity entity, string name, string oldName )
        {
            var node = FindNode( entity );
            if ( node != null )
                node.Text = name;
            propertyValueCollection.UpdateList();
            if ( propertyValueCollection.Contains( entity ) )
                UpdateTitle();
        }

        /// <summary>
        /// Recomputes read-only mode only on an actual flip, and clears valueChanged so Cancel is
        /// disabled after the switch.
        /// </summary>
        private void scene_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "IsReadOnly" )
            {
                var newReadOnlyMode = scene == null || propertyValueCollection.IsReadOnly;
                if ( newReadOnlyMode != readOnlyMode )
                {
                    readOnlyMode = newReadOnlyMode;
                    valueChanged = false;
                    UpdateTitle();
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// The node is removed through its own parent collection, which holds it under the
        /// composite entity's node.
        /// </summary>
        private void scene_ExposedEntityRemoved( Entity compositeEntity, string sExposingName )
        {
            // There will be at most one node in the scene corresponding to this exposed entity, but don't depend on this.
            var node = FindNode( compositeEntity, sExposingName );
            if ( node != null )
                node.Parent.Nodes.Remove( node );
            propertyValueCollection.UpdateList();
        }

        /// <summary>
        /// Nothing happens when the composite entity is not shown; exposed-entity nodes go first
        /// among a node's children, so the new one is inserted at index 0.
        /// </summary>
        private void scene_ExposedEntityAdded( Entity compositeEntity, string sExposingName )
        {
            var compositeNode = FindNode( compositeEntity );
            if ( compositeNode == null )
                return;
            ExposedEntityInfo exposedEntityInfo = compositeEntity.GetExposedEntityInfo( sExposingName );
            compositeNode.Nodes.Insert( 0, CreateExposedEntityNode( compositeEntity, exposedEntityInfo ) );
        }

        /// <summary>
        /// Rebuilding all exposed nodes of the composite is simpler than diffing the old and new
        /// exposing names.
        /// </summary>
        private void scene_ExposedEntitiesChanged( Entity compositeEntity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues )
        {
            var compositeNode = FindNode( compositeEntity );
            if ( compositeNode == null )
                return;

            // Remove all exposed entities and then readd them again
            RemoveExposedEntities( compositeNode );
            // Note that exposedEntityInfos is updated here already.
            AddExposedEntities( compositeEntity, compositeNode.Nodes );

            propertyValueCollection.UpdateList();
        }

        /// <summary>
        /// The entity list is materialized once because RemoveNodes and AddNewNodes each enumerate
        /// it.
        /// </summary>
        private void scene_HierarchyChanged( EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities )
        {
            var entityList = entities.ToList();
            switch ( changeType )
            {
                case EntitySceneData.HierarchyChangeType.Add:
                    AddNewNodes( newParent, entityList );
                    break;
                case EntitySceneData.HierarchyChangeType.Remove:
                    // Removing an ancestor of any edited entity removes the entity being edited,
                    // so the window closes instead of updating.
                    if ( propertyValueCollection.AreEntityAncestors( entityList ) )
                    {
                        Close();
                        return;
                    }
                    RemoveNodes( oldParent, entityList );
                    break;
                case EntitySceneData.HierarchyChangeType.Move:
                    // Inside this scope RemoveNodes keeps the references of the moved entities, so
                    // a move only relocates nodes in the tree.
                    using ( movingEntities.Set() )
                    {
                        RemoveNodes( oldParent, entityList );
                        AddNewNodes( newParent, entityList );
                    }
                    break;
            }

            propertyValueCollection.UpdateList();
        }

        /// <summary>
        /// Only interface changes of the edited entities are considered.
        /// </summary>
        private void scene_EntityInterfaceChanged( Entity entity )
        {
            if ( !propertyValueCollection.Contains( entity ) )
                return;
            if ( !propertyValueCollection.IsPropertyValid() )
            {
                // Valid properties can actually become invalid e.g. due to the retargeting of a virtual interface generic instance property.
                Close();
                return;
            }
            // Remove unused or add new nodes as soon as parts are dropped into the virtual socket holders.
            propertyValueCollection.UpdateUniqueConstraint();
        }

        /// <summary>
        /// Removing an alias of the edited property on an edited entity invalidates the edit, so
        /// the window closes.
        /// </summary>
        private void scene_PropertyAliasRemoved( Entity aliasEntity, string aliasName, PropertyReference propertyReference, object propertyValue )
        {
            if ( propertyValueCollection.Contains( aliasEntity ) && aliasName == propertyName )
                Close();
        }

        /// <summary>
        /// Pushes the entity and each ancestor, then walks down from the root through the model;
        /// for C under B under A, it matches A in the top nodes, then B under A, then C under B.
        /// </summary>
        private ReferenceNode FindNode( Entity entity )
        {
            // Build a stack to find the path to this entity.
            var stack = new Stack<Entity>();
            while ( entity != null )
            {
                stack.Push( entity );
                entity = entity.Parent;
            }

            ICollection<Node> parent = sceneModel.Nodes;
            ReferenceNode node = null;
            while ( stack.Count > 0 && parent != null )
            {
                entity = stack.Pop();
                node = FindChildEntityNode( parent, entity );
                // A missing node at any level stops the walk with parent null.
                parent = node == null ? null : node.Nodes;
            }
            // Returns a node only when the entire chain was matched; a partial match, where the
            // stack still holds entities, yields null.
            return ( node != null ) && ( stack.Count == 0 ) ? node : null;
        }

        /// <summary>
        /// Finds the exposed-entity child of the entity's node, matched by both the entity ID and
        /// the exposing name.
        /// </summary>
        private ReferenceNode FindNode( Entity entity, string exposedEntityName )
        {
            var node = FindNode( entity );
            if ( node != null )
            {
                var subNodes = from subNode in node.Nodes.OfType<ReferenceNode>()
                               select new {subNode, entRef = subNode.EntityReference};
                return ( from a in subNodes
                         where a.entRef.entityID == entity.ID && a.entRef.exposedEntity == exposedEntityName
                         select a.subNode ).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Matches by entity ID only and returns the first match, or null.
        /// </summary>
        private static ReferenceNode FindChildEntityNode( IEnumerable<Node> nodes, Entity entity )
        {
            EntityReference entRef = entity.Ref;
            return ( from a in nodes.OfType<ReferenceNode>().Select( snode => new {snode, nodeRef = snode.EntityReference} )
                     where a.nodeRef.entityID == entRef.entityID
                     select a.snode ).FirstOrDefault();
        }

        /// <summary>
        /// The inner block scopes node lookup; entityList is materialized once so the reference
        /// removal below sees the same entities.
        /// </summary>
        private void RemoveNodes( Entity parent, IEnumerable<Entity> entities )
        {
            IList<Entity> entityList;
            {
                ReferenceNode node = FindNode( parent );
                entityList = entities as IList<Entity> ?? entities.ToList();
                if ( node != null )
                {
                    foreach ( ReferenceNode childNode in entityList.Select( entity => FindChildEntityNode( node.Nodes, entity ) )
                                                                   .Where( x => x != null ) )
                    {
                        // Only remove reference nodes, property references are now active on exposed entity nodes
                        node.Nodes.Remove( childNode );
                    }
                }
            }

            // During a move the references stay, because the same entities are re-added right
            // after.
            if ( movingEntities.IsSet )
                return;
            propertyValueCollection.RemoveReferences( entityList );
        }

        /// <summary>
        /// If the new parent is not shown, its missing ancestors are created first so the new
        /// children have somewhere to go.
        /// </summary>
        private void AddNewNodes( Entity parent, IEnumerable<Entity> entities )
        {
            ReferenceNode parentNode = FindNode( parent );
            if ( parentNode == null )
            {
                // The new parent node is not visible so create its parents
                var tobeCreatedEntities = new List<Entity>();
                Entity p = parent;
                // Collects ancestors outermost-first, stopping when an ancestor already has a node
                // or when the next step would reach the scene.
                do
                {
                    tobeCreatedEntities.Insert( 0, p );
                    p = p.Parent;
                    parentNode = FindNode( p );
                } while ( parentNode == null && p.Parent != scene );

                // Without an existing ancestor node, the created chain starts at the top of the
                // model.
                ICollection<Node> parentChildNodes = sceneModel.Nodes;
                if ( parentNode != null )
                    parentChildNodes = parentNode.Nodes;
                // Only ancestors reachable from the active brick get nodes; each created node
                // becomes the container for the next one.
                foreach ( Entity e in tobeCreatedEntities.Where( BrickFileConstraints.IsReachableFromActiveBrick ) )
                {
                    ReferenceNode node = CreateEntityNode( e );
                    AddExposedEntities( e, (IList<Node>)parentChildNodes );

                    parentChildNodes.Add( node );
                    parentChildNodes = node.Nodes;
                    parentNode = node;
                }
            }

            // This list receives reference-source nodes from AddEntitiesRecursive but is not used
            // further here.
            var sceneTreeNodes = new List<ReferenceNode>();
            foreach ( Entity child in entities )
                AddEntitiesRecursive( child, parentNode.Nodes, sceneTreeNodes );
            
            propertyValueCollection.UpdateList();
        }

        /// <summary>
        /// Adds every valid selected tree node whose reference the collection accepts; the state
        /// update runs once, only if at least one reference was added.
        /// </summary>
        private void buttonAdd_Click( object sender, EventArgs e )
        {
            bool listChanged = false;
            foreach ( var node in treeView.SelectedNodes.Select( x => x.Tag ).OfType<ReferenceNode>().Where( x => x.IsValid ) )
            {
                var entityReference = node.EntityReference;
                if ( propertyValueCollection.AddReference( entityReference ) )
                {
                    listChanged = true;
                    node.Update();
                }
            }
            if ( listChanged )
            {
                valueChanged = true;
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// The collection moves the selected list items and reports whether anything moved.
        /// </summary>
        private void OnMoveUp( object sender, EventArgs e )
        {
            if ( propertyValueCollection.MoveUp() )
            {
                valueChanged = true;
                UpdateButtonStates();
            }
        }

        private void OnMoveDown( object sender, EventArgs e )
        {
            if ( propertyValueCollection.MoveDown() )
            {
                valueChanged = true;
                UpdateButtonStates();
            }
        }

        private void arrayListView_SelectedIndexChanged( object sender, EventArgs e )
        {
            OnListSelectionChange();
        }

        private void arrayListView_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e )
        {
            OnListSelectionChange();
        }

        /// <summary>
        /// Both list-view selection events route here, since Move and Remove depend on whether any
        /// list item is selected.
        /// </summary>
        private void OnListSelectionChange()
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// A full tree update lets tree rows reflect references that are no longer in the list.
        /// </summary>
        private void buttonRemove_Click( object sender, EventArgs e )
        {
            if ( propertyValueCollection.RemoveSelectedReferences() )
            {
                valueChanged = true;
                treeView.FullUpdate();
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// A false result means nothing was removed, which is reported to the user.
        /// </summary>
        private void removeDuplicatesButton_Click( object sender, EventArgs e )
        {
            if ( propertyValueCollection.RemoveDuplicates() )
            {
                valueChanged = true;
                treeView.FullUpdate();
                UpdateButtonStates();
            }
            else
            {
                Dialog.ShowInformation( this, "No duplicates found." );
            }
        }

        /// <summary>
        /// Unlike the other removals, the tree and buttons are refreshed even when nothing was
        /// removed.
        /// </summary>
        private void buttonRemoveAll_Click( object sender, EventArgs e )
        {
            if ( propertyValueCollection.RemoveAllReferences() )
                valueChanged = true;
            treeView.FullUpdate();
            UpdateButtonStates();
        }

        /// <summary>
        /// Only selected entities that the collection validates are offered; a false result means
        /// none of them was added.
        /// </summary>
        private void btnAddSceneSelection_Click( object sender, EventArgs e )
        {
            if ( propertyValueCollection.AddReferences( SelectionManager.Instance.GetMainSelection<Entity>().Where( propertyValueCollection.ValidateEntity ).Select( x => x.Ref ) ) )
            {
                valueChanged = true;
                UpdateButtonStates();
            }
            else
            {
                Dialog.ShowInformation( this, "Nothing could be added." );
            }
        }

        /// <summary>
        /// Removes the references of all selected entities from the list; a false result means none
        /// was in the list.
        /// </summary>
        private void btnRemoveSceneSelection_Click( object sender, EventArgs e )
        {
            if ( propertyValueCollection.RemoveReferences( SelectionManager.Instance.GetMainSelection<Entity>().Select( x => x.Ref ) ) )
            {
                valueChanged = true;
                UpdateButtonStates();
            }
            else
            {
                Dialog.ShowInformation( this, "Nothing could be removed." );
            }
        }

        /// <summary>
        /// Every button's enablement is recomputed from scratch, so this is the single place to
        /// change those rules; read-only mode disables all editing buttons.
        /// </summary>
        private void UpdateButtonStates()
        {
            btnCancel.Enabled = !readOnlyMode && valueChanged;

            bool listSelected = !readOnlyMode && arrayListView.SelectedItems.Count > 0;
            buttonMoveUp.Enabled = listSelected;
            buttonMoveDown.Enabled = listSelected;
            buttonRemove.Enabled = listSelected;

            buttonRemoveAll.Enabled = !readOnlyMode && propertyValueCollection.HasReferences;
            // A single-reference property that already holds a value cannot take another, so both
            // add buttons are off.
            if ( readOnlyMode || ( propertyValueCollection.IsSingleReference && propertyValueCollection.HasReferences ) )
            {
                buttonAdd.Enabled = false;
                btnAddSceneSelection.Enabled = false;
            }
            else
            {
                // Add is enabled only if at least one selected tree node could actually be added.
                buttonAdd.Enabled =
                    treeView.SelectedNodes.Count > 0 && treeView.SelectedNodes.Select( node => (ReferenceNode)node.Tag ).Any( CanBeAdded );

                // Add Scene Selection is enabled only if some valid selected entity's reference
                // could still be added.
                var references =
                    from entity in SelectionManager.Instance.GetMainSelection<Entity>().Where( propertyValueCollection.ValidateEntity )
                    select entity.Ref into entityReference
                    where propertyValueCollection.CanBeAdded( entityReference )
                    select entityReference;
                btnAddSceneSelection.Enabled = references.Any();
            }
            removeDuplicatesButton.Enabled = !readOnlyMode && propertyValueCollection.HasDuplicates;
            if ( readOnlyMode || !propertyValueCollection.HasReferences )
            {
                btnRemoveSceneSelection.Enabled = false;
            }
            else
            {
                // Remove Scene Selection is enabled only if a valid selected entity's reference is
                // already in the list.
                var removableReferences = from entity in SelectionManager.Instance.GetMainSelection<Entity>().Where( propertyValueCollection.ValidateEntity ) select entity.Ref;
                btnRemoveSceneSelection.Enabled = removableReferences.Any( propertyValueCollection.ContainsReference );
            }
        }

        /// <summary>
        /// Invalid nodes are never addable; valid ones defer to the collection's rules, such as
        /// uniqueness.
        /// </summary>
        internal bool CanBeAdded( ReferenceNode node )
        {
            if ( !node.IsValid )
                return false;
            EntityReference entityReference = node.EntityReference;
            return propertyValueCollection.CanBeAdded( entityReference );
        }

        /// <summary>
        /// Builds the model from the scene root, shows it through a name-sorted wrapper, expands
        /// the top level and reveals the nodes of reference sources with their children.
        /// </summary>
        private void BuildTree()
        {
            if ( scene == null )
                return;

            var referencedFromNodes = new List<ReferenceNode>();
            AddEntitiesRecursive( scene, sceneModel.Nodes, referencedFromNodes );

            var sortedSceneModel = new SortedTreeModel( sceneModel ) {Comparer = new EntityComparer()};
            treeView.Model = sortedSceneModel;

            // Tree nodes are looked up by tag because the view shows the sorted wrapper, not the
            // backing nodes directly.
            foreach ( var node in sceneModel.Nodes.Select( x => treeView.FindNodeByTag( x ) ) )
                node.IsExpanded = true;
            foreach ( var node in referencedFromNodes.Select( node => treeView.FindNodeByTag( node ) ) )
            {
                treeView.EnsureVisible( node );
                node.Expand();
                foreach ( var treeNodeAdv in node.Children )
                    treeView.EnsureVisible( treeNodeAdv );
            }
        }

        /// <summary>
        /// Saves bounds and unsubscribes before freeing the slot and the openViews entry, so a
        /// later Edit for the same request opens a fresh window that reuses this slot's bounds.
        /// </summary>
        protected override void OnClosed( EventArgs e )
        {
            // Save bounds for remembering bounds after next open
            boundsInfos[viewIndex] = GetBoundsInfo();
            SaveBoundsInfos();

            DetachEvents();

            views[viewIndex] = null;
            openViews.Remove( viewInfo );

            base.OnClosed( e );
        }

        /// <summary>
        /// Size changes already fire while InitializeComponent sets ClientSize, before the
        /// collection is assigned, hence the null check.
        /// </summary>
        protected override void OnSizeChanged( EventArgs e )
        {
            if ( propertyValueCollection != null )
                propertyValueCollection.FitArrayListViewColumnToView();
            base.OnSizeChanged( e );
        }

        /// <summary>
        /// Builds children first so the decision to keep a node can depend on them; a node is kept
        /// only if it is itself valid, has kept children or exposed nodes, or is the scene root,
        /// which prunes subtrees without any valid target.
        /// </summary>
        private void AddEntitiesRecursive( Entity entity, ICollection<Node> nodes, ICollection<ReferenceNode> referencedFromNodes )
        {
            ReferenceNode node = CreateEntityNode( entity );
            foreach ( Entity child in entity.Children.Where( BrickFileConstraints.IsReachableFromActiveBrick ) )
                AddEntitiesRecursive( child, node.Nodes, referencedFromNodes );
            AddExposedEntities( entity, node.Nodes );

            bool addEntity = node.IsValid || node.Nodes.Count > 0 || entity == scene;
            if ( addEntity )
            {
                nodes.Add( node );
                // Nodes whose entity is a reference source are reported back so BuildTree can
                // reveal them.
                if ( propertyValueCollection.IsReferenceSource( entity.Ref ) )
                    referencedFromNodes.Add( node );
            }
        }

        /// <summary>
        /// Valid exposed-entity nodes go to the front of the child list in their original order:
        /// the first at index 0, the next at 1, and so on.
        /// </summary>
        private void AddExposedEntities( Entity entity, IList<Node> nodes )
        {
            int insertIndex = 0;
            foreach ( ExposedEntityInfo info in entity.ExposedEntityInfos )
            {
                ReferenceNode node = CreateExposedEntityNode( entity, info );
                if ( !node.IsValid )
                    continue;
                nodes.Insert( insertIndex++, CreateExposedEntityNode( entity, info ) );
            }
        }

        /// <summary>
        /// Exposed-entity nodes carry their owner's entity ID, so children with the same ID as the
        /// node are the exposed ones; iterating backwards keeps indexes valid while removing.
        /// </summary>
        private static void RemoveExposedEntities( ReferenceNode sceneNode )
        {
            EntityReference sceneReference = sceneNode.EntityReference;
            for ( int i = sceneNode.Nodes.Count - 1; i >= 0; --i )
            {
                ReferenceNode node = (ReferenceNode)sceneNode.Nodes[i];
                EntityReference nodeReference = node.EntityReference;
                if ( nodeReference.entityID != sceneReference.entityID )
                    continue;
                sceneNode.Nodes.RemoveAt( i );
            }
        }

        private ReferenceNode CreateEntityNode( Entity entity )
        {
            return new ReferenceNode( entity.Name )
            {
                Text = entity.Name,
                IsValid = propertyValueCollection.ValidateEntity( entity ),
                EntityReference = entity.Ref,
                Entity = entity
            };
        }

        /// <summary>
        /// The ":" prefix marks exposed entities in the tree, and the reference carries both the
        /// owner's ID and the exposing name.
        /// </summary>
        private ReferenceNode CreateExposedEntityNode( Entity entity, ExposedEntityInfo info )
        {
            return new ReferenceNode( ":" + info.Name )
            {
                IsValid = propertyValueCollection.ValidateEntity( entity, info.Name ),
                EntityReference = new EntityReference( entity.ID, info.Name ),
                Entity = entity
            };
        }

        private void treeView_SelectionChanged( object sender, EventArgs e )
        {
            UpdateButtonStates();
        }

        private void btnClose_Click( object sender, EventArgs e )
        {
            Close();
        }

        /// <summary>
        /// The collection is reset first while its events are still attached, then the window
        /// closes.
        /// </summary>
        private void btnCancel_Click( object sender, EventArgs e )
        {
            propertyValueCollection.ResetReferences();
            Close();
        }

        #region Static

        /// <summary>
        /// One remembered window placement: bounds plus splitter position for a slot index.
        /// </summary>
        public sealed class BoundsInfo
        {
            public Rectangle Bounds { get; set; }
            public int SplitterDistance { get; set; }
        }

        /// <summary>
        /// Entities outside the active brick are left out when at least one is editable; if none
        /// is, all of them are used and no warning is shown.
        /// </summary>
        public static void Edit( IEnumerable<Entity> entities, string propertyName )
        {
            var entitiesList = entities.ToList();

            var editableEntities = ReferenceCollection.GetEditableEntitiesInActiveBrick( entitiesList, propertyName ).ToList();
            var uneditableEntities = entitiesList.Except( editableEntities ).ToList();

            if ( editableEntities.IsEmpty() )
            {
                editableEntities = uneditableEntities;
            }
            // More than one entity is selected but not all can be edited
            else if ( uneditableEntities.Any() && entitiesList.Count() > 1 )
            {
                string message = string.Format( "Not all of the selected entities are in the Active Brick.\nView is shown for the current selection except: \n{0}",
                                                String.Join( "\n", uneditableEntities.Select( x => x.ToString() ) )
                    );
                Dialog.ShowWarning( message );
            }

            // Collect the reference lists of each selected entity and ask if they differ.
            var entityPropertyDictionary = editableEntities.ToDictionary( x => x, x => ReferenceCollection.CopyEntityPropertyReferences( x, propertyName ) );
            // When the current lists differ between entities, the user must confirm; an answer of
            // 1, the second option "No", aborts without opening a window.
            if ( !entityPropertyDictionary.Values.AreCollectionsEqual() )
            {
                var question = new DialogQuestion( "Reset Property Lists?",
                                                   "The entity reference lists for the selected entities differ.\n" +
                                                   "Bulk editing these lists will at first reset them.\n" +
                                                   "Do you want to proceed?",
                                                   new[] {"Yes", "No"},
                                                   "No"
                    );
                if ( Dialog.Ask( question ) == 1 )
                    return;
            }

            // The key is built from all requested entities, not only the editable ones, so the
            // same request always finds the same open window.
            var viewInfo = new ReferenceViewInfo( entitiesList.Select( x => x.ID ), propertyName );
            ReferenceView view;
            if ( openViews.TryGetValue( viewInfo, out view ) )
                view.Activate();
            else
            {
                view = new ReferenceView( viewInfo, entityPropertyDictionary, propertyName );
                view.Open();
            }
        }

        /// <summary>
        /// Sorts tree nodes by their Text with string.Compare, so children appear alphabetically in
        /// the sorted model.
        /// </summary>
        private sealed class EntityComparer : System.Collections.IComparer
        {
            public int Compare( object x, object y )
            {
                var n1 = (Node)x;
                var n2 = (Node)y;
                return string.Compare( n1.Text, n2.Text );
            }
        }

        #endregion
    }
}
