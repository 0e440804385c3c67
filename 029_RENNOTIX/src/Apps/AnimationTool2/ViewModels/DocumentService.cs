/*
 * Keeps the collection of open animation documents, runs their saves through source-control
 * checkout, and defines the undo operations for event, track and property edits. DocumentService
 * looks up an already open document by case-insensitive path before creating or deserializing a
 * new one. It subscribes to each document's reload and checkout requests while that document is in
 * the collection. Saving first runs the checkout logic, then serializes to a temporary file beside
 * the target and copies it over the target. Each undo operation holds the view models it acts on
 * and, before replaying a change, asks the owning document to show the relevant view and select
 * the take.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid;
using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Base.SourceControl;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// Undo deletes the added event from its track and redo calls ReAddEvent with the same view
    /// model instance, so no new event is created on redo.
    /// </summary>
    public class UndoAddEventOperation : UndoOperationBase
    {
        private string _name;
        private AnimationEventTrackViewModel _tvm;
        private AnimationEventViewModel _evm;

        public UndoAddEventOperation(AnimationEventTrackViewModel tvm,AnimationEventViewModel evm)
        {
            // The display name is captured once here, so later renames of the event do not change
            // the undo entry's name.
            _name = "Added event " + evm.DisplayName;
            _tvm = tvm;
            _evm = evm;
        }

        public override string Name { get { return _name; } }
        public override void Undo()
        {
            EnsureVisible();
            _tvm.DeleteEvent(_evm);
        }
        public override void Redo()
        {
            EnsureVisible();
            _tvm.ReAddEvent(_evm);
        }

        /// <summary>
        /// Runs before each replay so that the events view is shown and the event's take is
        /// selected when the track changes.
        /// </summary>
        private void EnsureVisible()
        {
            _tvm.Take.Document.EnsureEventsVisible();
            _tvm.Take.Document.EnsureTakeSelected(_tvm.Take);
        }
    }

    /// <summary>
    /// Undo deletes the held track view model from its take, and redo adds that same instance back
    /// through AddTrack with the flag set to true.
    /// </summary>
    public class UndoAddEventTrackOperation : UndoOperationBase 
    {
        private string _name;
        private AnimationEventTrackViewModel _tvm;
        public UndoAddEventTrackOperation(AnimationEventTrackViewModel tvm)
        {
            _name = "Add event track " + tvm.DisplayName;
            _tvm = tvm;
        }
        public override string Name { get { return _name; } }
        public override void Undo()
        {
            EnsureVisible();
            _tvm.Take.DeleteTrack(_tvm);
        }
        public override void Redo()
        {
            EnsureVisible();
            _tvm.Take.AddTrack(_tvm, true);
        }

        private void EnsureVisible()
        {
            _tvm.Take.Document.EnsureEventsVisible();
            _tvm.Take.Document.EnsureTakeSelected(_tvm.Take);
        }
    }

    /// <summary>
    /// Mirror of UndoAddEventOperation: undo reinserts the held event through ReAddEvent and redo
    /// deletes it again.
    /// </summary>
    class UndoDeleteEventOperation : UndoOperationBase
    {
        private string _name;
        private AnimationEventTrackViewModel _tvm;
        private AnimationEventViewModel _evm;

        public UndoDeleteEventOperation(AnimationEventTrackViewModel tvm, AnimationEventViewModel evm)
        {
            _name = "Removed event " + evm.DisplayName;
            _tvm = tvm;
            _evm = evm;
        }

        public override string Name { get { return _name; } }
        public override void Undo()
        {
            EnsureVisible();
            _tvm.ReAddEvent(_evm);
        }
        public override void Redo()
        {
            EnsureVisible();
            _tvm.DeleteEvent(_evm);
        }

        private void EnsureVisible()
        {
            _tvm.Take.Document.EnsureEventsVisible();
            _tvm.Take.Document.EnsureTakeSelected(_tvm.Take);
        }
    }

    /// <summary>
    /// Inverse of UndoAddEventTrackOperation: undo re-adds the held track to its take and redo
    /// deletes it.
    /// </summary>
    public class UndoDeleteEventTrackOperation : UndoOperationBase
    {
        private string _name;
        private AnimationEventTrackViewModel _tvm;
        public UndoDeleteEventTrackOperation(AnimationEventTrackViewModel tvm)
        {
            _name = "Add event track " + tvm.DisplayName;
            _tvm = tvm;
        }
        public override string Name { get { return _name; } }
        public override void Undo()
        {
            EnsureVisible();
            _tvm.Take.AddTrack(_tvm, true);
        }
        public override void Redo()
        {
            EnsureVisible();
            _tvm.Take.DeleteTrack(_tvm);
        }

        private void EnsureVisible()
        {
            // Here the take is selected before the events view is shown, which is the reverse of
            // the order used by the other operations.
            _tvm.Take.Document.EnsureTakeSelected(_tvm.Take);
            _tvm.Take.Document.EnsureEventsVisible();
        }
    }

    /// <summary>
    /// A merged accessor for all events with the same class type.
    /// </summary>
    public class MergedAnimationPropertyDataAccessor : MergedPropertyDataAccessor
    {
        public MergedAnimationPropertyDataAccessor(IPropertyDataAccessor parent , IList<IPropertyDataAccessor> propertyDataAccessors)
            : base(parent, propertyDataAccessors) 
        {
        }

        /// <summary>
        /// The first accessor supplies the view model whose UndoContext records the change: either
        /// the ViewModel of an AnimationPropertyDataAccessor or the accessor's Target. The other
        /// accessors are not inspected.
        /// </summary>
        protected override object ValueInternal 
        {
            set 
            {
                BaseViewModel vm;
                if (PropertyDataAccessors[0] is AnimationPropertyDataAccessor)
                    vm = ((AnimationPropertyDataAccessor)PropertyDataAccessors[0]).ViewModel;
                else
                    vm = PropertyDataAccessors[0].Target as BaseViewModel;

                // If neither route yields a BaseViewModel, there is no undo context to record the
                // change in.
                if (vm == null)
                    throw new InvalidOperationException("Unexpected accessor!");

                // Need to wrap the entire operation.
                var transaction = new UndoViewModelChangeTransaction(vm, "Changing " + ValueNameInternal + " on multiple events to " + value);
                // Bracketing the base setter, which assigns the value through every merged
                // accessor, groups the per-event changes into one undo step named after the
                // property and new value.
                vm.UndoContext.BeginTransaction(transaction);
                base.ValueInternal = value;
                vm.UndoContext.EndTransaction(transaction);
            }
        }
    }

    /// <summary>
    /// Records the old and new value of one property. The AnimationProperty itself is not held; on
    /// each undo or redo the first entry in the list whose Name equals the definition's name is
    /// looked up again. For example, a definition named "Speed" restores the old value into the
    /// first "Speed" entry in the list.
    /// </summary>
    public class UndoAnimationPropertyChanged : UndoOperationBase
    {
        private BaseViewModel _vm;
        private string _name;
        private IList<AnimationProperty> _propList;
        private AnimationPropertyDefinition _propDef;
        private object _oldValue;
        private object _newValue;
        public UndoAnimationPropertyChanged(BaseViewModel vm, IList<AnimationProperty> propList, AnimationPropertyDefinition propDef, object oldValue, object newValue)
        {
            _name = "Changed property " + propDef.Name;
            _vm = vm;
            _propDef = propDef;
            _propList = propList;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public override string Name { get { return _name; } }
        public override void Undo()
        {
            var prop = _propList.FirstOrDefault(p => p.Name == _propDef.Name);
            // The view is brought into focus before the value is assigned.
            EnsureVisible();
            prop.Value = _oldValue;
        }
        public override void Redo()
        {
            var prop = _propList.FirstOrDefault(p => p.Name == _propDef.Name);
            EnsureVisible();
            prop.Value = _newValue;
        }

        /// <summary>
        /// For an event view model this shows the events, selects its take and then selects the
        /// event. For a take view model it shows the animation properties and selects the take. Any
        /// other view model type gets no navigation.
        /// </summary>
        private void EnsureVisible()
        {
            if (_vm is AnimationEventViewModel)
            {
                var evm = (AnimationEventViewModel)_vm;
                evm.Track.Take.Document.EnsureEventsVisible();
                evm.Track.Take.Document.EnsureTakeSelected(evm.Track.Take);
                evm.Track.Take.EnsureEventSelected(evm);
            }
            else if (_vm is AnimationTakeViewModel)
            {
                var tvm = (AnimationTakeViewModel)_vm;
                tvm.Document.EnsureAnimationPropertiesVisible();
                tvm.Document.EnsureTakeSelected(tvm);
            }
        }
    }

    /// <summary>
    /// Exported for MEF composition; the two Import fields are filled in by the container after
    /// construction, so the constructor cannot use them.
    /// </summary>
    [Export]
    public class DocumentService
    {
        [Import]
        private InteractionService _interactionService;
        [Import]
        private ApplicationService _applicationService;

        /// <summary>
        /// A document's reload and checkout handlers are attached while it is in this collection
        /// and detached when it is closed.
        /// </summary>
        private ObservableCollection<DocumentViewModelBase> _documents;

        public DocumentService()
        {
            _documents = new ObservableCollection<DocumentViewModelBase>();
        }

        #region Properties

        /// <summary>
        /// True when any open document is dirty; with no open documents this is false.
        /// </summary>
        public bool AnyUnsavedChanges
        {
            get { return _documents.Any(vm => vm.IsDirty); }
        }

        public ObservableCollection<DocumentViewModelBase> Documents
        {
            get { return _documents; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A path match uses a case-insensitive compare, so "Walk.anim" matches "walk.ANIM" and the
        /// existing document is returned without calling Initialize. Because string.Compare treats
        /// two nulls as equal, a null parameter matches a document whose Path is null.
        /// SingleOrDefault throws if more than one open document matches.
        /// </summary>
        public DocumentViewModelBase CreateDocument<T>(string parameter)
            where T : DocumentViewModelBase, new()
        {
            var doc = _documents.SingleOrDefault((d) => string.Compare(d.Path, parameter, true) == 0);
            if (doc != null)
                return doc;
            doc = new T();
            doc.Initialize(parameter);
            _documents.Add(doc);

            // Handlers are attached only once the document is in the collection; CloseDocument
            // removes them.
            doc.RequestReload += OnRequestReload;
            doc.RequestCheckout += OnRequestCheckout;

            return doc;
        }

        /// <summary>
        /// Uses the same lookup as CreateDocument. When deserialization throws, the exception's
        /// InnerException is shown, null is returned and nothing is added to the collection.
        /// </summary>
        public DocumentViewModelBase LoadDocument<T>(string path)
            where T : DocumentViewModelBase, new()
        {
            // Find exact document
            var doc = _documents.SingleOrDefault((d) => string.Compare(d.Path, path, true) == 0);
            if (doc != null)
                return doc;

            try
            {
                doc = new T();
                doc.Deserialize(path);
            }
            catch (Exception ex)
            {
                _interactionService.ShowExceptionDialog(ex.InnerException, "Load document failed");
                return null;
            }

            _documents.Add(doc);

            doc.RequestReload += OnRequestReload;
            doc.RequestCheckout += OnRequestCheckout;

            return doc;
        }

        public void SaveDocument(DocumentViewModelBase doc)
        {
            if (doc.Path == null)
            {
                _interactionService.ShowErrorDialog("Cannot save document with no path", null);
                return;
            }

            // Require checkout before save
            if (!EnsureDocumentCheckedOut(doc, askAdd: true, askNewest: false))
                return;

            // Make sure file isn't readonly first
            var fileInfo = new FileInfo(doc.Path);
            // Checked after checkout, because checkout is what clears the read-only attribute on a
            // controlled file.
            if (fileInfo.Exists && fileInfo.IsReadOnly)
            {
                _interactionService.ShowErrorDialog("Cannot save as file is ready only", null);
                return;
            }

            // Save to temp file
            var tempFilePath = Path.ChangeExtension(doc.Path, ".at2_tmp");
            try
            {
                // The flag is set for both the write and the copy, and the finally block resets it
                // even when saving fails.
                doc.IgnoreDiskChanges = true;
                using (var fs = File.Open(tempFilePath, FileMode.Create))
                    doc.Serialize(fs);

                // The copy happens only after serialization has completed. If Serialize throws,
                // the target file is left as it was and IsDirty stays true.
                File.Copy(tempFilePath, doc.Path, overwrite: true);
                doc.IsDirty = false;
            }
            catch (Exception ex)
            {
                _interactionService.ShowErrorDialog("Internal error while saving (changes not saved). Exception: " + ex.Message, null);
            }
            finally
            {
                doc.IgnoreDiskChanges = false;
                // Errors while deleting the temporary file are swallowed, so they cannot replace
                // the save result or its error dialog.
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception exin)
                {
                }
            }
        }

        /// <summary>
        /// Returns false only when the document is open, dirty and the user declines. A document
        /// that is unknown or clean closes without a prompt.
        /// </summary>
        public bool ConfirmCloseDocument(DocumentViewModelBase doc)
        {
            string message = "You have unsaved changes. Do you really to close the document without saving those changes?";
            if (_documents.Contains(doc) && doc.IsDirty && !_interactionService.ShowConfirmationDialog(message, null))
                return false;
            return true;
        }

        public void CloseDocument(DocumentViewModelBase doc)
        {
            // Closing a document that is not in the collection does nothing. Cleanup runs before
            // the document is removed.
            int index = _documents.IndexOf(doc);
            if (index != -1)
            {
                doc.Cleanup();
                _documents.Remove(doc);

                doc.RequestReload -= OnRequestReload;
                doc.RequestCheckout -= OnRequestCheckout;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Converts the path to a resource ID and queries its source-control status. A known,
        /// read-only resource is checked out only when no other user holds the lock and the local
        /// revision equals the head. A resource unknown to source control can be added when askAdd
        /// is set. The result is whether the resource is writable afterwards.
        /// </summary>
        private bool EnsureDocumentCheckedOut(DocumentViewModelBase doc, bool askAdd = false, bool askNewest = false)
        {
            var rid = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(doc.Path);
            var status = ResourceSourceControl.GetStatus(SourceControl.Instance, rid);

            // An invalid status is handled as a file that is new to source control (the else
            // branch).
            if (status.valid)
            {
                // checkout the newest version first (confirm this)
                if (
                    askNewest &&
                    status.haveRevision != status.headRevision &&
                    !status.inOurChangeList &&
                    _interactionService.ShowConfirmationDialog(string.Format("{0} has a later revision in the source control system. Do you want to get the latest revision?", rid), "Source Control")
                    ) 
                {
                    ResourceSourceControl.GetLatest(SourceControl.Instance, rid);

                    // After fetching the latest revision this returns false, so the caller treats
                    // the document as not checked out.
                    return false;
                }
                else 
                {
                    // We have a valid resource, checkout if read only
                    if (Singleton<ResourceDatabase>.Instance.GetResourceInfo(rid).IsReadOnly)
                    {
                        // A lock held by another user blocks the checkout, and that user's name is
                        // shown in the error.
                        if (status.locked && !status.ourLock)
                        {
                            var message = string.Format("Cannot checkout '{0}' because it is locked by {1}.", rid, status.otherLockUser);
                            _interactionService.ShowErrorDialog(message, "Source Control");
                            return false;
                        }
                        else if (status.haveRevision != status.headRevision)
                        {
                            // Don't allow edit with old version
                            _interactionService.ShowErrorDialog("Cannot check out document because there is a newer version in Perforce", "Source Control");
                            return false;
                        }
                        else
                        {
                            try
                            {
                                // The flag is held during checkout because GetLatestIfNotLatest
                                // can rewrite the file on disk; the finally block resets it on
                                // every exit path, including the early returns.
                                doc.IgnoreDiskChanges = true;

                                // With auto-checkout off, the user must confirm first, and
                                // declining returns false.
                                if (!_applicationService.UserSettings.AutoCheckoutResources)
                                {
                                    var message2 = string.Format("Resource '{0}' has to be checked out in order to be edited.", rid.CharacteristicName);
                                    if (!_interactionService.ShowConfirmationDialog(message2, "Source Control"))
                                        return false;
                                }

                                // Checkout newest. 
                                // Note: Don't use edit action, it can cause a dialog to popup.
                                var action = GetLatestAction.GetLatestIfNotLatest;

                                // check out
                                if (!ResourceSourceControl.CheckOut(SourceControl.Instance, rid, action) || Singleton<ResourceDatabase>.Instance.GetResourceInfo(rid).IsReadOnly)
                                {
                                    _interactionService.ShowErrorDialog("Resource could not be checked out. Maybe you do not have permission for this operation.", "Source Control");
                                    return false;
                                }

                                // Notify if auto
                                if (_applicationService.UserSettings.AutoCheckoutResources)
                                {
                                    var message3 = string.Format("Resource '{0}' was checked out", rid.CharacteristicName);
                                    _interactionService.ShowMessageDialog(message3, "Source Control");
                                }
                            }
                            catch (Exception exc)
                            {
                                return false;
                            }
                            finally
                            {
                                doc.IgnoreDiskChanges = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // This is a new file, checkout optional (for save as, etc)
                if (askAdd)
                {
                    var message = string.Format("Add resource '{0}' to Perforce?", rid.CharacteristicName);
                    if (_interactionService.ShowConfirmationDialog(message, "Source Control"))
                    {
                        try
                        {
                            doc.IgnoreDiskChanges = true;

                            // Add to source control.
                            if (!ResourceSourceControl.AddToSourceControl(SourceControl.Instance, rid))
                            {
                                _interactionService.ShowErrorDialog("Could not add resource to source control", "Source Control");
                                return false;
                            }
                        }
                        catch (Exception exc)
                        {
                            return false;
                        }
                        finally
                        {
                            doc.IgnoreDiskChanges = false;
                        }
                    }
                }
            }

            // Reached on paths that did not return early. For a known resource that is already
            // writable, no checkout happens and this returns true.
            return !Singleton<ResourceDatabase>.Instance.GetResourceInfo(rid).IsReadOnly;
        }

        /// <summary>
        /// Called when a document raises a checkout request. The result is written into the
        /// argument, so the raising document reads whether it may edit.
        /// </summary>
        private void OnRequestCheckout(object sender, RequestCheckoutArg checkoutArg)
        {
            checkoutArg.CheckedOut = EnsureDocumentCheckedOut(sender as DocumentViewModelBase, askAdd: false, askNewest: true);
        }

        /// <summary>
        /// The document is reloaded by closing it and loading its path again, which gives a new
        /// instance with fresh handlers. If that load fails, the document stays closed. Senders of
        /// other types are ignored.
        /// </summary>
        private void OnRequestReload(object sender, EventArgs e)
        {
            if (sender is AnimationDocumentViewModel)
            {
                var animDoc = sender as AnimationDocumentViewModel;

                var path = animDoc.Path;
                CloseDocument(animDoc);
                LoadDocument<AnimationDocumentViewModel>(path);
            }
            else if (sender is AnimationSetDocumentViewModel)
            {
                var animDoc = sender as AnimationSetDocumentViewModel;

                var path = animDoc.Path;
                CloseDocument(animDoc);
                LoadDocument<AnimationSetDocumentViewModel>(path);
            }
        }

        #endregion
    }
}
