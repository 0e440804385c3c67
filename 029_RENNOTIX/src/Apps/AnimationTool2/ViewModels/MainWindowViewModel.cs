/*
 * Acts as the main window's view model: it builds the menu and toolbar commands, mirrors window
 * placement and user preferences held in the application service's user settings, and sends
 * document work to the document service. Opening, creating, saving and closing documents go
 * through that service, while playback, frame stepping and event selection are only broadcast as
 * named messages through the base class. The constructor reads settings and reopens the documents
 * listed there, and exit writes the open paths and window placement back before shutting down. A
 * class handler on every window maps bare keys to the playback and frame commands when no editable
 * text box has focus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using RENNOTIX.Apps.AnimationTool2.Views;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows;
using RENNOTIX.Windows.MVVM;
using Microsoft.Win32;
using System.Windows.Controls;
    
namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// Exported to MEF under the contract name "MainWindowViewModel"; the two [Import] fields below
    /// are filled by composition only after the importing constructor has run, so the constructor
    /// must not touch them.
    /// </summary>
    [Export("MainWindowViewModel")]
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for the confirmation and message dialogs in save-as, exit and about; still null
        /// while the constructor runs.
        /// </summary>
        [Import]
        private InteractionService _interactionService;
        [Import]
        private Windows.Undo.UndoService _undoService;

        /// <summary>
        /// Static, so the counter is shared by every instance and never reset; it is
        /// pre-incremented, so the first new set is titled AnimationSet1 and the next
        /// AnimationSet2, even if the first was closed.
        /// </summary>
        private static int _animationSetCreateCount = 0;

        private ApplicationService _applicationService;
        private DocumentService _documentService;

        /// <summary>
        /// The document that save, save-as and the animation-set check act on; change it only
        /// through PrimaryDocument so the IsPrimary flags stay in step.
        /// </summary>
        private DocumentViewModelBase _primaryDocument;

        /// <summary>
        /// Working copies of the window placement, seeded from user settings in the constructor,
        /// updated by the bound properties and written back to settings only in ExecuteExit.
        /// </summary>
        private WindowState _windowState;
        private double _windowLeft;
        private double _windowTop;
        private double _windowWidth;
        private double _windowHeight;

        public ICommand TogglePlayCommand { get; private set; }
        public ICommand TogglePlayPauseCommand { get; private set; }
        public ICommand ToggleLoopCommand { get; private set; }

        public ICommand NewAnimationSetCommand { get; private set; }
        public ICommand OpenAnimationCommand { get; private set; }
        public ICommand OpenAnimationSetCommand { get; private set; }

        public ICommand HandleWindowClosedCommand { get; private set; }

        public ICommand CloseDocumentCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SaveAsCommand { get; private set; }
        public ICommand SaveAllCommand { get; private set; }
        public ICommand OpenRecentAnimationCommand { get; private set; }
        public ICommand OpenRecentAnimationSetCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public ICommand UndoCommand { get; private set; }
        public ICommand RedoCommand { get; private set; }

        public ICommand ActivateEngineWindowCommand { get; private set; }
        public ICommand ActivateOpenAnimationsWindowCommand { get; private set; }
        public ICommand ActivateResourceBrowserCommand { get; private set; }

        public ICommand AnimationPreviousFrameCommand { get; private set; }
        public ICommand AnimationNextFrameCommand { get; private set; }
        public ICommand AnimationFirstFrameCommand { get; private set; }
        public ICommand AnimationLastFrameCommand { get; private set; }

        public ICommand SelectPreviousEventCommand { get; private set; }
        public ICommand SelectNextEventCommand { get; private set; }

        public ICommand TogglePropertyEventNamesCommand { get; private set; }

        public ICommand CalcFootstepsCommand { get; private set; }
        public ICommand CheckAnimationSetCommand { get; private set; }

        public ICommand AboutCommand { get; private set; }

        /// <summary>
        /// Raised by the matching Activate commands; each raise is null-checked, so having no
        /// subscriber does nothing.
        /// </summary>
        public event EventHandler ActivateEngineWindow;
        public event EventHandler ActivateOpenAnimationsWindow;
        public event EventHandler ActivateResourceBrowserWindow;

        /// <summary>
        /// MEF supplies both services here; the body wires each command to its handler, loads
        /// window placement, registers message handlers, reopens saved documents and hooks key
        /// handling, in that order.
        /// </summary>
        [ImportingConstructor]
        public MainWindowViewModel(ApplicationService applicationService, DocumentService documentService)
        {
            _applicationService = applicationService;
            _documentService = documentService;

            // Commands built without a can-execute delegate are always enabled; those with one
            // depend on the matching CanExecute method.
            TogglePlayCommand = new DelegateCommand(ExecuteTogglePlay);
            TogglePlayPauseCommand = new DelegateCommand(ExecuteTogglePlayPause);
            ToggleLoopCommand = new DelegateCommand(ExecuteToggleLoop);
            
            NewAnimationSetCommand = new DelegateCommand(ExecuteNewAnimationSet);
            OpenAnimationCommand = new DelegateCommand(ExecuteOpenAnimation);
            OpenAnimationSetCommand = new DelegateCommand(ExecuteOpenAnimationSet);
            
            // Whether it may run depends on the document service confirming the close of the
            // document passed in; a parameter that is not a document always may.
            HandleWindowClosedCommand = new DelegateCommand(ExecuteHandleWindowClosed, CanExecuteHandleWindowClosed);
           
            CloseDocumentCommand = new DelegateCommand(ExecuteDocumentClose, CanExecuteDocumentClose);
            SaveCommand = new DelegateCommand(ExecuteSave, CanExecuteSave);
            SaveAsCommand = new DelegateCommand(ExecuteSaveAs, CanExecuteSaveAs);
            SaveAllCommand = new DelegateCommand(ExecuteSaveAll);
            ExitCommand = new DelegateCommand(ExecuteExit);
            UndoCommand = new DelegateCommand(ExecuteUndo, CanExecuteUndo);
            RedoCommand = new DelegateCommand(ExecuteRedo, CanExecuteRedo);

            ActivateEngineWindowCommand = new DelegateCommand(ExecuteActivateEngineView);
            ActivateOpenAnimationsWindowCommand = new DelegateCommand(ExecuteActivateOpenAnimationsView);
            ActivateResourceBrowserCommand = new DelegateCommand(ExecuteActivateResourceBrowser);

            AnimationPreviousFrameCommand = new DelegateCommand(ExecuteAnimationPreviousFrame);
            AnimationNextFrameCommand = new DelegateCommand(ExecuteAnimationNextFrame);
            AnimationFirstFrameCommand = new DelegateCommand(ExecuteAnimationFirstFrame);
            AnimationLastFrameCommand = new DelegateCommand(ExecuteAnimationLastFrame);

            SelectPreviousEventCommand = new DelegateCommand(ExecuteSelectPreviousEvent);
            SelectNextEventCommand = new DelegateCommand(ExecuteSelectNextEvent);

            TogglePropertyEventNamesCommand = new DelegateCommand(ExecuteTogglePropertyEventNames);

            CalcFootstepsCommand = new DelegateCommand(ExecuteCalcFootsteps);
            CheckAnimationSetCommand = new DelegateCommand(ExecuteCheckAnimationSet, CanExecuteCheckAnimationSet);
            AboutCommand = new DelegateCommand(ExecuteAbout);

            // Placement is copied into fields here and not read from settings again; exit writes
            // the fields back.
            _windowState = _applicationService.UserSettings.WindowState;
            Rect rect = _applicationService.UserSettings.WindowRect;
            _windowLeft = rect.Left;
            _windowTop = rect.Top;
            _windowWidth = rect.Width;
            _windowHeight = rect.Height;

            RegisterMessageHandler("OpenDocument", OnOpenDocumentMessage);
            RegisterMessageHandler("DragItemCurrentTime", OnDragItemCurrentTime);

            // restore documents
            foreach (string path in _applicationService.UserSettings.OpenDocuments)
            {
                // Paths that no longer exist are skipped; a null entry, which exit stores for a
                // document without a path, also fails File.Exists and is skipped.
                if (System.IO.File.Exists(path))
                {
                    string extension = System.IO.Path.GetExtension(path);
                    // Extensions are compared ignoring case, so "walk.amd" and "walk.AMD" both
                    // load as animations; other extensions are ignored. Restored documents are
                    // loaded but none is made primary.
                    if (string.Compare(extension, ".AMD", true) == 0)
                    {
                        _documentService.LoadDocument<AnimationDocumentViewModel>(path);
                    }
                    else if (string.Compare(extension, ".aset", true) == 0)
                    {
                        _documentService.LoadDocument<AnimationSetDocumentViewModel>(path);
                    }
                }
            }

            // A class handler on the Window type runs for PreviewKeyDown in every window of the
            // application, before the focused control sees the key.
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
        }

        #region Properties
        public WindowState WindowState
        {
            get
            {
                return _windowState;
            }
            set
            {
                // Only the working field changes here; the stored setting is updated at exit.
                SetPropertyInternal(ref _windowState, value, "WindowState");
            }
        }

        public double WindowLeft
        {
            get
            {
                return _windowLeft;
            }
            set
            {
                SetPropertyInternal(ref _windowLeft, value, "WindowLeft");
            }
        }

        public double WindowTop
        {
            get
            {
                return _windowTop;
            }
            set
            {
                SetPropertyInternal(ref _windowTop, value, "WindowTop");
            }
        }

        public double WindowWidth
        {
            get
            {
                return _windowWidth;
            }
            set
            {
                SetPropertyInternal(ref _windowWidth, value, "WindowWidth");
            }
        }

        public double WindowHeight
        {
            get
            {
                return _windowHeight;
            }
            set
            {
                SetPropertyInternal(ref _windowHeight, value, "WindowHeight");
            }
        }

        /// <summary>
        /// Typed as object for binding. Setting a new document flips the old one's IsPrimary to
        /// false and the new one's to true, then raises one change; setting the same reference
        /// again does nothing.
        /// </summary>
        public object PrimaryDocument
        {
            get
            {
                return _primaryDocument;
            }
            set
            {
                DocumentViewModelBase document = value as DocumentViewModelBase;
                // The cast result is stored, but the change test uses the raw value, so any
                // non-document object counts as a change and clears the primary document to null.
                if (_primaryDocument != value)
                {
                    if (_primaryDocument != null)
                    {
                        _primaryDocument.IsPrimary = false;
                    }
                    _primaryDocument = document;
                    if (_primaryDocument != null)
                    {
                        _primaryDocument.IsPrimary = true;
                    }

                    RaisePropertyChanged("PrimaryDocument");
                }
            }
        }

        /// <summary>
        /// Returns the service's own collection, so documents the service adds or removes show in
        /// the view without further notification from here.
        /// </summary>
        public ObservableCollection<DocumentViewModelBase> Documents
        {
            get
            {
                return _documentService.Documents;
            }
        }

        /// <summary>
        /// Live settings list, kept most-recent-first by AddRecentFile.
        /// </summary>
        public ObservableCollection<string> RecentAnimations
        {
            get
            {
                return _applicationService.UserSettings.RecentAnimationFiles;
            }
        }

        public ObservableCollection<string> RecentAnimationSets
        {
            get
            {
                return _applicationService.UserSettings.RecentAnimationSetFiles;
            }
        }

        /// <summary>
        /// The layout text lives only in the settings object; the event is raised only when the
        /// string actually differs.
        /// </summary>
        public string SerializedLayout
        {
            get
            {
                return _applicationService.UserSettings.ActiveLayout;
            }
            set
            {
                if (_applicationService.UserSettings.ActiveLayout != value)
                {
                    _applicationService.UserSettings.ActiveLayout = value;
                    RaisePropertyChanged("SerializedLayout");
                }
            }
        }

        /// <summary>
        /// Event-handler shape for the window's closing: passing its CancelEventArgs lets
        /// ExecuteExit cancel the close when the user keeps unsaved changes.
        /// </summary>
        public void TryExit(object sender, CancelEventArgs e)
        {
            ExecuteExit(e);
        }

        /// <summary>
        /// These preference properties have no field of their own: they read and write the settings
        /// object directly and notify only when the value differs.
        /// </summary>
        public bool AutoCheckoutResources
        {
            get
            {
                return _applicationService.UserSettings.AutoCheckoutResources;
            }
            set
            {
                if (_applicationService.UserSettings.AutoCheckoutResources != value)
                {
                    _applicationService.UserSettings.AutoCheckoutResources = value;
                    RaisePropertyChanged("AutoCheckoutResources");
                }
            }
        }

        /// <summary>
        /// Read by OnDragItemCurrentTime to decide whether dragged times are forwarded.
        /// </summary>
        public bool PlaybackFollowsEventView
        {
            get
            {
                return _applicationService.UserSettings.PlaybackFollowsEventView;
            }
            set
            {
                if (_applicationService.UserSettings.PlaybackFollowsEventView != value)
                {
                    _applicationService.UserSettings.PlaybackFollowsEventView = value;
                    RaisePropertyChanged("PlaybackFollowsEventView");
                }
            }
        }

        public bool ManualEngineConnect
        {
            get
            {
                return _applicationService.UserSettings.ManualEngineConnect;
            }
            set
            {
                // Besides persisting, the new value is broadcast as a SetManualEngineConnect
                // message; nothing is sent when the value is unchanged.
                if (_applicationService.UserSettings.ManualEngineConnect != value)
                {
                    _applicationService.UserSettings.ManualEngineConnect = value;
                    RaisePropertyChanged("ManualEngineConnect");
                    SendMessage("SetManualEngineConnect", value);
                }
            }
        }

        public bool PropertyEventNames
        {
            get
            {
                return _applicationService.UserSettings.PropertyEventNames;
            }
            set
            {
                // ExecuteTogglePropertyEventNames goes through this setter, so a toggle both
                // persists the value and broadcasts PropertyEventNamesChanged with it.
                if (_applicationService.UserSettings.PropertyEventNames != value)
                {
                    _applicationService.UserSettings.PropertyEventNames = value;
                    RaisePropertyChanged("PropertyEventNames");
                    SendMessage("PropertyEventNamesChanged", value);
                }
            }
        }

        public bool AnimationSetChecking
        {
            get { return _applicationService.UserSettings.AnimationSetChecking; }
            set
            {
                if (_applicationService.UserSettings.AnimationSetChecking != value)
                {
                    _applicationService.UserSettings.AnimationSetChecking = value;
                    RaisePropertyChanged("AnimationSetChecking");
                }
            }
        }
        #endregion

        /// <summary>
        /// Both play commands send the same TogglePlay message and differ only in its flag: true
        /// here, false for TogglePlayPause, which the Space key also uses.
        /// </summary>
        private void ExecuteTogglePlay(object parameter)
        {
            SendMessage("TogglePlay", true);
        }   
        
        private void ExecuteTogglePlayPause(object parameter)
        {
            SendMessage("TogglePlay", false);
        }

        private void ExecuteToggleLoop(object parameter)
        {
            SendMessage("ToggleLoop");
        }

        private void ExecuteNewAnimationSet(object parameter)
        {
            // The new set is created from a title alone; Save sends a document with a null Path on
            // to save-as.
            PrimaryDocument = _documentService.CreateDocument<AnimationSetDocumentViewModel>("AnimationSet" + (++_animationSetCreateCount));
        }

        /// <summary>
        /// A string parameter opens that one file with no dialog, as the OpenDocument message does;
        /// any other parameter shows a multi-select dialog, and cancelling returns before anything
        /// changes.
        /// </summary>
        private void ExecuteOpenAnimation(object parameter)
        {
            IList<string> filenames;
            if (parameter is string)
            {
                filenames = new List<string>();
                filenames.Add(parameter as string);
            }
            else
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = _applicationService.UserSettings.InitialAnimationDirectory;
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.DefaultExt = ".XMD";
                dlg.Multiselect = true;
                dlg.Filter = "Animation Files (.XMD)|*.XMD";
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    filenames = dlg.FileNames;
                    // Remembers the folder of FileName, the first selected file, as the start
                    // folder for the next dialog.
                    _applicationService.UserSettings.InitialAnimationDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                }
                else
                {
                    return;
                }
            }

            DocumentViewModelBase ddvm = null;
            foreach (string fileName in filenames)
            {
                // The chosen .XMD path only names the target: the document uses the sibling .AMD
                // file, so walk.XMD becomes walk.AMD, loaded if it exists and otherwise created
                // new at that path.
                string realSourceFile = System.IO.Path.ChangeExtension(fileName, ".AMD");

                if (System.IO.File.Exists(realSourceFile))
                {
                    ddvm = _documentService.LoadDocument<AnimationDocumentViewModel>(realSourceFile);
                }
                else
                {
                    ddvm = _documentService.CreateDocument<AnimationDocumentViewModel>(realSourceFile);
                }

                // Only non-null results enter the recent list, recorded under the document's own
                // Path.
                if (ddvm != null)
                    AddRecentFile(_applicationService.UserSettings.RecentAnimationFiles, ddvm.Path);
            }

            // ddvm holds only the last file's result, so if that one returns null the primary
            // document stays unchanged even when earlier files opened.
            if (ddvm != null)
                PrimaryDocument = ddvm;
        }

        /// <summary>
        /// Same flow as ExecuteOpenAnimation, but .aset files load directly under their own path,
        /// with no extension swap and no create fallback.
        /// </summary>
        private void ExecuteOpenAnimationSet(object parameter)
        {
            IList<string> filenames;
            if (parameter is string)
            {
                filenames = new List<string>();
                filenames.Add(parameter as string);
            }
            else
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = _applicationService.UserSettings.InitialAnimationSetDirectory;
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.DefaultExt = ".aset";
                dlg.Multiselect = true;
                dlg.Filter = "Animation Set Files (.aset)|*.aset";
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    filenames = dlg.FileNames;
                    _applicationService.UserSettings.InitialAnimationSetDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                }
                else
                {
                    return;
                }
            }

            DocumentViewModelBase ddvm = null;
            foreach (string fileName in filenames)
            {
                ddvm = _documentService.LoadDocument<AnimationSetDocumentViewModel>(fileName);
                if (ddvm != null)
                    AddRecentFile(_applicationService.UserSettings.RecentAnimationSetFiles, ddvm.Path);
            }

            if (ddvm != null)
                PrimaryDocument = ddvm;
        }

        private bool CanExecuteHandleWindowClosed(object parameter)
        {
            DocumentViewModelBase document = parameter as DocumentViewModelBase;
            return document == null || _documentService.ConfirmCloseDocument(document);
        }

        private void ExecuteHandleWindowClosed(object parameter)
        {
            DocumentViewModelBase document = parameter as DocumentViewModelBase;
            if (document != null)
            {
                _documentService.CloseDocument(document);
            }
        }

        private bool CanExecuteDocumentClose(object parameter)
        {
            DocumentViewModelBase document = parameter as DocumentViewModelBase;
            return document != null;
        }

        /// <summary>
        /// Closing asks the document service for confirmation first and stops if it is refused;
        /// can-execute only requires a document parameter.
        /// </summary>
        private void ExecuteDocumentClose(object parameter)
        {
            DocumentViewModelBase document = parameter as DocumentViewModelBase;
            if (document != null)
            {
                if (!_documentService.ConfirmCloseDocument(document)) return;

                _documentService.CloseDocument(document);
            }
        }

        private bool CanExecuteSave(object parameter)
        {
            // Save is offered only for a dirty primary document.
            return _primaryDocument != null && _primaryDocument.IsDirty;
        }

        private void ExecuteSave(object parameter)
        {
            if (_primaryDocument.Path != null)
            {
                _documentService.SaveDocument(_primaryDocument);
            }
            else
            {
                // Passing null makes ExecuteSaveAs use the primary document, which it handles only
                // when that is an animation set; other document types return without saving.
                ExecuteSaveAs(null);
            }
        }

        private bool CanExecuteSaveAs(object parameter)
        {
            return _primaryDocument != null && _primaryDocument.SupportsSaveAs;
        }

        private void ExecuteSaveAs(object parameter)
        {
            // The parameter takes precedence over the primary document; either must be an
            // AnimationSetDocumentViewModel or nothing happens.
            AnimationSetDocumentViewModel animDoc = (parameter as AnimationSetDocumentViewModel) ?? (_primaryDocument as AnimationSetDocumentViewModel);
            if (animDoc == null) return;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = ".aset";
            dlg.FileName = animDoc.Title;
            dlg.InitialDirectory = _applicationService.UserSettings.InitialAnimationSetDirectory;
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                // Overwriting an existing file needs a second confirmation; declining leaves Path
                // and Title untouched.
                if (System.IO.File.Exists(dlg.FileName) && !_interactionService.ShowConfirmationDialog("File already exists. Are you sure you want to overwrite the file?"))
                {
                    return;
                }

                // Path and Title are set before saving, so SaveDocument writes to the new
                // location; the title keeps the extension, for example Run.aset.
                animDoc.Path = dlg.FileName;
                animDoc.Title = System.IO.Path.GetFileName(dlg.FileName);

                _documentService.SaveDocument(animDoc);
            }
        }   

        /// <summary>
        /// Dirty documents with a path save in place, dirty ones without a path each get their own
        /// save-as dialog, and clean documents are left alone.
        /// </summary>
        private void ExecuteSaveAll(object parameter)
        {
            foreach (DocumentViewModelBase doc in _documentService.Documents)
            {
                if (doc.IsDirty)
                {
                    if (doc.Path == null)
                    {
                        ExecuteSaveAs(doc);
                    }
                    else
                    {
                        _documentService.SaveDocument(doc);
                    }
                }
            }
        }

        private bool CanExecuteUndo(object parameter)
        {
            // Undo and redo delegate entirely to the imported undo service, which keeps the
            // history.
            return _undoService.CanUndo();
        }

        private void ExecuteUndo(object parameter)
        {
            _undoService.Undo();
        }

        private bool CanExecuteRedo(object parameter)
        {
            return _undoService.CanRedo();
        }

        private void ExecuteRedo(object parameter)
        {
            _undoService.Redo();
        }

        /// <summary>
        /// Called with the window's CancelEventArgs from TryExit, or with the menu command's
        /// parameter; in that case declining has nothing to cancel and the application simply stays
        /// open.
        /// </summary>
        private void ExecuteExit(object parameter)
        {
            // With unsaved changes, any answer other than true keeps the application running and
            // saves no settings.
            if (_documentService.AnyUnsavedChanges && _interactionService.ShowConfirmationDialog("You have unsaved changes. Do you really want to exit without saving these changes?") != true)
            {
                CancelEventArgs e = parameter as CancelEventArgs;
                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            else
            {
                // Every open document's Path is stored, null ones included, and the constructor's
                // File.Exists check skips those on the next start.
                List<string> openDocuments = new List<string>();
                foreach (DocumentViewModelBase doc in _documentService.Documents)
                {
                    openDocuments.Add(doc.Path);
                }
                _applicationService.UserSettings.OpenDocuments = openDocuments;

                _applicationService.UserSettings.WindowState = _windowState;
                _applicationService.UserSettings.WindowRect = new Rect(_windowLeft, _windowTop, _windowWidth, _windowHeight);

                // Shuts down the whole application, not just this window, after the settings
                // object has been updated.
                Application.Current.Shutdown();
            }
        }

        private void ExecuteActivateEngineView(object parameter)
        {
            if (ActivateEngineWindow != null)
            {
                ActivateEngineWindow(this, EventArgs.Empty);
            }
        }

        private void ExecuteActivateOpenAnimationsView(object parameter)
        {
            if (ActivateOpenAnimationsWindow != null)
            {
                ActivateOpenAnimationsWindow(this, EventArgs.Empty);
            }
        }

        private void ExecuteActivateResourceBrowser(object parameter)
        {
            if (ActivateResourceBrowserWindow != null)
            {
                ActivateResourceBrowserWindow(this, EventArgs.Empty);
            }
        }

        private void ExecuteAnimationPreviousFrame(object parameter)
        {
            // Frame stepping sends named messages with a true flag; the arrow keys in
            // OnPreviewKeyDown call these same methods.
            SendMessage("PreviousFrame", true);
        }

        private void ExecuteAnimationNextFrame(object parameter)
        {
            SendMessage("NextFrame", true);
        }

        private void ExecuteAnimationFirstFrame(object parameter)
        {
            SendMessage("FirstFrame", true);
        }

        private void ExecuteAnimationLastFrame(object parameter)
        {
            SendMessage("LastFrame", true);
        }

        private void ExecuteSelectPreviousEvent(object parameter)
        {
            SendMessage("SelectPreviousEvent");
        }

        private void ExecuteSelectNextEvent(object parameter)
        {
            SendMessage("SelectNextEvent");
        }

        private void ExecuteTogglePropertyEventNames(object parameter)
        {
            PropertyEventNames = !PropertyEventNames;
        }

        private void ExecuteCalcFootsteps(object parameter)
        {
            SendMessage("CalcFootsteps");
        }

        private bool CanExecuteCheckAnimationSet(object parameter)
        {
            // Enabled only while the primary document is an animation set; the check itself is
            // only a message.
            AnimationSetDocumentViewModel animationSetDocument = PrimaryDocument as AnimationSetDocumentViewModel;
            return animationSetDocument != null;
        }

        private void ExecuteCheckAnimationSet(object parameter)
        {
            SendMessage("CheckAnimationSet");
        }

        private void ExecuteAbout(object parameter)
        {
            // Shows the version of the executing assembly, the one that contains this view model.
            _interactionService.ShowMessageDialog("Version: " + Assembly.GetExecutingAssembly().GetName().Version, "About Animation tool");
        }

        // handle 'OpenDocument' message
        private void OnOpenDocumentMessage(string message, object data)
        {
            // Any payload that is not a ResourceID is ignored.
            ResourceID id = data as ResourceID;
            if (id == null)
                return;

            // The root resource decides what opens: an xmd root opens as an animation, an aset
            // root as a set, and any other extension does nothing.
            ResourceID root = id.Root;
            if (root.Extension.Equals("xmd", StringComparison.InvariantCultureIgnoreCase))
            {
                // The path string makes ExecuteOpenAnimation skip its dialog; it then swaps the
                // extension to .AMD as usual.
                ExecuteOpenAnimation(Singleton<Tools.Resource.ResourceDatabase>.Instance.ConvertResourceIDToFilePath(root));
                AnimationDocumentViewModel adv = (PrimaryDocument as AnimationDocumentViewModel);
                // After opening, an id whose extension is exactly "xmdtake" (case-sensitive,
                // unlike the root test) selects the matching take in the primary animation; with
                // no match the animation just stays open.
                if ((id.Extension == "xmdtake") && (adv != null))
                {
                    AnimationTakeViewModel takeModel = adv.Takes.FirstOrDefault(t => t.ResourceID == id);
                    if (takeModel != null)
                    {
                        adv.EnsureTakeSelected(takeModel);
                        return;
                    }
                }
            }
            else if (root.Extension.Equals("aset", StringComparison.InvariantCultureIgnoreCase))
            {
                ExecuteOpenAnimationSet(Singleton<Tools.Resource.ResourceDatabase>.Instance.ConvertResourceIDToFilePath(root));
            }
        }

        // handle 'DragItemCurrentTime' message
        private void OnDragItemCurrentTime(string message, object data)
        {
            // Forwards the dragged time as a CurrentTime message only while
            // PlaybackFollowsEventView is on.
            if (_applicationService.UserSettings.PlaybackFollowsEventView)
            {
                SendMessage("CurrentTime", data);
            }
        }

        #region Helpers
        /// <summary>
        /// Moves path to the front without duplicates and caps the list at 20: with 20 entries and
        /// a new path, the insert makes 21 and the last is dropped, while re-adding an existing
        /// path only moves it and keeps the count.
        /// </summary>
        private void AddRecentFile(IList<string> recentList, string path)
        {
            // enforce uniqueness
            if (recentList.Contains(path))
                recentList.Remove(path);

            // At most one entry is removed per call, so a list that already holds more than 20
            // shrinks by one each time.
            recentList.Insert(0, path);

            // max count 20
            if (recentList.Count > 20)
                recentList.RemoveAt(recentList.Count - 1);
        }

        /// <summary>
        /// Acts only when the event source is exactly one of three window types, since subclasses
        /// do not match, and no editable TextBox has focus; typing in text fields keeps its normal
        /// keys, while read-only boxes still allow the shortcuts.
        /// </summary>
        private void OnPreviewKeyDown(object source, KeyEventArgs e)
        {
            TextBox textbox = Keyboard.FocusedElement as TextBox;

            if ((e.Source.GetType() == typeof(EngineToolWindow))
                || (e.Source.GetType() == typeof(ActiproSoftware.Windows.Controls.Docking.TabbedMdiContainer))
                || (e.Source.GetType() == typeof(ResourceBrowserWindow)))
            {
                if ((textbox == null) || textbox.IsReadOnly)
                {
                    if (e.Key == Key.Space)
                    {
                        // Marking the event handled stops its routing, so the focused control
                        // never receives Space, the arrows, F3 or F4; other keys pass through
                        // untouched.
                        e.Handled = true;
                        ExecuteTogglePlayPause(null);
                    }
                    else if (e.Key == Key.Left)
                    {
                        e.Handled = true;
                        ExecuteAnimationPreviousFrame(null);
                    }
                    else if (e.Key == Key.Right)
                    {
                        e.Handled = true;
                        ExecuteAnimationNextFrame(null);
                    }
                    else if (e.Key == Key.Up)
                    {
                        e.Handled = true;
                        ExecuteAnimationFirstFrame(null);
                    }
                    else if (e.Key == Key.Down)
                    {
                        e.Handled = true;
                        ExecuteAnimationLastFrame(null);
                    }
                    else if (e.Key == Key.F3)
                    {
                        e.Handled = true;
                        ExecuteSelectPreviousEvent(null);
                    }
                    else if (e.Key == Key.F4)
                    {
                        e.Handled = true;
                        ExecuteSelectNextEvent(null);
                    }
                }
            }
        }
        #endregion
    }

#pragma warning disable 0649
#pragma warning disable 0169

    [Serializable]
    [G2Type("ZAT2Controller.SEventPreviewInfo")]
    class PreviewEventInfo
    {
        [G2Name("m_nEventID")]
        public Int32 EventId;

        [G2Name("m_sConsumerID")]
        public String ConsumerId;

        [G2Name("m_fDuration")]
        public Double Duration;

        [G2Name("m_sExtraDataTypeName")]
        public String ExtraDataTypeName;

        /// <summary>
        /// Extra data kept as name-to-value pairs of untyped objects, alongside the type name in
        /// ExtraDataTypeName.
        /// </summary>
        [G2Name("m_extraDataProperties")]
        public Dictionary<String, Object> ExtraDataProperties;
    }

#pragma warning restore 0169
#pragma warning restore 0649
}
