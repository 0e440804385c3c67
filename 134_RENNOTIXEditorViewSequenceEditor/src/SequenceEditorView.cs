/*
 * Hosts the sequence editor control and keeps it in step with the current sequence entity, the
 * open document, the editor-wide selection, the engine and a shared SequencePlayer. Choosing a
 * sequence builds a SequenceEntityWrapper through the bindings and hands it to the control. Edits
 * the control starts are wrapped in undoable commands by OnBeginningChanges and OnEndedChanges,
 * which share a nesting counter and may refuse an edit the constraints forbid. The status bar
 * spinners and slider are refilled from the model by the Update*GUIFromModel methods under
 * ScopeFlags, so their ValueChanged handlers react only to user input. One ScopeFlag guards
 * selection sync in both directions, so a selection pushed one way does not echo back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using static RENNOTIX.Tools.EntityModel.EntitySceneData;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using TelmeVex;


namespace RENNOTIX.Editor.View.SequenceEditor
{
	public partial class SequenceEditorView : UserControl, IKeyboardShortcutScope
	{
		#region Fields

		/// <summary>
		/// Depth of open commands. It goes up only after CommandManager.BeginCommand and down only
		/// after EndNonEmptyCommand. When it is 0, OnEndedChanges does nothing, and only at depth 0
		/// does OnBeginningChanges run the constraint check.
		/// </summary>
		private int currentlyInsideUserOperation;
		/// <summary>
		/// Wrapper for the sequence on display, or null when none is shown. The status bar updates
		/// test it before touching the player or the sequence.
		/// </summary>
		private SequenceEntityWrapper currentSequence;
		private SequenceBindings bindings;
		private readonly IEngineService engineService;
		private readonly IDOMService domService;

		#endregion


		#region Constructor

		/// <summary>
		/// InitializeComponent has to run first so the controls exist. The current document is
		/// hooked before subscribing, so a scene that is already open gets its hierarchy handler.
		/// UpdateGUIFromModel runs last, after SequencePlayer exists, so the control starts hidden
		/// when no sequence is chosen.
		/// </summary>
		public SequenceEditorView()
		{
            InitializeComponent();

			bindings = SequenceEditorService.Instance.Bindings;

			this.engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			this.engineService.PlayModeChanged += OnPlaymodeChanged;

            this.domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			OnCurrentDocumentChanged(domService.CurrentDocument);
			domService.CurrentDocumentChanging += OnCurrentDocumentChanging;
            domService.CurrentDocumentChanged += OnCurrentDocumentChanged;

			Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnExternalSelectionChanged;

			// One player instance is shared by the control, the toolbar actions and each wrapper,
			// which gets it in the CurrentSequenceEntity setter.
			SequencePlayer = new SequencePlayer();
			sequenceEditor.SequencePlayer = SequencePlayer;

			sequenceEditor.ItemDoubleClicked += SequenceEditor_OnItemDoubleClicked;
			sequenceEditor.Time.TimeUnitChanged += OnTimeUnitChanged;
			SequencePlayer.TimeChanged += OnTimeChanged;
			SequencePlayer.PlayStateChanged += OnPlayStateChanged;
            engineService.SceneSynchronizedComplete += Scene_SynchronizedCompleteHandler;

			SequenceEditorViewActions.Initialize(sequenceEditor, SequencePlayer, toolbar);

			UpdateGUIFromModel();
		}

		#endregion


		#region Dispose

		/// <summary>
		/// The sequence is cleared first, while the player still exists. That detaches the
		/// wrapper's handlers and disposes the wrapper before the player is disposed and set to
		/// null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CurrentSequenceEntity = null;

				if (components != null)
				{
					components.Dispose();
				}

				sequenceEditor.ItemDoubleClicked -= SequenceEditor_OnItemDoubleClicked;
				sequenceEditor.Time.TimeUnitChanged -= OnTimeUnitChanged;
				SequencePlayer.TimeChanged -= OnTimeChanged;
				SequencePlayer.PlayStateChanged -= OnPlayStateChanged;
				SequencePlayer.Dispose();
				SequencePlayer = null;
				this.bindings = null;

				engineService.SceneSynchronizedComplete -= Scene_SynchronizedCompleteHandler;
				engineService.PlayModeChanged -= OnPlaymodeChanged;

				domService.CurrentDocumentChanging -= OnCurrentDocumentChanging;
				domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;

				// Called after the document events are unsubscribed. It takes the HierarchyChanged
				// handler off the current scene. It also runs the setter's null branch again,
				// which clears the crash state and the sequence selections.
				OnCurrentDocumentChanging();
				Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= OnExternalSelectionChanged;
			}

			base.Dispose(disposing);
		}

		#endregion


		#region Model notifications

        public event CurrentSequenceChangedHandler CurrentSequenceChanged;
        public delegate void CurrentSequenceChangedHandler();
		/// <summary>
		/// Raised by the setter after the GUI refresh, on every path except the early return for an
		/// unchanged entity. That includes null to null.
		/// </summary>
		protected void RaiseCurrentSequenceChanged()
		{
            CurrentSequenceChanged?.Invoke();
		}

		/// <summary>
		/// The getter reads through the wrapper. The setter returns early only when the new entity
		/// is the one already wrapped. Any other value first tears down the old wrapper and then
		/// builds a new one. If the bindings produce a node that is not an ISequence, no wrapper is
		/// kept, but the title still names the entity.
		/// </summary>
		private RENNOTIX.Tools.Editor.Model.Entity CurrentSequenceEntity
		{
			get
			{
				if (currentSequence == null)
				{
					return null;
				}
				return this.currentSequence.EntityInstance;
			}
			set
			{
				if (currentSequence != null)
				{
					if (currentSequence.EntityInstance == value)
					{
						return;
					}
					// The control is detached before the handlers are removed and the wrapper is
					// disposed, so it no longer refers to the wrapper once it is disposed.
					sequenceEditor.Sequence = null;
                    this.currentSequence.ItemChanged -= OnTrackItemChanged;
                    this.currentSequence.NodesChanged -= OnNodesChanged;
                    this.currentSequence.BeginningChanges -= OnBeginningChanges;
                    this.currentSequence.EndedChanges -= OnEndedChanges;
					this.currentSequence.EntityInstance.ExtraDataChanged -= CurrentSequenceEntity_ExtraDataChanged;
					this.currentSequence.Dispose();
					this.currentSequence = null;
				}
				var entity = value;
				if (entity != null)
				{
					// Keeps the chosen sequence's name under a crash-handler key. The null branch
					// clears that key.
					CrashHandler.SetCustomState("SelectedSequence", value.Name);

					var node = bindings.CreateNodeFromEntity(entity);
				    var seq = node as ISequence;

				    if (seq != null)
				    {
				        currentSequence = (SequenceEntityWrapper)node;
				        currentSequence.ItemChanged += OnTrackItemChanged;
				        currentSequence.NodesChanged += OnNodesChanged;
				        currentSequence.BeginningChanges += OnBeginningChanges;
				        currentSequence.EndedChanges += OnEndedChanges;
				        currentSequence.SequencePlayer = SequencePlayer;
				        currentSequence.EntityInstance.ExtraDataChanged += CurrentSequenceEntity_ExtraDataChanged;
				        this.sequenceEditor.Sequence = currentSequence;
				        sequenceEditor.ExpandAll();

				        // Select the sequence as part of the GUI update, since it now only makes sense to select this (now active) sequence
				        Singleton<SelectionManager>.Instance.SetMainSelection(new[] {seq});
				        // The first call selects an ISequence[] and this one a
				        // SequenceEntityWrapper[]: the same object under two element types. The
				        // null branch clears both types to match.
				        Singleton<SelectionManager>.Instance.SetMainSelection(new[] {this.currentSequence});
				    }
					this.Text = "Sequence: " + entity.Name;
				}
				else
				{
					CrashHandler.ClearCustomState("SelectedSequence");
					Singleton<SelectionManager>.Instance.ClearMainSelection<ISequence>();
					Singleton<SelectionManager>.Instance.ClearMainSelection<SequenceEntityWrapper>();
                }
                // Reached for any non-early path, so even setting null while nothing is shown
                // hides the control and notifies listeners.
                UpdateGUIFromModel();
                RaiseCurrentSequenceChanged();
			}
		}

        public SequencePlayer SequencePlayer { get; private set; }

	    public RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl SequenceEditor
	    {
	        get { return sequenceEditor; }
	    }


	    /// <summary>
	    /// Shortcuts go to the toolbar action table. Only key down is routed here, in line with
	    /// SupportedEvents. HandleShortcutKeyUp never consumes a key.
	    /// </summary>
	    public bool HandleShortcutKey(Keys keys)
		{
			return SequenceEditorViewActions.Actions.HandleShortcut(keys);
		}

		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		/// <summary>
		/// An item change can alter how items are drawn, what the item editors show and the start
		/// and duration fields, so all three are refreshed.
		/// </summary>
		private void OnTrackItemChanged(ISequence sequence, ITrackItem item)
		{
			this.sequenceEditor.Invalidate();
			this.sequenceEditor.InvalidateTrackItemEditors();
			UpdateStatusBar();
		}

		/// <summary>
		/// The wrapper first detaches items whose master item has gone. Then the selection is
		/// pruned, so it never refers to nodes removed from the tree. The repaint comes last.
		/// </summary>
		private void OnNodesChanged(object sender, EventArgs e)
		{
		    currentSequence.MasterItemUtility.DetachItemsFromMissingMasterItems();
			
            RemoveMissingObjectsFromSelection();
            
		    this.sequenceEditor.Invalidate();
		}

        /// <summary>
        /// The selection is copied with ToArray before the lazy Where queries run, so Remove does
        /// not change a collection those queries are still enumerating. A node is kept only if it
        /// is among the recursive subnodes. A track item is kept only if some track among them
        /// still contains it. For example, if a track is deleted, the track and its items are both
        /// dropped from the selection.
        /// </summary>
        private void RemoveMissingObjectsFromSelection()
        {
            var nodesInSequence = currentSequence.GetSubNodesRecursive().ToHashSet();

            var selectedNodes = this.sequenceEditor.Selection.Nodes.ToArray();
            var missingSelectedNodes = selectedNodes.Where(node => !nodesInSequence.Contains(node));

            var selectedTrackItems = this.sequenceEditor.Selection.TrackItems.ToArray();
            var missingSelectedTrackItems = selectedTrackItems.Where(trackItem => !nodesInSequence.OfType<ITrack>().Any(track => track.Items.Contains(trackItem)));

            this.sequenceEditor.Selection.Remove(missingSelectedNodes.Concat<ISelectionItem>(missingSelectedTrackItems));
        }

        /// <summary>
        /// Returning false refuses the edit. The constraint check runs only at the outermost level
        /// and only for names that CommandNameImpliesDataChange counts as data changes. A refusal
        /// can happen only when the counter is 0. An accepted call always opens a prefixed command
        /// and raises the counter.
        /// </summary>
        private bool OnBeginningChanges(string commandName)
		{
			if (currentlyInsideUserOperation == 0 && CommandNameImpliesDataChange(commandName))
			{
				ConstraintResult constraintResult = SequenceEditorConstraints.CheckEditSequenceConstraint(CurrentSequenceEntity);
				// If the document is not modifiable this may show a dialog. Only IsAllowed on the
				// result is used afterwards.
				constraintResult = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(constraintResult);
				if (!constraintResult.IsAllowed)
				{
					return false;
				}
			}

		    commandName = "Sequence editor: " + commandName;

			CommandManager.BeginCommand(commandName);
			currentlyInsideUserOperation++;
			return true;
		}

		/// <summary>
		/// Because a refusal happens only at depth 0, the spinner handlers can call this
		/// unconditionally. After a refused begin it returns here without ending any command.
		/// </summary>
		private void OnEndedChanges()
		{
			if (currentlyInsideUserOperation == 0)
			{
				return;
			}
			CommandManager.EndNonEmptyCommand();
			currentlyInsideUserOperation--;
		}

		private void OnTimeChanged(ISequencePlayer player, double newTime)
		{
			UpdateGUIFromModel();
		}

		private void OnPlayStateChanged(ISequencePlayer player)
		{
			UpdateGUIFromModel();
		}

	    private void OnPlaymodeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
		{
			UpdateGUIFromModel();
		}

		/// <summary>
		/// Runs before the document switches. It drops the sequence, which belongs to the outgoing
		/// document, and unhooks the old scene's hierarchy events.
		/// </summary>
		private void OnCurrentDocumentChanging()
		{
			CurrentSequenceEntity = null;

            if (domService.CurrentScene != null && domService.CurrentScene.Scene != null)
            {
                domService.CurrentScene.Scene.HierarchyChanged -= SceneOnHierarchyChanged;
            }
        }

        /// <summary>
        /// A null document, such as the one possibly passed in the constructor, attaches nothing.
        /// </summary>
        private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            if (newCurrentDocument != null)
            {
                newCurrentDocument.SceneEntity.HierarchyChanged += SceneOnHierarchyChanged;
            }
        }

        /// <summary>
        /// Only removals matter. If any removed entity is the sequence entity or one of its
        /// ancestors, the view clears. For example, deleting the parent folder of the sequence
        /// entity empties the editor.
        /// </summary>
        private void SceneOnHierarchyChanged(HierarchyChangeType changeType, RENNOTIX.Tools.Editor.Model.Entity oldParent, RENNOTIX.Tools.Editor.Model.Entity newParent, IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
        {
            if (changeType == HierarchyChangeType.Remove && CurrentSequenceEntity != null && entities.Any(CurrentSequenceEntity.IsSelfOrDescendantOf))
            {
                CurrentSequenceEntity = null;
            }
        }

	    /// <summary>
	    /// Once the engine finishes syncing the scene, previewing is switched off and the GUI is
	    /// redrawn from the model.
	    /// </summary>
	    private void Scene_SynchronizedCompleteHandler(IEngineController engine)
		{
			this.SequencePlayer.IsPreviewing = false;
			UpdateGUIFromModel();
		}

		/// <summary>
		/// Time moved inside the control, for example by scrubbing, is pushed into the player. The
		/// player stays the source the rest of the view reads time from.
		/// </summary>
		private void sequenceEditor_ActualTimeChanged(RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl sender, double previousTime, double currentTime)
		{
			this.SequencePlayer.Time = sequenceEditor.CurrentTime;
		}

		/// <summary>
		/// Tried in order, and the first that returns true wins. Group wrappers are resolved
		/// through their target entity reference, before the general EntityWrapper case. Track
		/// items come last.
		/// </summary>
		static readonly Func<IEnumerable<ISelectionItem>, bool>[] TRY_SELECT_ENTITY_FUNCTIONS = new Func<IEnumerable<ISelectionItem>, bool>[] { TrySelectAnimatedEntity, TrySelectWrappedEntity, TrySelectItemEntity };

        /// <summary>
        /// Shared by both sync directions. SelectEntities from this handler re-enters
        /// OnExternalSelectionChanged, and Selection.Set from there re-enters this handler. In each
        /// case the flag makes the nested call return at once.
        /// </summary>
        private readonly ScopeFlag isHandlingSelectionChange = new ScopeFlag();
        private void sequenceEditor_SelectionChanged(IReadOnlyCollection<ISelectionItem> selectedItems)
        {
            if (isHandlingSelectionChange)
            {
                return;
            }

            using (isHandlingSelectionChange.Set())
            {
                foreach (var trySelect in TRY_SELECT_ENTITY_FUNCTIONS)
                {
                    if (trySelect(selectedItems))
                    {
                        break;
                    }
                }

                // The GUI refresh runs even when no function matched, so the status bar shows the
                // new editor selection.
                UpdateGUIFromModel();
            }
        }

        /// <summary>
        /// Reacts only when entity selection changed. If a sequence is among the selected entities,
        /// it becomes the shown sequence, and the other selected entities are mapped to editor
        /// items. With no sequence found, the editor selection is left as is.
        /// </summary>
        private void OnExternalSelectionChanged(IEnumerable<Type> changedselectiontypes)
        {
            if (!changedselectiontypes.Contains(typeof(RENNOTIX.Tools.Editor.Model.Entity)))
            {
                return;
            }

            if (isHandlingSelectionChange)
            {
                return;
            }

            using (isHandlingSelectionChange.Set())
            {
                using (Operation.Start("SequenceEditorView.OnExternalSelectionChanged"))
                {
                    var selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<RENNOTIX.Tools.Editor.Model.Entity>();
                    var sequenceEntity = SequenceEditorService.TryFindSequence(selectedEntities);
                    if (sequenceEntity != null)
                    {
                        CurrentSequenceEntity = sequenceEntity;

                        // Use linear for O(n) time instead of Intersect which is O(n*n) where each iteration also iterates ALL available entities (O(n^3))

                        var selectionToShow = new List<ISelectionItem>(5);

                        // Optimization, create a lookup object from the entities in the scene
                        var entityWrappersInSequence = this.currentSequence.GetSubNodesRecursive().OfType<EntityWrapper>().ToLookup(node => node.EntityInstance);
                        // ToLookup returns an empty sequence for a missing key, so an entity with
                        // no wrapper and no item adds nothing. An entity with both a track wrapper
                        // and an event item contributes only the wrapper.
                        var trackItemsInSequence = this.currentSequence.GetAllItems().ToLookup(item => item.EntityInstance);

                        foreach (var entity in selectedEntities)
                        {
                            // Prefer selecting EntityWrappers (EntityTrackGroupWrapper, EntityTrackWrapper)
                            IEnumerable<ISelectionItem> selectionItems = entityWrappersInSequence[entity];
                            if (!selectionItems.Any())
                            {
                                // Fall back to track items (EntityEventItem, EntityVariantItem)
                                selectionItems = trackItemsInSequence[entity];
                            }

                            selectionToShow.AddRange(selectionItems);
                        }

                        this.sequenceEditor.Selection.Set(selectionToShow);
                    }
                }
            }
        }

        private void OnTimeUnitChanged(TimeUnit previousTimeUnit, TimeUnit newTimeUnit)
		{
			UpdateStatusBar();
		}

		/// <summary>
		/// Looks the group's target up by ID in the current scene. If the entity is not found, it
		/// returns false and the next function in the table gets a chance.
		/// </summary>
		private static bool TrySelectAnimatedEntity(IEnumerable<ISelectionItem> selectedItems)
		{
			var selectedEntity = selectedItems.OfType<EntityTrackGroupWrapper>().FirstOrDefault();
			if (selectedEntity == null)
			{
				return false;
			}

			var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			var entity = domService.CurrentScene.FindEntity(selectedEntity.TargetEntityRef.entityID);
			if (entity == null)
			{
				return false;
			}

			CoreEntityCommands.SelectEntities(new[] {entity});
			return true;
		}

		/// <summary>
		/// Takes the first EntityWrapper only. Other selected wrappers do not affect the entity
		/// selection.
		/// </summary>
		private static bool TrySelectWrappedEntity(IEnumerable<ISelectionItem> selectedItems)
		{
			var selectedEntity = selectedItems.OfType<EntityWrapper>().FirstOrDefault();
			if (selectedEntity == null)
			{
				return false;
			}

			if (selectedEntity.EntityInstance == null)
			{
				return false;
			}

			CoreEntityCommands.SelectEntities(new[] {selectedEntity.EntityInstance});
			return true;
		}

		/// <summary>
		/// Same pattern for track items. It is reached only when neither wrapper function selected
		/// anything.
		/// </summary>
		private static bool TrySelectItemEntity(IEnumerable<ISelectionItem> selectedItems)
		{
			var selectedItem = selectedItems.OfType<ItemBase>().FirstOrDefault();
			if (selectedItem == null)
			{
				return false;
			}

			if (selectedItem.EntityInstance == null)
			{
				return false;
			}

			CoreEntityCommands.SelectEntities(new[] {selectedItem.EntityInstance});
			return true;
		}

        /// <summary>
        /// Dragging handles changes only handle times and values and item starts and lengths, so
        /// the two affected fields are refreshed without rebuilding the rest of the status bar.
        /// </summary>
        private void sequenceEditor_HandlesMoved(RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl sender)
        {
            UpdateStartTimeFieldGUIFromModel();
            UpdateDurationFieldGUIFromModel();
        }

		/// <summary>
		/// These names change only the view, the time or the selection, so they skip the constraint
		/// check. Any other name, including an unknown one, counts as a data change.
		/// </summary>
		private bool CommandNameImpliesDataChange(string commandName)
		{
			switch (commandName)
			{
				case "Resize Track":
				case "Move Current Time":
				case "Pan Timeline":
				case "Select Track Item":
					return false;
			}
			return true;
		}

        /// <summary>
        /// Each flag is set while code writes the matching spinner, so the ValueChanged handlers
        /// ignore values that did not come from the user.
        /// </summary>
        private readonly ScopeFlag updatingPreviewTimeSpinner = new ScopeFlag();
        private readonly ScopeFlag updatingDurationSpinner = new ScopeFlag();
        private readonly ScopeFlag updatingStartTimeSpinner = new ScopeFlag();

        private void previewTimeNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (updatingPreviewTimeSpinner.IsSet)
			{
				return;
			}

			// The spinner shows the editing time unit, so its value is converted to seconds before
			// it reaches the player.
			this.SequencePlayer.Time = this.sequenceEditor.Time.EditingTimeUnitToSeconds((double) previewTimeSpinner.Value);
		}

		/// <summary>
		/// The slider runs 0 to 100 across the play range, and the result is truncated to the snap
		/// grid. With PlayStart 2, PlayLength 10 and a value of 35: time = 2 + 10 × 0.35 = 5.5. A
		/// raw 5.537 with 100 steps per second gives (int)553.7 = 553, so 5.53. The slider is
		/// enabled only when a sequence exists with PlayLength &gt; 0.
		/// </summary>
		private void previewTimeSlider_Scroll(object sender, EventArgs e)
		{
			var percentage = this.previewTimeSlider.Value / 100.0;

			var time = this.currentSequence.PlayStart + this.currentSequence.PlayLength * percentage;

			var snappedTime = (int) (time * this.sequenceEditor.SnapStepsPerSecond) / (double) this.sequenceEditor.SnapStepsPerSecond;

			this.SequencePlayer.Time = snappedTime;
		}

		/// <summary>
		/// Acts only when exactly one handle or one item is selected and the value differs. The
		/// change runs inside both the begin/end pair and a composite command scope. The field is
		/// refreshed when the model kept a different value than the one typed.
		/// </summary>
		private void startTimeNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (updatingStartTimeSpinner.IsSet)
			{
				return;
			}

			var selection = this.SequenceEditor.Selection;
			var userInputTime = this.SequenceEditor.Time.EditingTimeUnitToSeconds((double) startTimeSpinner.Value);

			// A selection can result in both Handles.Count() and TrackItems.Count() being equal to zero. I don't
			// know why, but that is ok. Then all of the cases in the switch below will evaluate to false and no
			// code gets executed.

			switch (selection.Type)
			{
				case SelectionType.Handle:
					var time = selection.HeadHandle.Time;
					if (selection.Handles.Count() == 1 && time != userInputTime)
					{
						if (OnBeginningChanges("Sequence editor: Change handle time"))
						{
							using (var scope = new CompositeCommandScope("Sequence editor: Change handle time"))
							{
								selection.HeadHandle.Time = userInputTime;
								scope.CommitIfNonEmpty();
							}

							// If the user has not provided an acceptable value, the spinner has been reset - we need to update the GUI to display the new value.
							if (userInputTime != selection.HeadHandle.Time)
							{
								UpdateStartTimeFieldGUIFromModel();
							}
						}
						// Called whether or not the begin succeeded. OnEndedChanges ignores it
						// when nothing was opened.
						OnEndedChanges();
					}
					break;

				case SelectionType.Item:
					var startTime = selection.HeadTrackItem.Start;
					if (selection.TrackItems.Count() == 1 && startTime != userInputTime)
					{
						if (OnBeginningChanges("Sequence editor: Move item"))
						{
							using (var scope = new CompositeCommandScope("Sequence editor: Move item"))
							{
								// MoveItem reports false when the move is not allowed. The field
								// is then refreshed from the unchanged start.
								var success = this.SequenceEditor.MoveItem(selection.HeadTrackItem, userInputTime);
								if (!success)
								{
									UpdateStartTimeFieldGUIFromModel();
								}
								scope.CommitIfNonEmpty();
							}
						}
						OnEndedChanges();

						// If the user has not provided an acceptable value, the spinner has been reset - we need to update the GUI to display the new value.
						if (userInputTime != selection.HeadTrackItem.Start)
						{
							// If the item was not allowed to be moved the value control was set to the current value (the value has not changed as the item was not moved).
							// This will result in the properties panel not being updated.
							UpdateStartTimeFieldGUIFromModel();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Set by UpdateDurationFieldGUIFromModel. True means the spinner shows an item length in
		/// editing time units. False means it shows a handle's raw value, which is used without
		/// conversion.
		/// </summary>
		private bool durationValueNumericUpDownIsShowingTime;
		/// <summary>
		/// Mirrors the start-time handler. A single handle gets its Value set. A single item is
		/// resized to the entered length through the control.
		/// </summary>
		private void durationValueNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (updatingDurationSpinner.IsSet)
			{
				return;
			}

			var selection = this.SequenceEditor.Selection;
			var userInputValue = durationValueNumericUpDownIsShowingTime ?
				this.SequenceEditor.Time.EditingTimeUnitToSeconds((double) durationValueSpinner.Value) :
				(double) durationValueSpinner.Value;

			switch (selection.Type)
			{
				case SelectionType.Handle:
					var handle = selection.HeadHandle.Value;
					if (selection.Handles.Count() == 1 && handle != userInputValue)
					{
						if (OnBeginningChanges("Sequence editor: Change handle value"))
						{
							using (var scope = new CompositeCommandScope("Sequence editor: Change handle value"))
							{
								selection.HeadHandle.Value = userInputValue;
								scope.CommitIfNonEmpty();
							}

							// If the user has not provided an acceptable value, the spinner has been reset - we need to update the GUI to display the new value.
							if (userInputValue != selection.HeadHandle.Value)
							{
								UpdateDurationFieldGUIFromModel();
							}
						}
						OnEndedChanges();
					}
					break;

				case SelectionType.Item:
					var duration = selection.HeadTrackItem.Length;
					if (selection.TrackItems.Count() == 1 && duration != userInputValue)
					{
						if (OnBeginningChanges("Sequence editor: Change item duration"))
						{
							using (var scope = new CompositeCommandScope("Sequence editor: Change item duration"))
							{
								this.SequenceEditor.ResizeItem(selection.HeadTrackItem, userInputValue);
								scope.CommitIfNonEmpty();
							}

							// If the user has not provided an acceptable value, the spinner has been reset - we need to update the GUI to display the new value.
							if (userInputValue != selection.HeadTrackItem.Length)
							{
								UpdateDurationFieldGUIFromModel();
							}
						}
						OnEndedChanges();
					}
					break;
			}
		}

		/// <summary>
		/// Disabled, with value 0, when there is no sequence or the player is dumping sound.
		/// Otherwise the range is 0 to the sequence's maximum play length, and the value is the
		/// player time in editing units.
		/// </summary>
		private void UpdatePreviewTimeFieldGUIFromModel()
		{
            using (updatingPreviewTimeSpinner.Set())
			{
				bool enablePreviewTimeNumericUpDown = false;
				if (currentSequence != null && !this.SequencePlayer.IsDumpingSound)
				{
					enablePreviewTimeNumericUpDown = true;
					SetupTimeNumericSpinner(previewTimeSpinner, true);
					previewTimeSpinner.Value = (decimal) this.sequenceEditor.Time.SecondsToEditingTimeUnit(this.SequencePlayer.Time);
				}
				else
				{
					previewTimeSpinner.Value = 0;
				}
				previewTimeSpinner.Enabled = enablePreviewTimeNumericUpDown;
			}
		}

		private void UpdatePreviewTimeSliderGUIFromModel()
		{
			var enablePreviewTimeSlider = currentSequence != null && !this.SequencePlayer.IsDumpingSound && currentSequence.PlayLength > 0;
			previewTimeSlider.Enabled = enablePreviewTimeSlider;
			if (enablePreviewTimeSlider)
			{
				// Inverse of the scroll handler. With Time 12, PlayStart 2 and PlayLength 8:
				// round(10 / 8 × 100) = 125, which is clamped to the slider maximum of 100. The
				// PlayLength > 0 test above keeps the division defined.
				var sliderValue = (int) Math.Round((this.SequencePlayer.Time - currentSequence.PlayStart) / currentSequence.PlayLength * 100);
				previewTimeSlider.Value = G2Math.Clamp(sliderValue, previewTimeSlider.Minimum, previewTimeSlider.Maximum);
			}
			else
			{
				previewTimeSlider.Value = 0;
			}
		}

		/// <summary>
		/// Builds a tag for the selection type, then each selected name followed by ";". For
		/// example, two items A and B give "Selection: (Items) A; B;". For nodes, the head node
		/// alone decides between "(Tracks)" and "(Groups)".
		/// </summary>
		private void UpdateSelectionLabelGUIFromModel()
		{
			StringBuilder sb = new StringBuilder("Selection: ");

			if (currentSequence == null)
			{
				sb.Append("None.");
			}
			else
			{
				Selection selection = this.sequenceEditor.Selection;
				switch (selection.Type)
				{
					case SelectionType.Empty:
						sb.Append("None.");
						break;

					case SelectionType.Handle:
						sb.Append("(Handles)");
						foreach (var selectedHandle in selection.Handles)
						{
							sb.Append(string.Format(" {0};", selectedHandle.Name));
						}
						break;

					case SelectionType.Item:
						sb.Append("(Items)");
						foreach (var selectedTrackItem in selection.TrackItems)
						{
							sb.Append(string.Format(" {0};", selectedTrackItem.Name));
						}
						break;

					case SelectionType.Node:
						if (selection.HeadNode is ITrack)
						{
							sb.Append("(Tracks)");
						}
						else
						{
							sb.Append("(Groups)");
						}
						foreach (var selectedNode in selection.Nodes)
						{
							sb.Append(string.Format(" {0};", selectedNode.Name));
						}
						break;
				}
			}

			selectionLabel.Text = sb.ToString();
		}

		/// <summary>
		/// Enabled only for exactly one handle or one item. Otherwise the value written is 0.
		/// setRange is false, so this method leaves the spinner's range alone.
		/// </summary>
		private void UpdateStartTimeFieldGUIFromModel()
		{
			bool enableStartTimeNumericUpDown;
            using (updatingStartTimeSpinner.Set())
			{
				enableStartTimeNumericUpDown = false;
				if (currentSequence != null && !this.SequencePlayer.IsDumpingSound)
				{
					SetupTimeNumericSpinner(startTimeSpinner, false);

					double value = 0f;
					switch (this.SequenceEditor.Selection.Type)
					{
						case SelectionType.Handle:
							if (this.SequenceEditor.Selection.Handles.Count() == 1)
							{
								value = this.SequenceEditor.Selection.HeadHandle.Time;
								enableStartTimeNumericUpDown = true;
							}
							break;

						case SelectionType.Item:
							if (this.SequenceEditor.Selection.TrackItems.Count() == 1)
							{
								value = this.SequenceEditor.Selection.HeadTrackItem.Start;
								enableStartTimeNumericUpDown = true;
							}
							break;
					}

					startTimeSpinner.Value = (decimal) this.SequenceEditor.Time.SecondsToEditingTimeUnit(value);
				}

				startTimeSpinner.Enabled = enableStartTimeNumericUpDown;
			}
		}

		/// <summary>
		/// The shared spinner shows a handle's value or an item's length. For handles, the new
		/// Decimal(1, 0, 0, false, 1) step is 0.1 and the range is ±10000. For Empty or Node
		/// selections the label reads "n/a", the time flag keeps its previous value, and the
		/// disabled spinner gets 0. The value is clamped to the spinner's current MinValue and
		/// MaxValue before it is written.
		/// </summary>
		private void UpdateDurationFieldGUIFromModel()
		{
			bool enableDurationNumericUpDown;
            using (updatingDurationSpinner.Set())
			{
				enableDurationNumericUpDown = false;
				if (currentSequence != null && !this.SequencePlayer.IsDumpingSound)
				{
					double value = 0f;

			        switch (this.SequenceEditor.Selection.Type)
			        {
			            case SelectionType.Empty:
			            case SelectionType.Node:
                            durationValueLabel.Text = "n/a";
			                break;

			            case SelectionType.Handle:
                            durationValueLabel.Text = "Value:";
			                if (this.SequenceEditor.Selection.Handles.Count() == 1)
			                {
			                    durationValueSpinner.DecimalPlaces = 2;
			                    durationValueSpinner.SmallChange = new Decimal(1, 0, 0, false, 1);
			                    durationValueSpinner.MinValue = -10000;
			                    durationValueSpinner.MaxValue = 10000;
                                value = this.SequenceEditor.Selection.HeadHandle.Value;
			                    enableDurationNumericUpDown = true;
			                }
			                durationValueNumericUpDownIsShowingTime = false;
			                break;

			            case SelectionType.Item:
                            durationValueLabel.Text = "Duration:";
			                if (this.SequenceEditor.Selection.TrackItems.Count() == 1)
			                {
			                    SetupTimeNumericSpinner(durationValueSpinner, true);

			                    value = this.SequenceEditor.Selection.HeadTrackItem.Length;
			                    enableDurationNumericUpDown = true;
			                }
			                durationValueNumericUpDownIsShowingTime = true;
			                break;
			        }

			        var clampedDuration = G2Math.Clamp(value, (double) durationValueSpinner.MinValue, (double) durationValueSpinner.MaxValue);
					if (durationValueNumericUpDownIsShowingTime)
					{
						durationValueSpinner.Value = (decimal) this.sequenceEditor.Time.SecondsToEditingTimeUnit(clampedDuration);
					}
					else
					{
						durationValueSpinner.Value = (decimal) clampedDuration;
					}
				}

				durationValueSpinner.Enabled = enableDurationNumericUpDown;
			}
		}

		/// <summary>
		/// Seconds get two decimals and the control's snap step. Frame units step by whole frames.
		/// Any other unit only triggers a debug failure and leaves the spinner as it was. setRange
		/// reads currentSequence, and every caller checks that it is non-null first.
		/// </summary>
		private void SetupTimeNumericSpinner(NumericSpinner numericUpDown, bool setRange)
		{
			switch (this.sequenceEditor.Time.EditingTimeUnit)
			{
				case TimeUnit.Seconds:
					numericUpDown.DecimalPlaces = 2;
					numericUpDown.SmallChange = (decimal) this.sequenceEditor.Time.SnapStep;
					break;
				case TimeUnit.Frames25FPS:
				case TimeUnit.Frames30FPS:
					numericUpDown.DecimalPlaces = 0;
					numericUpDown.SmallChange = 1;
					break;
				default:
					G2Debug.Fail("Unhandled time unit {0}", this.sequenceEditor.Time.EditingTimeUnit);
					break;
			}

            if (setRange)
            {
                numericUpDown.MinValue = 0;
                numericUpDown.MaxValue = (decimal)this.sequenceEditor.Time.SecondsToEditingTimeUnit(currentSequence.MaxPlayLength);
            }
		}

		/// <summary>
		/// Shows the control and copies the player time into it only while a sequence is set.
		/// Otherwise it hides the control. The status bar is refreshed in both cases.
		/// </summary>
		private void UpdateGUIFromModel()
		{
            if (CurrentSequenceEntity != null)
			{
				sequenceEditor.Show();
				sequenceEditor.CurrentTime = this.SequencePlayer.Time;
			}
			else
			{
				sequenceEditor.Hide();
			}

			UpdateStatusBar();
		}

		private void UpdateStatusBar()
		{
			UpdateSelectionLabelGUIFromModel();
			UpdateStartTimeFieldGUIFromModel();
			UpdateDurationFieldGUIFromModel();
			UpdatePreviewTimeFieldGUIFromModel();
			UpdatePreviewTimeSliderGUIFromModel();
		}

		private void CurrentSequenceEntity_ExtraDataChanged(RENNOTIX.Tools.Editor.Model.Entity entity, string extraDataKey)
		{
			UpdateGUIFromModel();
		}

		/// <summary>
		/// Saved view state for the double-click maximize toggle: the item that was maximized, the
		/// visible time range and its track height before maximizing.
		/// </summary>
		private ITrackItem lastMaximizedItem;
		private double lastZoomRangeMin;
		private double lastZoomRangeMax;
		private int lastTrackHeight;
		/// <summary>
		/// Only maximizable ItemBase items react, and their track item editor may consume the
		/// double click first. A second double click on the same item restores the saved zoom and
		/// track height. A double click on any other item saves the current view, from pixel 0 to
		/// DisplayWidth converted to seconds, and maximizes that item. If another item is already
		/// maximized, this overwrites the saved state with the maximized view.
		/// </summary>
		private void SequenceEditor_OnItemDoubleClicked(RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl sender, MouseEventArgs e, ITrackItem item, Rectangle itemRect)
		{
			ItemBase itemBase = item as ItemBase;
			if (itemBase == null || !itemBase.Maximizable)
			{
				return;
			}

			var trackItemEditor = itemBase.Editor as TrackItemEditorBase;
			if (trackItemEditor != null && trackItemEditor.HandleMouseDoubleClick(e, itemRect))
			{
				return;
			}

			if (item == lastMaximizedItem)
			{
				sequenceEditor.Timeline.ZoomToTimeRange(lastZoomRangeMin, lastZoomRangeMax);
				sequenceEditor.SetTrackHeight(item.Track, lastTrackHeight);
				lastMaximizedItem = null;
			}
			else
			{
				lastZoomRangeMin = sequenceEditor.Time.ClientPixelXToSeconds(0);
				lastZoomRangeMax = sequenceEditor.Time.ClientPixelXToSeconds(sequenceEditor.DisplayWidth);
				lastTrackHeight = sequenceEditor.GetItemRect(item).Height;
				sequenceEditor.MaximizeItem(item);
				lastMaximizedItem = item;
			}
		}

		#endregion
	}
}
