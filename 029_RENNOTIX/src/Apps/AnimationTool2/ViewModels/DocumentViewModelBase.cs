using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Windows.IO;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;


namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public abstract class DocumentViewModelBase : BaseViewModel
    {
        [Import] 
        private UndoService                 _undoService;
        [Import]
        private InteractionService           _interactionService;

        private bool                        _checkoutRequested;
        private bool                        _forcedDirty;
        /// <summary>
        /// Holds the undo top at the last save; the document is dirty whenever the current top
        /// differs from it.
        /// </summary>
        private UndoOperationBase           _undoDirtyMarker;   //Ommit wild linq statement and use simple undo object comparison. `-UndoContext.UndoTop)
        private FileWatcherEx               _docWatcher;
        private string                      _title;             //Document title.
        private string                      _path;

        private bool                        _supportsSaveAs;    //Document supports save as.
        private bool                        _primary;           //Is the document the primary document right now?



        public DocumentViewModelBase(bool supportsSaveAs = false) : base(null, new UndoContext())
        {
            AttributedModelServices.SatisfyImportsOnce(CompositionHost.Container, this);

            _title = "";
            _supportsSaveAs = supportsSaveAs;

            //By default, the viewmodel is the owner of the undo context, not the model. Subclasses can set different owner if necessary.
            UndoContext.Owner = this;
            // Every undo context change also drives the checkout request and the dirty state
            // below.
            UndoContext.PropertyChanged += OnUndoContextChanged;   //Forward property changes
        }



        /// <summary>
        /// Cleanup owned object.
        /// </summary>
        public override void Cleanup()
        {
            if (_docWatcher != null)
            {
                _docWatcher.FileChanged -= OnDocumentChangedOnDisk;
                _docWatcher.Dispose();
                _docWatcher = null;
            }
        }

        /// <summary>
        /// Event raised when document is required to be reloaded from disk: ie. it has been changed on disk. This is typically mapped to some UI action
        /// for example in Model Editor to automatically refresh the opened tab on changes.
        /// </summary>
        public event EventHandler RequestReload;

        /// <summary>
        /// Event raised when document requests a checkout. Users can specify if checkout succeeded by setting <see cref="RequestCheckoutArg.CheckedOut"/>
        /// to <c>true</c>. If checkout failed, modifications to the document must not be accepted.
        /// 
        /// Unless listener explicitly specifies success for checkout request, it must be assumed that checkout failed.
        /// </summary>
        public event EventHandler<RequestCheckoutArg> RequestCheckout;


        public string Title
        {
            get { return _title; }
            set
            {
                this.SetPropertyInternal(ref _title, value, "Title");
                RaisePropertyChanged("DisplayTitle");   //Also update display title
            }
        }

        public string DisplayTitle
        {
            get { return _title + (IsDirty ? "*" : ""); }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                // The file watcher is replaced only when the path really changes, so setting the
                // same path keeps the current watcher.
                if (this.SetPropertyInternal(ref _path, value, "Path"))
                {
                    //Clean up watcher of old path.
                    if (_docWatcher != null)
                    {
                        _docWatcher.FileChanged -= OnDocumentChangedOnDisk;
                        _docWatcher.Dispose();
                    }

                    //Update watcher for new path.
                    _docWatcher = new FileWatcherEx(_path);
                    _docWatcher.FileChanged += OnDocumentChangedOnDisk;


                    //Notify resource id change as well.
                    RaisePropertyChanged("ResourceID");
                }
            }
        }

        public ResourceID ResourceID
        {
            get { return Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(_path); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is primary. Primary document is the one we are currently editing.
        /// </summary>
        /// <value><c>true</c> if is primary; otherwise, <c>false</c>.</value>
        public bool IsPrimary
        {
            get { return _primary; }
            set
            {
                if (_primary != value)
                {
                    _primary = value;

                    //Set global undo context to primary context.
                    if (!_primary)
                        _undoService.ClearCurrentUndoContext(UndoContext);
                    else
                        _undoService.SetCurrentUndoContext(UndoContext);

                    //Notify implementing classes.
                    OnPrimaryChanged();

                    RaisePropertyChanged("IsPrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty and should be saved.
        /// </summary>
        /// <value><c>true</c> if is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            // Dirty either by explicit request or because the undo stack moved away from the saved
            // position, including by undoing past it.
            get { return _forcedDirty || (UndoContext.UndoTop != _undoDirtyMarker); }
            set
            {
                if (value)
                {
                    if (!_forcedDirty)
                    {
                        _forcedDirty = true;
                        RaisePropertyChanged("IsDirty");
                        RaisePropertyChanged("DisplayTitle");
                    }
                }
                else
                {
                    // Clearing dirty records the current undo top as the saved position.
                    if (_undoDirtyMarker != UndoContext.UndoTop || _forcedDirty)
                    {
                        _undoDirtyMarker = UndoContext.UndoTop;
                        _forcedDirty = false;
                        RaisePropertyChanged("IsDirty");
                        RaisePropertyChanged("DisplayTitle");
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports save as.
        /// </summary>
        /// <value><c>true</c> if supports save as; otherwise, <c>false</c>.</value>
        public bool SupportsSaveAs
        {
            get { return _supportsSaveAs; }
        }

        /// <summary>
        /// Set to true to have the document ignore on disk changes while saving.
        /// </summary>
        internal bool IgnoreDiskChanges
        {
            set
            {
                // Before any path is set there is no watcher and the setting has no effect.
                if (_docWatcher != null)
                    _docWatcher.Ignore = value;
            }
        }


        public abstract void Initialize(string parameter);

        public abstract void Deserialize(string path);

        public abstract void Serialize(Stream s);


        /// <summary>
        /// Handle on disk changes. We display a messagebox asking if you want to reload the model. Most likely you do this, because
        /// refusing now, would just mean you overwrite the changes on disk when saving this.
        /// </summary>
        /// <param name="watcher">Watcher.</param>
        private void OnDocumentChangedOnDisk(FileWatcherEx watcher)
        {
            FileInfo f = new FileInfo(_path);
            // A deleted file raises no reload prompt.
            if (f.Exists)
            {
                if (_interactionService.ShowConfirmationDialog("File is changed on disk. Do you want to reload? (most likely you " +
                                                               "do since otherwise you will overwrite the changes on dik)", 
                                                                "File changed on disk"))
                {
                    if (RequestReload != null)
                        RequestReload(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Clears all undo data.
        /// </summary>
        protected void ClearUndo()
        {
            //Make sure document is marked dirty before clearing undo context. This avoids focus loss since we usually use this
            //method after load.
            if (IsDirty)
                IsDirty = true;

            // A null marker matches the top of an empty undo context, so the cleared document
            // reads as clean unless forced dirty.
            _undoDirtyMarker = null;
            UndoContext.Clear();
        }

        protected virtual void OnPrimaryChanged()
        {
        }



        //Forward the undo property changed to properties that are dependent.
        private void OnUndoContextChanged(object sender, PropertyChangedEventArgs e)
        {
            // Before checkout, only changes that leave something to undo count as the first edit;
            // after checkout every change just updates the dirty state.
            if (!_checkoutRequested && !UndoContext.CanUndo)
                return;

            //By default undo operation is not fully constructed (added to context) when this event is raised. In some cases (ie. ProxySwitchViewModel)
            //this becomes a problem. We did not find a good way of preventing this, so this is just a small hack which post checkout event for later,
            //thus giving the pointers in the undo operation to persist...
            if (!_checkoutRequested)
            {
                //In this event we want to catch once the document is modified. This is at this code point.
                _checkoutRequested = true;
                // Without a path or a listener no checkout is granted, so the first edit is
                // undone.
                if ((Path != null) && (RequestCheckout != null))
                {
                    RequestCheckoutArg arg = new RequestCheckoutArg();
                    RequestCheckout(this, arg);

                    // Checkout counts as granted only when the listener sets CheckedOut; a refused
                    // checkout leaves the flag false so the next edit asks again.
                    _checkoutRequested = arg.CheckedOut;
                }

                //Checkout is not granted (was not requested, user discarded, or SCC is not ready). Undo operation.
                if (!_checkoutRequested)
                    UndoContext.Undo();
            }

            RaisePropertyChanged("IsDirty");
            RaisePropertyChanged("DisplayTitle");
        }
    }
}
