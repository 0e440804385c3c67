/*
 * Builds the graph view's action groups, its context menu and its keyboard shortcuts, and holds
 * the conditions that enable them. Initialize must run first. It stores the graph view in a static
 * field that the handlers and the Document property read. It then creates the conditions, then the
 * actions that take those conditions as arguments, and defers adding the engine view mode group
 * until the main form finishes initializing. Most handlers forward to the graph view, its binder
 * or CompositeEntityActions, and AddExternalActions finds the pin signal group by the ID that
 * CreateActions gave it.
 */
using System.Linq;
using RENNOTIX.Tools.Base;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.View.SequenceEditor;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Properties;
using RENNOTIX.Apps.Editor.View.SupportedTypes;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.Tools.Editor
{
    public static class GraphViewActions
    {
        #region Initialize

        public static void Initialize(GraphView graphView)
        {
            // Must be set before CreateActions, which reads graphView.UserOptions to bind the
            // checked states; the handlers and lambdas also read it later.
            GraphViewActions.graphView = graphView;

            // Conditions are created before actions because the DelegateAction constructors
            // receive these condition fields, which are still null until this call.
            CreateConditions();

            CreateActions();

            // The engine view mode group is looked up only after the main form signals that its
            // initialization has finished.
            MainForm.MainApplicationForm.InitializationFinished += MainApplicationForm_InitializationFinished;
        }

        /// <summary>
        /// Appends the engine view mode group to the root Actions group, not to the context menu.
        /// </summary>
        private static void MainApplicationForm_InitializationFinished()
        {
            var modeActions = Singleton<ActionManager>.Instance.GetGroup("EngineView.ModeGroup");
            Actions.AddAction(modeActions);
        }

        #region CreateConditions

        private static void CreateConditions()
        {
            // Each of these selection conditions ignores its scene argument and queries the
            // current main selection or the graph view's document directly.
            canAddInputPin = new SelectionCondition(null, "Main", scene => CompositeEntityActions.CanAddInputPinToSelection(Document));

            canAddOutputPin = new SelectionCondition(null, "Main", scene => CompositeEntityActions.CanAddOutputPinToSelection(Document));

            canAddExposedEntity = new SelectionCondition(null, "Main", scene => CompositeEntityActions.CanAddExposedEntityToSelection(Document));

            // IsNullOrEmpty treats a null selection and an empty selection alike as empty.
            selectionNotEmpty = new SelectionCondition(null, "Main", scene => !Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsNullOrEmpty());

            isSingleSelection = new SelectionCondition(null, "Main", scene => Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle());

            // True when the context entity, or any direct child of it, is shown or must be shown
            // in the graph. Grandchildren are not checked, and a null context entity gives false.
            // Example: a hidden context entity whose second of three children has ShownInGraph set
            // returns true at that child.
            graphViewNotEmpty = new GraphViewContentCondition("GraphViewNotEmpty", scene =>
                                                                                       {
                                                                                           var contextEntity = scene.ContextEntity;
                                                                                           if (contextEntity != null)
                                                                                           {
                                                                                               if (contextEntity.ShownInGraph || contextEntity.MustShowInGraph) return true;
                                                                                               
                                                                                               foreach (var entity in contextEntity.Children)
                                                                                               {
                                                                                                   if (entity.ShownInGraph || entity.MustShowInGraph) return true;
                                                                                               }
                                                                                           }

                                                                                           return false;
                                                                                       });
        }

        #endregion

        #region CreateActions

        /// <summary>
        /// Builds a tree: Actions is the root, ContextActions beneath it feeds the context menu,
        /// and keyActions holds the shortcuts. Groups cloned from Edit groups get their own IDs, so
        /// their names and menu flags can change here.
        /// </summary>
        private static void CreateActions()
        {
            Actions = new ActionGroup("GraphViewActions");

            ContextActions = new ActionGroup("GraphViewActions.ContextMenu", "", Actions);

            var entityGroup = new ActionGroup("GraphView.EntityGroup", "", ContextActions);
            {
                {   // <- Hides other variables.
                    // The action receives entityGroup as its group in its constructor, and unlike
                    // the pin signal actions no AddAction call follows.
                    var addInputPin = new DelegateAction("GraphView.AddInputPin", "Add Input Pin", entityGroup, canAddInputPin, AddInputPin);
                    addInputPin.UsingEllipses = true;
                }
                {   // <- Hides other variables.
                    var addOutputPin = new DelegateAction("GraphView.AddOutputPin", "Add Output Pin", entityGroup, canAddOutputPin, AddOutputPin);
                    addOutputPin.UsingEllipses = true;
                }
                {   // <- Hides other variables.
                    var addExposedEntity = new DelegateAction("GraphView.AddExposedEntity", "Add Exposed Entity", entityGroup, canAddExposedEntity, AddExposedEntity);
                    addExposedEntity.UsingEllipses = true;
                }
                {   // <- Hides other variables.
                    var manageSupportedTypes = new DelegateAction("GraphView.ManageSupportedTypes", "Manage Supported Types", entityGroup, isSingleSelection, ManageSupportedTypes);
                    manageSupportedTypes.Description = "Allows you to view and edit which types are supported or exposed on the selected entity (supported types were previously called exposed interfaces).";
                    manageSupportedTypes.UsingEllipses = true;
                }
                // Adds an action registered elsewhere by its ID, so the remove command sits with
                // the entity commands.
                entityGroup.AddAction("Edit.RemoveFromGraphView");
            }

            var pinSignalGroup = new ActionGroup("PinSignalLogging", "Pin Signal Logging", ContextActions);
            pinSignalGroup.IsSubMenu = true;
            {
                {   // <- Hides other variables.
                    var clearPinSignalEvents = new DelegateAction("PinSignalLogging.ClearAllEvents", "Clear", Condition.True, OnClearPinSignalEvents);
                    clearPinSignalEvents.Description = "Clear all pin signal events.";
                    clearPinSignalEvents.Image = Resources.PinSignalLogging_Clear;
                    pinSignalGroup.AddAction(clearPinSignalEvents);
                }
            
                // Display name and description come from the attributes on
                // GraphViewUserOptions.ClearOnPlay. The string must match the property name,
                // because GetProperty returns null when no property has that name.
                var property = typeof(GraphViewUserOptions).GetProperty("ClearOnPlay");
                {   // <- Hides other variables.
                    var clearOnPlay = new DelegateAction(
                        "PinSignalLogging.ToggleClearOnPlay",
                        ReflectionUtils.GetDisplayName(property),
                        true,
                        Condition.True,
                        null
                    );
                    // The checked state follows the shared ClearOnPlay condition in the graph
                    // view's options. The action's handler argument is null.
                    clearOnPlay.CheckedCondition = graphView.UserOptions.ClearOnPlay;
                    clearOnPlay.Description = ReflectionUtils.GetDescription(property);
                    clearOnPlay.Image = Resources.PinSignalLogging_ClearOnPlay;
                    pinSignalGroup.AddAction(clearOnPlay);
                }
            }
            
            // "Find References" menu.
            var findReferencesGroup = ActionGroup.Clone("Edit.FindReferencesGroup", "GraphView.FindReferencesGroup");

            findReferencesGroup.DisplayName = "Find References"; // Needs a different name.
            findReferencesGroup.IsSubMenu = true;

            // The cloned group is attached to the context menu here. Its name and submenu flag are
            // set on the clone, apart from the Edit.FindReferencesGroup it was copied from.
            ContextActions.AddAction(findReferencesGroup);
            {
                // Same reflection lookup as for ClearOnPlay, this time reading the attributes of
                // EnableExternalReferenceColoring.
                var property = typeof(GraphViewUserOptions).GetProperty("EnableExternalReferenceColoring");
                {   // <- Hides other variables.
                    var externalReferencingColoring = new DelegateAction(
                        "GraphView.EnableExternalReferenceColoring",
                        ReflectionUtils.GetDisplayName(property),
                        true,
                        Condition.True,
                        OnEnableReferencedColoring
                    );
                    // Unlike clear-on-play, this toggle has a handler, OnEnableReferencedColoring,
                    // which updates or clears the coloring according to the option.
                    externalReferencingColoring.CheckedCondition = graphView.UserOptions.EnableExternalReferenceColoring;
                    externalReferencingColoring.Description = ReflectionUtils.GetDescription(property);
                    externalReferencingColoring.Image = Resources.GraphView_ExternalReferenceColoring;
                    findReferencesGroup.AddAction(externalReferencingColoring);
                }
            }

            var editGroup = new ActionGroup("GraphView.Edit", "Edit", ContextActions) {IsSubMenu = true, IsSeparated = true};
            {
                editGroup.AddAction("Edit.UndoGroup");
                editGroup.AddAction("Edit.CopyGroup");
                editGroup.AddAction("Edit.RenameGroup");
                editGroup.AddAction("Edit.SelectionGroup");
                // Only the four groups above go into the Edit submenu. The insert, hide, freeze
                // and source control groups are added to ContextActions itself, at the top level
                // of the context menu.
                ContextActions.AddAction("Edit.InsertGroup");
                ContextActions.AddAction("Edit.HideGroup");
                ContextActions.AddAction("Edit.FreezeGroup");
                ContextActions.AddAction("File.SourceControlGroup");
            }
            
            var focusGroup = new ActionGroup("GraphView.Focus", "Focus", ContextActions) {IsSeparated = true};
            {
                // Enabled by a SequenceEntitySelectedCondition; its handler is
                // FocusManager.FocusAcceptingTargets.
                focusGroup.AddAction(new DelegateAction("Focus.SequenceEditor", "View in Sequence Editor", new SequenceEntitySelectedCondition(), FocusManager.FocusAcceptingTargets));
            }

            var zoomGroup = ActionGroup.Clone("Edit.ZoomGroup", "GraphView.ZoomGroup");
            zoomGroup.DisplayName = "Zoom"; // Needs a different name.
            zoomGroup.IsSubMenu = true;
            // Set explicitly, whatever value the clone took from Edit.ZoomGroup.
            zoomGroup.IsSeparated = false;
            // Both zoom actions join the cloned group through their constructors. Zoom Selected
            // needs a non-empty selection, and Zoom All needs graphViewNotEmpty.
            new DelegateAction("GraphView.ZoomSelected", "Zoom Selected (GraphView)", zoomGroup, selectionNotEmpty, ZoomSelectedInGraphView);
            new DelegateAction("GraphView.ZoomAll", "Zoom All (GraphView)", zoomGroup, graphViewNotEmpty, ZoomAllInGraphView);
            ContextActions.AddAction(zoomGroup);

            ContextActions.AddAction(new DelegateAction("GraphView.ArrangeSelected", "Arrange Selected", selectionNotEmpty, ArrangeSelectedInGraphView));

            // commentGroup is another name for ContextActions; the block only scopes the comment
            // and Bricks entries.
            var commentGroup = ContextActions;
            {
                var setCommentAction = new DelegateAction("GraphView.SetEntityComment", "Set Entity Comment...", isSingleSelection, SetEntityComment);
                setCommentAction.Shortcut = Keys.F3;
                commentGroup.AddAction(setCommentAction);

                // Add a Bricks submenu.
                var bricksGroup = ActionGroup.Clone("Edit.BricksGroup", "GraphView.BricksGroup");
                bricksGroup.DisplayName = "Bricks";
                bricksGroup.IsSubMenu = true;
                bricksGroup.IsSeparated = true;

                ContextActions.AddAction(bricksGroup);
            }

            // Do contextual actions here, in case there are those added.
            ContextActions.AddAction("Edit.EntityTypeResourceGroup");
            // Added only when a group with that ID has been registered, unlike the entity type
            // resource group just above.
            ContextActions.AddActionIfExists("Edit.DebugGroup");

            // Shortcuts sit in a group under Actions, not ContextActions. Each ShortcutAction
            // binds a key to another action's ID, for example Space to Edit.LockSelection.
            keyActions = new ActionGroup("GraphView.Shortcuts", "", Actions);
            new ShortcutAction("GraphView.Delete", Keys.Delete, "Edit.Delete", keyActions);
            new ShortcutAction("GraphView.LockSelection", Keys.Space, "Edit.LockSelection", keyActions);
            new ShortcutAction("GraphView.FindInGraphView", Keys.G, "Edit.FindInGraphView", keyActions);
        }

        #endregion

        #endregion

        /// <summary>
        /// Fetches the pin signal submenu by the ID given in CreateActions, so this expects
        /// Initialize to have run. It then adds the engine view's pin connection intercept action
        /// there.
        /// </summary>
        public static void AddExternalActions()
        {
            var actions = Singleton<ActionManager>.Instance.GetGroup("PinSignalLogging");
            actions.AddAction("EngineView.InterceptPinConnections");
        }

        #region Action Handlers

        private static void OnClearPinSignalEvents(Action a)
        {
            graphView.GraphBinder.ClearConnectionSignals();
        }

        /// <summary>
        /// Reads the option through its conversion to bool. When on, it recolors every referencing
        /// entity; when off, it clears that coloring.
        /// </summary>
        private static void OnEnableReferencedColoring(Action action)
        {
            if (graphView.UserOptions.EnableExternalReferenceColoring)
            {
                graphView.GraphBinder.UpdateAllReferencingEntities();
            }
            else
            {
                graphView.GraphBinder.ClearAllReferencingEntities();
            }
        }

        private static void ArrangeSelectedInGraphView(Action a)
        {
            graphView.ArrangeSelected();
        }

        private static void ZoomAllInGraphView(Action a)
        {
            graphView.ZoomToAll();
        }

        private static void ZoomSelectedInGraphView(Action a)
        {
            graphView.ZoomToSelected();
        }

        /// <summary>
        /// This action is enabled by isSingleSelection, so First() takes the one selected entity.
        /// The dialog is modal and owned by the main form.
        /// </summary>
        private static void ManageSupportedTypes(Action a)
        {
            var form = new SupportedTypesView
                           {
                               Entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First()
                           };

            form.ShowDialog(MainForm.MainApplicationForm);
        }

        private static void AddExposedEntity(Action a)
        {
            CompositeEntityActions.AddExposedEntityToSelection(Document);
        }

        private static void AddInputPin(Action a)
        {
            CompositeEntityActions.AddInputPinToSelection(Document);
        }

        private static void AddOutputPin(Action a)
        {
            CompositeEntityActions.AddOutputPinToSelection(Document);
        }

        /// <summary>
        /// Reached through the Set Entity Comment menu entry or its F3 shortcut.
        /// </summary>
        private static void SetEntityComment(Action a)
        {
            graphView.EditSelectedEntityComment();
        }

        #endregion

        /// <summary>
        /// Read on each access, so conditions and handlers follow whichever document the graph view
        /// currently holds.
        /// </summary>
        private static EntityDocument Document
        {
            get
            {
                return graphView.Document;
            }
        }

        public static ActionGroup Actions { get; private set; }

        public static ActionGroup ContextActions { get; private set; }

        /// <summary>
        /// Assigned by Initialize and null before then; the handlers and the Document property
        /// dereference it.
        /// </summary>
        private static GraphView graphView; 
        private static ActionGroup keyActions;

        private static SelectionCondition canAddInputPin;
        private static SelectionCondition canAddOutputPin;
        private static SelectionCondition canAddExposedEntity;
        private static SelectionCondition selectionNotEmpty;
        private static SelectionCondition isSingleSelection;
        /// <summary>
        /// Typed as the base Condition because it holds a GraphViewContentCondition rather than a
        /// selection condition.
        /// </summary>
        private static Condition graphViewNotEmpty;
    }
}
