/*
 * Keeps this trajectory track in step with the transform of its target entity while the sequence
 * is previewing: each time the target moves, key frames are written into the enabled curve
 * trajectory items at the player's current time. The constructor subscribes to the parent track
 * group's property changes so the listener follows a retargeted entity, and Dispose removes both
 * the listener and that subscription. The parent is always cast to EntityTrackGroupWrapper. The
 * context menu adds a toggle for the restore-after-end property and a command that asks the engine
 * for the first frame transform and copies it to the clipboard, showing a modal busy dialog until
 * the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.Connection.RemoteCallManager;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model.Constraints;
namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Base class for all transform track wrappers.<para/>
    /// This class contains all the features that are shared across all transform tracks.
    /// </summary>
	internal abstract class TrajectoryTrackWrapperBase : EntityTrackWrapperBase
    {
        /// <summary>
        /// Used only to Post the engine reply on to
        /// OnGetFirstTransformOfTrajectoryItemCompletedMainThread.
        /// </summary>
        private readonly SafeAsyncOperation aop = SafeAsyncOperationManager.CreateOperation(null);
        /// <summary>
        /// Entity property behind RestoreValueOnEnd.
        /// </summary>
        private const string RESTORE_VALUE_PROPERTYNAME = "m_bRestoreValueAfterEnd";
        /// <summary>
        /// Set by the dialog's cancel click and read in the engine completion callback; volatile
        /// makes a write in one place visible when the other reads it.
        /// </summary>
        private volatile bool cancelAsyncOperation = false;
        /// <summary>
        /// Created for each copy request and set back to null by whichever comes first, the cancel
        /// handler or the completion handler.
        /// </summary>
        private BusyDialog busyDialog;
        public abstract bool CanBeAddedToEntityTrackGroup(EntityTrackGroupWrapper entityWrapper);

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        protected TrajectoryTrackWrapperBase(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
            ((EntityTrackGroupWrapper)Parent).EntityInstance.EntityPropertyChanged += OnTrackGroupEntityPropertyChanged;
            // UpdateTransformListening only adds a listener while previewing, so outside preview
            // this call attaches nothing.
            UpdateTransformListening(GetTargetEntity());
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a second Dispose from removing the listener and the event
            // handler again.
            if (disposing && !IsDisposed)
            {
                // With null, this only removes the current listener.
                UpdateTransformListening(null);
                ((EntityTrackGroupWrapper)Parent).EntityInstance.EntityPropertyChanged -= OnTrackGroupEntityPropertyChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds context commands to the provided list.
        /// </summary>
        /// <param name="editor">The sequence editor control.</param>
        /// <param name="hitTestInfo">The hit test info of the mouse position.</param>
        /// <param name="commands">The list where context commands are added to.</param>
        public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo,
            List<ToolStripItem> commands)
        {
            base.AddContextCommandsToList(editor, hitTestInfo, commands);

            // The toggle is offered only when the click hit the track background.
            if (hitTestInfo.Area == HitTestArea.TrackBackground)
            {
                // Command for End properties.
                ToolStripMenuItem commandKeepEndValue = new ToolStripMenuItem("Keep Value After End", null,
                    (param0, param1) =>
                    {
                        // Check entity constraints.
                        var changeEntityResult = EntityConstraints.CheckChangeEntitiesConstraint(new[] { EntityInstance });
                        // This may show a dialog; if the change is still not allowed, the property
                        // is left as it was.
                        changeEntityResult = DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(changeEntityResult);
                        if (!changeEntityResult.IsAllowed)
                        {
                            return;
                        }

                        // The setter writes through CoreEntityCommands; Invalidate repaints the
                        // track so the new EndText appears.
                        RestoreValueOnEnd = !RestoreValueOnEnd;
                        editor.Invalidate();
                    });
                // The check mark is the inverse of the property: it is checked when the value is
                // kept, meaning RestoreValueOnEnd is false.
                commandKeepEndValue.Checked = !RestoreValueOnEnd;

                commands.Add(new ToolStripSeparator());
                commands.Add(commandKeepEndValue);
                commands.Add(new ToolStripSeparator());
            }

            #region DEBUG COMMANDS

            // Added for every hit area, not just the background.
            var copyFirstTransformCommand = new ToolStripMenuItem("Copy First Frame Transform", null, CopyFirstTransformToClipboard);
            commands.Add(copyFirstTransformCommand);

            #endregion
        }

        /// <summary>
        /// Gets the end text that is displayed on the timeline track tail.
        /// </summary>
        public override string EndText
        {
            get
            {
                // Shows the base tail text when the value is restored at the end; otherwise it
                // shows "Keep value".
                if (RestoreValueOnEnd)
                {
                    return base.EndText;
                }
                else
                {
                    return "Keep value";
                }
            }
        }

        /// <summary>
        /// Sets a new resource for this track wrapper.
        /// </summary>
        protected override void SetResourceProperty(Entity entity, ResourceID resource)
        {
            // The given ID is not stored as is; the ID derived from it with "animation" and
            // "CutSequence" goes into m_animationResourceID.
            ResourceID realAnimationID = resource.CreateDerivedResourceID("animation", "CutSequence");
            CoreEntityCommands.SetProperty(entity, "m_animationResourceID", realAnimationID);
        }

        /// <summary>
        /// The method is called when preview enable changes.
        /// </summary>
        protected override void PreviewEnableChanged(bool enable)
        {
            base.PreviewEnableChanged(enable);
            // Listening depends on IsPreviewing, so turning preview on attaches the listener and
            // turning it off removes it.
            UpdateTransformListening(GetTargetEntity());
        }

        protected bool RestoreValueOnEnd
        {
            get
            {
                return (bool)(EntityInstance.GetPropertyValue(RESTORE_VALUE_PROPERTYNAME));
            }
            set
            {
                // The scope marks the property write as triggered by this wrapper for as long as
                // the command runs.
                using (propertyChangeIsTriggeredBySelf.Set())
                    CoreEntityCommands.SetProperty(EntityInstance, RESTORE_VALUE_PROPERTYNAME, value);
            }
        }

        #region DEBUG COMMANDS

        private void CopyFirstTransformToClipboard(object sender, EventArgs e)
        {
            // Clears any earlier cancel, so an old cancel cannot drop this reply.
            cancelAsyncOperation = false;
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            // Errors are ignored and the reply is passed to the completion callback; the argument
            // is the scoped ER64 of this track's entity.
            engineService.ActiveEngine.Connection.BeginCallIgnoreErrors("GetFirstTransformOfTrajectoryTrack", OnGetFirstTransformOfTrajectoryItemCompleted, engineService.ActiveEngine.CalculateScopedER64(EntityInstance));

            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            busyDialog = new BusyDialog();
            busyDialog.cancelButton.Click += CancelOperation;
            // ShowDialog blocks here until the cancel handler or the completion handler hides the
            // dialog.
            busyDialog.ShowDialog(panelService.MainForm);
        }

        private void CancelOperation(object sender, EventArgs e)
        {
            // A reply that arrives after this point is dropped by the check in the completion
            // callback.
            cancelAsyncOperation = true;
            busyDialog.Hide();
            busyDialog.Dispose();
            busyDialog = null;
        }

        private void OnGetFirstTransformOfTrajectoryItemCompleted(object returnValue, bool failed)
        {
            if (!cancelAsyncOperation)
            {
                aop.Post(OnGetFirstTransformOfTrajectoryItemCompletedMainThread, returnValue);
            }
        }

        private void OnGetFirstTransformOfTrajectoryItemCompletedMainThread(object returnValue)
        {
            // A result that is not a Matrix43 only closes the dialog and leaves the clipboard
            // unchanged.
            if (!(returnValue is Matrix43))
            {
                busyDialog.Hide();
                busyDialog.Dispose();
                busyDialog = null;
                return;
            }
            var matrix = (Matrix43)returnValue;
            // The Euler text is placed on the clipboard both as typed Matrix43 data and as plain
            // text.
            string transformText = matrix.ToEulerFormat(true);

            ClipboardData data = new ClipboardData(Matrix43.typeID, transformText);

            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            ClipboardUtil.SafeSetData(panelService.MainForm, data, transformText);
            
            busyDialog.Hide();
            busyDialog.Dispose();
            busyDialog = null;
        }

        #endregion

        private Entity currentlyListenedTargetEntity;
        
        private void OnTrackGroupEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
        {
            EntityTrackGroupWrapper trackGroup = (EntityTrackGroupWrapper)Parent;
            // Only a change to the group's target-entity property moves the listener.
            if (trackGroup != null && propertyName == trackGroup.TargetEntityPropertyName)
            {
                UpdateTransformListening(GetTargetEntity());
            }
        }

        /// <summary>
        /// The old listener is always removed first, so at most one target entity is listened to at
        /// a time.
        /// </summary>
        private void UpdateTransformListening(Entity newTargetEntity)
        {
            if (currentlyListenedTargetEntity != null)
            {
                CoreEntityCommands.RemoveTransformListener(currentlyListenedTargetEntity);
                currentlyListenedTargetEntity = null;
            }

            if (newTargetEntity != null && SequenceEntityWrapper.IsPreviewing)
            {
                CoreEntityCommands.AddTransformListener(newTargetEntity, TransformChanged);
                currentlyListenedTargetEntity = newTargetEntity;
            }
        }

        private bool TransformChanged(object value, bool bSetToDefault)
        {
            // A reset to default returns false and writes no key frame.
            if (bSetToDefault)
            {
                return false;
            }

            G2Debug.Assert(SequenceEntityWrapper.IsPreviewing);
            double time = SequenceEntityWrapper.SequencePlayer.Time;
            // Walks the items that lie under the player's current time.
            foreach (ITrackItem item in GetItemCollectionFromTime(time))
            {
                // Only curve trajectory items on enabled tracks receive key frames.
                if (item is CurveTrajectoryItem && ((TrackBase)item.Track).Enabled)
                {
                    var trajectoryItem = (CurveTrajectoryItem)item;

                    // Convert the world space to item's object space
                    Matrix43 objectToParent = (Matrix43)value * trajectoryItem.GetParentTransformFromCoordinateSpace(ItemCoordinateSpace.ObjectToParent);

                    // Convert the object space to item's target parent space where we set the key frame
                    Matrix43 trackVariableParentToTargetParent = objectToParent * trajectoryItem.GetParentTransformFromCoordinateSpace(trajectoryItem.CoordinateSpace).Inverse;

                    ((CurveTrajectoryItem)item).SetKeyFrame(time, trackVariableParentToTargetParent);
                }
            }

            // Returns true after the loop, even when no item was keyed.
            return true;
        }
    }
}
