/*
 * Builds the sequence editor's toolbar and keyboard actions and carries out what each one does.
 * Initialize stores the editor control, player, copy/paste helper and engine service in static
 * fields, builds enable and check conditions from the player state and the editor selection, and
 * registers one DelegateAction per button in a toolbar group before attaching that group to the
 * ToolStrip. The handlers read the sequence from the selection manager's main selection each time
 * they run. They drive the player's time, playback, looping, preview and sound dumping, or create
 * track entities inside composite command scopes. Initialize must run before any handler, because
 * every handler reads the static fields it sets.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	static partial class SequenceEditorViewActions
	{
		/// <summary>
		/// Sets up the shared static state and the whole action set. Calling it again overwrites
		/// the static fields and builds new action groups.
		/// </summary>
		public static void Initialize(
			RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl control, SequencePlayer player, ToolStripEx toolbar)
		{
			G2Debug.AssertNotNull(control);
			G2Debug.AssertNotNull(player);
			G2Debug.AssertNotNull(toolbar);

			// Every handler below works through these static fields, so they must be set before
			// any action can fire.
			SequenceEditorViewActions.sequenceEditor = control;
			sequencePlayer = player;

			sequenceCopyPaste = new SequenceCopyPaste(control);
			engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();

			Actions = new ActionGroup(SEQUENCE_EDITOR_ID);
			// The toolbar group is built with Actions passed in, which links it to the group that
			// other code reads through the Actions property.
			toolbarActions = new ActionGroup(SEQUENCE_EDITOR_TOOLBAR_ID, string.Empty, Actions);

			// Button images are looked up by key in the SequenceEditorView resources, for example
			// "copyButton.Image". A key that is not found yields null, which leaves that action
			// without an image.
			var componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(SequenceEditorView));

			// Conditions

			var selectedCondition = new SequenceSelectedCondition();
			var previewingCondition = new SequencePreviewingCondition(player);
			var soundPreviewingCondition = new SequenceSoundPreviewingCondition(player);
			var playingCondition = new SequencePlayingCondition(player);
			var notPlayingCondition = new SequenceNotPlayingCondition(player);
			var exportingSoundCondition = new SequenceExportingSoundCondition(player);
			var notExportingSoundCondition = new SequenceNotExportingSoundCondition(player);

			// Typed selection conditions over the editor's own selection. Each one tests for a
			// selected item of the given interface.
			var itemSelected = new ItemSelectedCondition<ITrackItem>(sequenceEditor.Selection);

			// Editing actions are allowed only while the control is in the Idle state and are
			// disabled in any other SequenceControlState.
			var soundEditorState = SequenceEditorStateCondition.Allow(sequenceEditor,
				new[] { SequenceControlState.Idle });
			var itemSelectedAndSound = CompoundCondition.AND(soundEditorState, itemSelected);

			// Paste needs an Idle control plus either a selected track item or a selected track as
			// the target.
			var eventEditorCondition = CompoundCondition.AND(soundEditorState,
				CompoundCondition.OR(itemSelected,
					new ItemSelectedCondition<ITrack>(sequenceEditor.Selection)));

			// Delete needs an Idle control and some selected item, and the sequence itself must
			// not be selected. This keeps the sequence from being removed through this action.
			var itemSelectedCondition = CompoundCondition.AND(soundEditorState,
					new ItemSelectedCondition<ISelectionItem>(sequenceEditor.Selection),
					new ItemSelectedCondition<ISequence>(sequenceEditor.Selection, DesiredSelectionState.NOT_SELECTED));

			// Used by 2D audio, subtitle export and audio export. A sequence must be selected and
			// previewing, and playback must be stopped.
			var previewingNotPlayingCondition = CompoundCondition.AND(selectedCondition, previewingCondition, notPlayingCondition);
			var soundPreviewEditorCondition = CompoundCondition.AND(selectedCondition, notExportingSoundCondition);
			// Transport buttons need a selected sequence, no sound export running, and preview
			// mode on.
			var playingEditorCondition = CompoundCondition.AND(soundPreviewEditorCondition, previewingCondition);
			// Drives only the checked state of Play/Stop, so that button shows its pause image
			// while previewing and playing.
			var eventSelectedAndPlaying = CompoundCondition.AND(previewingCondition, playingCondition);

			// Buttons

			// Copy
			new DelegateAction(SEQUENCE_EDITOR_COPY_ID, "Copy Selected Item", toolbarActions, itemSelectedAndSound, sequenceCopyPaste.CopySelection) {
				Image = ((Image)(componentResourceManager.GetObject("copyButton.Image"))),
				Shortcut = Keys.Control | Keys.C
			};

			// Cut
			new DelegateAction(SEQUENCE_EDITOR_CUT_ID, "Cut Selected Item", toolbarActions, itemSelectedAndSound, sequenceCopyPaste.CutSelection) {
				Image = ((Image)(componentResourceManager.GetObject("cutButton.Image"))),
				Shortcut = Keys.Control | Keys.X
			};

			// Paste
			new DelegateAction(SEQUENCE_EDITOR_PASTE_ID, "Paste Copied/Cut Item", toolbarActions, eventEditorCondition, sequenceCopyPaste.Paste) {
				Image = ((Image)(componentResourceManager.GetObject("pasteButton.Image"))),
				Shortcut = Keys.Control | Keys.V
			};

			// Delete
			new DelegateAction(SEQUENCE_EDITOR_DELETE_ID, "Delete Selected Item", toolbarActions, itemSelectedCondition, sequenceEditor.DeleteSelection) {
				Image = ((Image)(componentResourceManager.GetObject("deleteSelectedButton.Image"))),
				Shortcut = Keys.Delete
			};

			// Add Group
			new DelegateAction(SEQUENCE_EDITOR_ADDGROUP_ID, "Create new Track Group", toolbarActions, selectedCondition, ShowAddGroupForm) {
				Image = ((Image)(componentResourceManager.GetObject("createNewGroupButton.Image")))
			};

			// Add Camera Track
			new DelegateAction(SEQUENCE_EDITOR_ADDCAMERATRACK_ID, "Add Camera track", toolbarActions, selectedCondition, AddCameraTrack) {
				// Add Camera track and Add Event track use plain letter keys with no modifier,
				// unlike Copy, Cut and Paste.
				Image = ((Image)(componentResourceManager.GetObject("addCameraTrackButton.Image"))),
				Shortcut = Keys.C
			};

			// Add Event Track
			new DelegateAction(SEQUENCE_EDITOR_ADDEVENTRACK_ID, "Add Event track", toolbarActions, selectedCondition, AddEventTrack) {
				Image = ((Image)(componentResourceManager.GetObject("addEventTrackButton.Image"))),
				Shortcut = Keys.E
			};

			// Toggle Preview
			new DelegateAction(SEQUENCE_EDITOR_TOGGLEPREVIEW_ID, "Toggle Sequence Preview Mode", toolbarActions, soundPreviewEditorCondition, TogglePreview) {
				// The checked state follows previewingCondition. Checked = false is only the
				// starting value.
				Image = ((Image)(componentResourceManager.GetObject("togglePreview.Image"))),
				Shortcut = Keys.P,
				IsCheckable = true,
				Checked = false,
				CheckedCondition = previewingCondition
			};

			// Rewind Preview
			new DelegateAction(SEQUENCE_EDITOR_REWIND_ID, "Rewind to Beginning of Sequence", toolbarActions, playingEditorCondition, Rewind) {
				Image = ((Image)(componentResourceManager.GetObject("skipPreviewToStartButton.Image"))),
				Shortcut = Keys.Up
			};

			// Step backwards Preview
			new DelegateAction(SEQUENCE_EDITOR_STEPBACK_ID, "Perform a Step backward", toolbarActions, playingEditorCondition, StepBackward) {
				Image = ((Image)(componentResourceManager.GetObject("rewindPreviewButton.Image"))),
				Shortcut = Keys.Left
			};

			// Stop/Play Preview
			new DelegateAction(SEQUENCE_EDITOR_PLAY_STOP_ID, "Play/Stop Sequence", toolbarActions, playingEditorCondition, PlayStop) {
				// The checked image (pause) and the unchecked image (play) swap with
				// eventSelectedAndPlaying, so the button shows the action that a click would
				// perform.
				CheckedImage = ((Image)(componentResourceManager.GetObject("pausePreviewButton.Image"))),
				UncheckedImage = ((Image)(componentResourceManager.GetObject("playPreviewButton.Image"))),
				Shortcut = Keys.Space,
				IsCheckable = true,
				Checked = true,
				CheckedCondition = eventSelectedAndPlaying
			};

			// Loop
			new DelegateAction(SEQUENCE_EDITOR_REPEAT_ID, "Repeat Playback", toolbarActions, playingEditorCondition, ToggleRepeatMode) {
				// No CheckedCondition is set here, so the check mark is not bound to
				// sequencePlayer.IsLooping by this code.
				Image = ((Image)(componentResourceManager.GetObject("loopPreviewButton.Image"))),
				Shortcut = Keys.R,
				IsCheckable = true,
				Checked = false
			};

			// Step forward Preview
			new DelegateAction(SEQUENCE_EDITOR_STEPFORWARD_ID, "Perform a Step forward", toolbarActions, playingEditorCondition, StepForward) {
				Image = ((Image)(componentResourceManager.GetObject("fastforwardPreviewButton.Image"))),
				Shortcut = Keys.Right
			};

			// Go to End Preview
			new DelegateAction(SEQUENCE_EDITOR_GOTOEND_ID, "Go to End of Sequence", toolbarActions, playingEditorCondition, GoToEnd) {
				Image = ((Image)(componentResourceManager.GetObject("skipPreviewToEndButton.Image"))),
				Shortcut = Keys.Down
			};

			// 2D Audio
			new DelegateAction(SEQUENCE_EDITOR_2DAUDIO_ID, "Toggle Audio Preview Mode", toolbarActions, previewingNotPlayingCondition, Toggle2DAudio) {
				Image = ((Image)(componentResourceManager.GetObject("toolbar2DSoundButton.Image"))),
				Shortcut = Keys.A,
				IsCheckable = true,
				Checked = false,
				CheckedCondition = soundPreviewingCondition
			};

			// Export Subtitles
			new DelegateAction(SEQUENCE_EDITOR_EXPORTSUBTITLES_ID, "Export Sequence Subtitles", toolbarActions, previewingNotPlayingCondition, ExportSubtitles) {
				Image = ((Image)(componentResourceManager.GetObject("exportSubtitles.Image")))
			};

			// Start/Stop Export Audio
			new DelegateAction(SEQUENCE_EDITOR_EXPORTAUDIO_ID, "Export Sequence Audio to File", toolbarActions, previewingNotPlayingCondition, StartStopExportAudio) {
				// One checkable action both starts and stops the export. Its check mark follows
				// exportingSoundCondition.
				Image = ((Image)(componentResourceManager.GetObject("toolbarSoundDump.Image"))),
				IsCheckable = true,
				Checked = false,
				CheckedCondition = exportingSoundCondition
			};

			// AddNonActionToolbarItems is passed as a callback to append items that are not
			// actions once the action buttons are on the strip.
			toolbarActions.RegisterToolStrip(toolbar, AddNonActionToolbarItems);
		}

		/// <summary>
		/// Appends two clickable labels, one for the audio export directory and one for the time
		/// unit, then inserts separators across the whole strip. Both labels subscribe to change
		/// events, so they stay current when the value changes elsewhere.
		/// </summary>
		private static void AddNonActionToolbarItems(ToolStrip toolbar)
		{
			// A null or empty directory is shown as "<not set>". The same rule is applied again
			// when the directory changes.
			var audioExportTargetDirectory = new ToolStripLabel
			{
				Text = string.IsNullOrEmpty(sequencePlayer.SoundDumpingDirectory) ? "<not set>" : sequencePlayer.SoundDumpingDirectory,
				RightToLeft = RightToLeft.Yes,
				ToolTipText = "Click to pick a Target Directory for exported Audio Files"
			};
			audioExportTargetDirectory.Click += AudioExportTargetDirectoryOnClick;
			sequencePlayer.SoundDumpingDirectoryChanged +=
				(_, newDirectory) =>
				{
					// Keeps the label in step when the player's directory is changed by
					// StartStopExportAudio or by the label's own click.
					audioExportTargetDirectory.Text = string.IsNullOrEmpty(newDirectory) ? "<not set>" : newDirectory;
				};
			toolbar.Items.Add(audioExportTargetDirectory);

			toolbar.Items.Add(new ToolStripSeparator());

			var timeUnit = new ToolStripLabel
			{
				Text = sequenceEditor.Time.EditingTimeUnit.ToText(),
				ToolTipText = "Click to switch the Timeline Unit"
			};
			timeUnit.Click += TimeUnitOnClick;
			sequenceEditor.Time.TimeUnitChanged +=
				(_, newTimeUnit) => timeUnit.Text = newTimeUnit.ToText();
			toolbar.Items.Add(timeUnit);

			// Runs after the labels are added, so the scan covers every item on the strip.
			AddSeparators(toolbar);
		}

		/// <summary>
		/// Inserts a separator after each item whose Name equals one of four action ids, which
		/// splits the strip into editing, track, preview and transport sections. The match depends
		/// on toolbar item names being equal to the action id constants.
		/// </summary>
		private static void AddSeparators(ToolStrip toolbar)
		{
			for (var i = 0; i < toolbar.Items.Count; i++)
			{
				switch (toolbar.Items[i].Name)
				{
				case SEQUENCE_EDITOR_PASTE_ID:
				case SEQUENCE_EDITOR_ADDEVENTRACK_ID:
				case SEQUENCE_EDITOR_TOGGLEPREVIEW_ID:
				case SEQUENCE_EDITOR_GOTOEND_ID:
					// The pre-increment moves the index onto the new separator, and the loop's own
					// increment then steps past it. For example, with Paste at index 2 the
					// separator goes in at 3 and the scan resumes at 4, so it never re-checks the
					// inserted item.
					toolbar.Items.Insert(++i, new ToolStripSeparator());
					break;
				}
			}
		}

		/// <summary>
		/// Cycles to the next time unit and wraps at the end. The label text changes through the
		/// TimeUnitChanged subscription.
		/// </summary>
		private static void TimeUnitOnClick(object sender, EventArgs eventArgs)
		{
			sequenceEditor.Time.EditingTimeUnit = sequenceEditor.Time.EditingTimeUnit.IncrementWithWrap();
		}

		private static void AudioExportTargetDirectoryOnClick(object sender, EventArgs eventArgs)
		{
			var targetDirectory = SelectSoundExportDirectory();
			// A cancelled dialog returns an empty string, which leaves the current directory as it
			// is.
			if (string.IsNullOrEmpty(targetDirectory))
			{
				return;
			}

			((ToolStripLabel)sender).Text = sequencePlayer.SoundDumpingDirectory = targetDirectory;
		}

		public static ActionGroup Actions { get; private set; }

		/// <summary>
		/// Queried again on every access, so several reads in one handler each call the selection
		/// manager. First() throws if the main selection holds no ISequence.
		/// </summary>
		private static ISequence SelectedSequence
		{
			get
			{
				var selectedSequence = SelectionManager.Instance.GetMainSelection<ISequence>().First();
				return selectedSequence;
			}
		}

		private static SequenceEntityWrapper SelectedSequenceEntityWrapper
		{
			get
			{
				var selectedSequenceEntity = SelectionManager.Instance.GetMainSelection<SequenceEntityWrapper>().First();
				return selectedSequenceEntity;
			}
		}

		/// <summary>
		/// Resolves through the selected SequenceEntityWrapper, which likewise must be present in
		/// the main selection.
		/// </summary>
		private static Entity SelectedSequenceEntity
		{
			get
			{
				return SelectedSequenceEntityWrapper.EntityInstance;
			}
		}

		private static void ShowAddGroupForm()
		{
			AddGroupForm.ShowDialog(SelectedSequence, sequenceEditor);
		}

		/// <summary>
		/// A render destination is needed only when the sequence has a camera track and the player
		/// is in preview mode.
		/// </summary>
		private static bool IsRenderDestinationEntityInSceneRequired()
		{
			return SelectedSequence.HasCameraTrack() && sequencePlayer.IsPreviewing;
		}

		/// <summary>
		/// True when the current document's scene has at least one entity of the given resource
		/// type.
		/// </summary>
		private static bool IsRenderDestinationEntityInScene()
		{
			return Workspace.Instance.CurrentDocument.SceneEntity
				.FindEntitiesByResourceType(new ResourceID("[modules:/runtime.render.moduleinfo?ZRenderDestinationScreenEntity.class].entitytype")).Any();
		}

		/// <summary>
		/// Checks the camera track constraint and makes the document modifiable, showing a dialog
		/// on failure, before any change is made. The track and an optional render destination
		/// entity are then created inside one composite command scope.
		/// </summary>
		private static void AddCameraTrack()
		{
			var sequenceEntity = SelectedSequenceEntity;
			var checkResult = SequenceEditorConstraints.CheckCreateCameraTrackConstraint(SelectedSequence, sequenceEntity);
			checkResult = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(checkResult);
			if (!checkResult.IsAllowed)
			{
				return;
			}

			using (var compositeScope = new CompositeCommandScope("Sequence editor: Add Camera Selection track"))
			{
				var entityTypeId = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZRenderDestinationTrack.class].entitytype");
				var cameraTrackEntity = SequenceEditorService.Instance.Bindings.CreateEntity(sequenceEntity, entityTypeId, "Active Camera Track");
				if (cameraTrackEntity == null)
				{
					// Returning here leaves the scope without Commit being called.
					return;
				}

				ITrack cameraTrack = new RenderDestinationTrackWrapper(cameraTrackEntity, SelectedSequence);
				SelectedSequence.InsertNode(cameraTrack, null);

				// The render destination entity is added inside the same scope, so it is committed
				// together with the camera track.
				if (!IsRenderDestinationEntityInScene())
				{
					if (PromptForAddingRenderDestinationEntity())
					{
						AddRenderDestinationEntity(sequenceEntity);
					}
				}
				compositeScope.Commit();
			}
		}

		/// <summary>
		/// Adds a 'RenderDestinationScreen' entity if the user says 'Yes'.
		/// </summary>
		/// <remarks>
		/// The CommandScope is handled outside this method.
		/// </remarks>
		/// <returns>true if the user's answer was 'Yes'. False otherwise.</returns>
		private static bool AddRenderDestinationEntityIfDesired()
		{
			// The user is asked before the constraint check, so a "No" answer skips the check and
			// any warning.
			var shallAdd = PromptForAddingRenderDestinationEntity();
			if (!shallAdd)
			{
				return false;
			}

			var sequenceEntity = SelectedSequenceEntity;
			var checkResult = SequenceEditorConstraints.CheckEditSequenceConstraint(sequenceEntity);
			// Unlike AddCameraTrack, this uses the variant without a dialog and shows its own
			// warning with the check's ErrorText.
			checkResult = Workspace.Instance.CurrentDocument.TryEnsureModifiable(checkResult);
			if (!checkResult.IsAllowed)
			{
				Dialog.ShowWarning(string.Format("Error adding the RenderDestinationScreen entity:\n\n{0}",
					checkResult.ErrorText));
				return false;
			}

			AddRenderDestinationEntity(sequenceEntity);

			return true;
		}

		private static bool PromptForAddingRenderDestinationEntity()
		{
			const string questionCaption = "RenderDestinationScreen entity missing";
			const string questionText = "This sequence contains a camera track but the current scene does not contain a RenderDestinationScreen entity.\n" +
										"Previewing or video exporting will not work unless one is added.";
			var possibleAnswers = new[]
			{
				"Add a RenderDestinationScreen entity automatically",
				"Do not add one"
			};
			var defaultAnswer = possibleAnswers[0];

			var question = new DialogQuestion(questionCaption, questionText, possibleAnswers, defaultAnswer);
			// The result is compared with 0, the index of the first entry in possibleAnswers.
			var result = Dialog.Ask(question);
			// Only the first answer counts as agreement; any other result is treated as "do not
			// add".
			if (result != 0)
			{
				return false;
			}
			return true;
		}

		private static void AddRenderDestinationEntity(Entity sequenceEntity)
		{
			var entityTypeId = new ResourceID("[modules:/runtime.render.moduleinfo?ZRenderDestinationScreenEntity.class].entitytype");
			// The entity is created under the sequence entity's file root rather than under the
			// sequence, and always gets this fixed name.
			SequenceEditorService.Instance.Bindings.CreateEntity(sequenceEntity.GetFileRoot(), entityTypeId, "RenderDestinationScreen ___autocreated by Sequence Editor");
		}

		/// <summary>
		/// Follows the same check and then scope pattern as AddCameraTrack, but Commit is called
		/// only when the entity was created, and no render destination is involved.
		/// </summary>
		private static void AddEventTrack()
		{
			var sequenceEntity = SelectedSequenceEntity;
			var checkResult = SequenceEditorConstraints.CheckEditSequenceConstraint(sequenceEntity);
			checkResult = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(checkResult);
			if (!checkResult.IsAllowed)
			{
				return;
			}

			using (var compositeScope = new CompositeCommandScope("Sequence editor: Add Event track"))
			{
				// Builds the resource id with the AsResourceID string extension instead of the
				// ResourceID constructor used elsewhere.
				var entityTypeId = "[modules:/runtime.sequence2.moduleinfo?ZEventTrack.class].entitytype".AsResourceID();
				var eventTrackEntity = SequenceEditorService.Instance.Bindings.CreateEntity(sequenceEntity, entityTypeId, "Event Track");
				if (eventTrackEntity != null)
				{
					ITrack eventTrack = new EventTrackWrapper(eventTrackEntity, SelectedSequence);
					SelectedSequence.InsertNode(eventTrack, null);
					compositeScope.Commit();
				}
			}
		}

		private static void TogglePreview()
		{
			sequencePlayer.IsPreviewing = !sequencePlayer.IsPreviewing;
		}

		/// <summary>
		/// Moves the playhead to the sequence's PlayStart without changing the playing state.
		/// </summary>
		private static void Rewind()
		{
			sequencePlayer.Time = SelectedSequence.PlayStart;
		}

		private static void StepBackward()
		{
			// Moves back by one unit of the current timeline unit, with no clamping here. At 25
			// FPS the step is 0.04 s, so a time of 2.0 becomes 1.96.
			var steppedTimeValue = sequencePlayer.Time - GetTimeStepSeconds(sequenceEditor.Time.EditingTimeUnit);
			sequencePlayer.Time = steppedTimeValue;
		}

		/// <summary>
		/// Checks first whether a render destination is needed and missing. If the user declines or
		/// the document check fails, playback is not toggled at all.
		/// </summary>
		private static void PlayStop()
		{
			if (IsRenderDestinationEntityInSceneRequired() && !IsRenderDestinationEntityInScene())
			{
				// This path calls AddRenderDestinationEntityIfDesired outside any composite
				// command scope.
				if (!AddRenderDestinationEntityIfDesired())
				{
					return;
				}
			}

			// For sequences with a camera track, engine game output is enabled while not stopped,
			// and the engine play mode is set to Stopped before playback is toggled.
			if (SelectedSequence.HasCameraTrack())
			{
				engineService.Master.GameOutputEnabledWhileNotStopped = true;
				engineService.Master.PlayMode = PlayMode.Stopped;
			}

			if (sequencePlayer.IsPlaying)
			{
				sequencePlayer.Stop();
			}
			else
			{
				// Plays over the sequence's whole play range, from PlayStart to PlayEnd().
				sequencePlayer.Play(SelectedSequence.PlayStart, SelectedSequence.PlayEnd());
			}
		}

		private static void ToggleRepeatMode()
		{
			sequencePlayer.IsLooping = !sequencePlayer.IsLooping;
		}

		private static void StepForward()
		{
			// The mirror of StepBackward. At 30 FPS one step adds about 0.0333 s.
			var steppedTimeValue = sequencePlayer.Time + GetTimeStepSeconds(sequenceEditor.Time.EditingTimeUnit);
			sequencePlayer.Time = steppedTimeValue;
		}

		private static void GoToEnd()
		{
			// Sets the playhead to PlayEnd(), the same end value used by PlayStop and the exports.
			sequencePlayer.Time = SelectedSequence.PlayEnd();
		}

		private static void Toggle2DAudio()
		{
			sequencePlayer.Force2DSounds = !sequencePlayer.Force2DSounds;
		}

		/// <summary>
		/// Writes the audio items of the selected sequence that fall in its play range to a SubRip
		/// (.srt) file chosen by the user: one entry per item, timed relative to the play start and
		/// showing the item's text.
		/// </summary>
		private static void ExportSubtitles()
		{
			var sequence = SelectedSequence;
			double playStart = sequence.PlayStart;
			double playEnd = sequence.PlayEnd();
			// Keeps items that overlap the play range even partly. With a range of 10–20, an item
			// from 8 to 12 is kept, while an item starting at 20 is dropped because its Start is
			// not below playEnd.
			var items = sequence.GetSubNodesRecursive().OfType<AudioTrackWrapper>()
				.SelectMany(track => track.Items)
				.Where(item => item.Start < playEnd && item.Start + item.Length > playStart)
				.OrderBy(item => item.Start)
				.ToList();

			// The suggested file name is the sequence name with the .srt extension.
			using (var saveDialog = new SaveFileDialog { Filter = "SubRip subtitles (*.srt)|*.srt", FileName = sequence.Name + ".srt" })
			{
				// If the dialog is cancelled, nothing is written.
				if (saveDialog.ShowDialog(sequenceEditor) != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}

				var text = new System.Text.StringBuilder();
				for (int i = 0; i < items.Count; ++i)
				{
					// Clips each item to the play range and shifts it to start at zero. An item
					// from 8 to 12 with a range starting at 10 becomes 0 to 2.
					double start = Math.Max(items[i].Start, playStart) - playStart;
					double end = Math.Min(items[i].Start + items[i].Length, playEnd) - playStart;
					// Each entry is a 1-based counter, the time line, the text and a blank line.
					// An empty item list produces an empty file.
					text.AppendLine((i + 1).ToString());
					text.AppendLine(FormatSubtitleTime(start) + " --> " + FormatSubtitleTime(end));
					text.AppendLine(items[i].DisplayText);
					text.AppendLine();
				}
				// WriteAllText replaces any existing file at the chosen path.
				System.IO.File.WriteAllText(saveDialog.FileName, text.ToString());
			}
		}

		/// <summary>
		/// Rounds to whole milliseconds and formats as hh:mm:ss,mmm. For example, 3725.5 s becomes
		/// 3725500 ms, which formats as "01:02:05,500". Hours come from TotalHours, so values past
		/// 24 hours keep counting instead of wrapping.
		/// </summary>
		private static string FormatSubtitleTime(double seconds)
		{
			var time = TimeSpan.FromMilliseconds(Math.Round(seconds * 1000));
			return string.Format("{0:00}:{1:00}:{2:00},{3:000}", (int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds);
		}

		private static void StartStopExportAudio()
		{
			// The same action stops a running dump, so one click starts the export and the next
			// one ends it.
			if (sequencePlayer.IsDumpingSound)
			{
				sequencePlayer.StopSoundDumping();
				return;
			}

			// do we have a directory?
			if (string.IsNullOrEmpty(sequencePlayer.SoundDumpingDirectory))
			{
				// no -> ask the user
				var directory = SelectSoundExportDirectory();
				if (string.IsNullOrEmpty(directory))
				{
					return;
				}
				sequencePlayer.SoundDumpingDirectory = directory;
				
			}

			// Dumps sound over the same PlayStart to PlayEnd() range that PlayStop plays.
			sequencePlayer.StartSoundDumping(SelectedSequence.PlayStart, SelectedSequence.PlayEnd());
		}

		/// <summary>
		/// Pre-selects the current dump directory if one is set, and returns an empty string when
		/// the dialog is cancelled. Callers treat that empty string as "no change".
		/// </summary>
		private static string SelectSoundExportDirectory()
		{
			using (var folderBrowser = new FolderBrowserDialog
			{
				Description = "Please select the Directory to save exported Sound Files in",
				RootFolder = Environment.SpecialFolder.MyComputer
			})
			{
				if (!string.IsNullOrEmpty(sequencePlayer.SoundDumpingDirectory))
				{
					folderBrowser.SelectedPath = sequencePlayer.SoundDumpingDirectory;
				}

				return folderBrowser.ShowDialog(sequenceEditor) == System.Windows.Forms.DialogResult.OK
					? folderBrowser.SelectedPath
					: string.Empty;
			}
		}

		/// <summary>
		/// Gives the length in seconds of one step in the given timeline unit.
		/// </summary>
		private static double GetTimeStepSeconds(TimeUnit timeUnit)
		{
			switch (timeUnit)
			{
			case TimeUnit.Seconds:
				return 1;

			case TimeUnit.Frames25FPS:
				return 1.0 / 25;

			case TimeUnit.Frames30FPS:
				return 1.0 / 30;
			}
			// Any other unit fails the debug check and returns 0, so a step forward or back leaves
			// the time unchanged.
			G2Debug.Fail("Unhandled time unit {0}", timeUnit);
			return 0;
		}

		/// <summary>
		/// Set only by Initialize and shared by all handlers.
		/// </summary>
		private static RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl sequenceEditor;
		private static SequencePlayer sequencePlayer;
		private static SequenceCopyPaste sequenceCopyPaste;
		private static IEngineService engineService;

		private static ActionGroup toolbarActions;

		/// <summary>
		/// These ids name the actions and are also matched against toolbar item names in
		/// AddSeparators.
		/// </summary>
		private const string SEQUENCE_EDITOR_ID = "SequenceEditor";
		private const string SEQUENCE_EDITOR_TOOLBAR_ID = "SequenceEditor.Toolbar";

		private const string SEQUENCE_EDITOR_COPY_ID = "SequenceEditor.CopySelectedItem";
		private const string SEQUENCE_EDITOR_CUT_ID = "SequenceEditor.CutSelectedItem";
		private const string SEQUENCE_EDITOR_DELETE_ID = "SequenceEditor.DeleteSelectedItem";
		private const string SEQUENCE_EDITOR_PASTE_ID = "SequenceEditor.PasteItem";

		private const string SEQUENCE_EDITOR_ADDGROUP_ID = "SequenceEditor.CreateNewGroup";
		private const string SEQUENCE_EDITOR_ADDCAMERATRACK_ID = "SequenceEditor.AddCameraTrack";
		private const string SEQUENCE_EDITOR_ADDEVENTRACK_ID = "SequenceEditor.AddEventTrack";

		private const string SEQUENCE_EDITOR_TOGGLEPREVIEW_ID = "SequenceEditor.TogglePreview";
		private const string SEQUENCE_EDITOR_REWIND_ID = "SequenceEditor.Rewind";
		private const string SEQUENCE_EDITOR_STEPBACK_ID = "SequenceEditor.StepBack";
		private const string SEQUENCE_EDITOR_PLAY_STOP_ID = "SequenceEditor.Play_Stop";
		private const string SEQUENCE_EDITOR_REPEAT_ID = "SequenceEditor.Repeat";
		private const string SEQUENCE_EDITOR_STEPFORWARD_ID = "SequenceEditor.StepForward";
		private const string SEQUENCE_EDITOR_GOTOEND_ID = "SequenceEditor.GoToEnd";

		private const string SEQUENCE_EDITOR_2DAUDIO_ID = "SequenceEditor.Force2DAudio";
		private const string SEQUENCE_EDITOR_EXPORTSUBTITLES_ID = "SequenceEditor.ExportSubtitles";
		private const string SEQUENCE_EDITOR_EXPORTAUDIO_ID = "SequenceEditor.ExportAudio";

		private const Keys SHORTCUT_COPY				= Keys.Control | Keys.C;
		private const Keys SHORTCUT_CUT					= Keys.Control | Keys.X;
		private const Keys SHORTCUT_PASTE				= Keys.Control | Keys.V;
		private const Keys SHORTCUT_DELETE				= Keys.Delete;

		private const Keys SHORTCUT_ADDCAMERATRACK		= Keys.C;
		private const Keys SHORTCUT_ADDEVENTTRACK		= Keys.E;

		private const Keys SHORTCUT_TOGGLEPREVIEW		= Keys.P;
		private const Keys SHORTCUT_REWIND				= Keys.Up;
		private const Keys SHORTCUT_STEPBACKWARD		= Keys.Left;
		private const Keys SHORTCUT_PLAY_STOP			= Keys.Space;
		private const Keys SHORTCUT_REPEAT				= Keys.R;
		private const Keys SHORTCUT_STEPFORWARD			= Keys.Right;
		private const Keys SHORTCUT_GOTOEND				= Keys.Down;

		private const Keys SHORTCUT_FORCE2DAUDIO		= Keys.A;
	}
}
