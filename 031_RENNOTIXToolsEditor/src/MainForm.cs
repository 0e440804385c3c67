/*
 * Hosts the editor's main window: it builds the plug-in services, actions, menus, toolbars and
 * docking tool windows, binds them to the workspace's current document, and saves and restores
 * window, docking, recent-file and per-view settings. The constructor connects to the resource
 * database, opens the engine connection listener and creates the workspace. MainForm_Load then
 * runs the initialization steps in a fixed order with the form hidden, and OnShown ends the
 * action-manager update and marks start-up complete. Workspace events drive view binding, the
 * title, status text, recent files and the file-change dialog. OnClosing saves settings and layout
 * before Dispose tears down services, workspace, engines and the resource database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Aga.Controls.Tree;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Apps.Editor.Model.TraceViewer;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using RENNOTIX.Apps.Editor.View.AssetBrowser;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.BrickGraph;
using RENNOTIX.Apps.Editor.View.BrickProperties;
using RENNOTIX.Apps.Editor.View.Bricks;
using RENNOTIX.Apps.Editor.View.Debug;
using RENNOTIX.Apps.Editor.View.EntityPropertyGrid;
using RENNOTIX.Apps.Editor.View.EnumEditor;
using RENNOTIX.Apps.Editor.View.Errors.Browser;
using RENNOTIX.Apps.Editor.View.Errors.Dialogs;
using RENNOTIX.Apps.Editor.View.ProgressUnlock;
using RENNOTIX.Apps.Editor.View.ResourceProfiler;
using RENNOTIX.Apps.Editor.View.SceneIssues;
using RENNOTIX.Apps.Editor.View.SourceControl;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Apps.ResourceAnalyzer.Windows;
using RENNOTIX.Base.CommandLineParser;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListWindows;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.ResourceReferences;
using RENNOTIX.Editor.View.RuntimeParameters;
using RENNOTIX.Editor.View.SequenceEditor;
using RENNOTIX.ToolsBase.BugDatabase;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.ActionBindings;
using RENNOTIX.Tools.Editor.CommandLineTools;
using RENNOTIX.Tools.Editor.Favorites;
using RENNOTIX.Tools.Editor.FrozenState;
using RENNOTIX.Tools.Editor.Help;
using RENNOTIX.Tools.Editor.HideState;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Scripting;
using RENNOTIX.Tools.Editor.Services.DOMServices;
using RENNOTIX.Tools.Editor.Services.EditorSettingsServices;
using RENNOTIX.Tools.Editor.Services.EngineServices;
using RENNOTIX.Tools.Editor.Services.PanelServices;
using RENNOTIX.Tools.Editor.Services.ResourceActionsServices;
using RENNOTIX.Tools.Editor.Services.UserSettingsServices;
using RENNOTIX.Tools.Editor.Views;
using RENNOTIX.Tools.Editor.Views.CommandHistory;
using RENNOTIX.Tools.Editor.Views.Engine;
using RENNOTIX.Tools.Editor.Views.EngineConnections;
using RENNOTIX.Tools.Editor.Views.Entities;
using RENNOTIX.Tools.Editor.Views.FileChangeNotification;
using RENNOTIX.Tools.Editor.Views.Placeholder;
using RENNOTIX.Tools.Editor.Views.Repository;
using RENNOTIX.Tools.Editor.Views.Resources;
using RENNOTIX.Tools.Editor.Views.SceneTree;
using RENNOTIX.Tools.Editor.Views.SnapSettings;
using RENNOTIX.Tools.Editor.Views.SplashScreen;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Apps.Editor.View.UserOptions;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.G2Utility.Threading;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Apps.Editor.View.PinSignalLogging;
using RENNOTIX.Apps.Editor.View.SupportedTypes;

namespace RENNOTIX.Tools.Editor
{
    /// <summary>
    /// Main editor window and also the IEditorService that plug-ins reach through the service
    /// manager: GetPluginDescriptor registers this very instance under that interface, so status
    /// text, custom toolbars, entity categories, settings nodes and the entity visibility rule all
    /// come from here. The static MainApplicationForm points at the most recently constructed
    /// instance.
    /// </summary>
    internal sealed class MainForm : Form, IEditorService, IPlugin
    {
        // Used by vendor menus
        public const string DEVELOPER_MENU_ACTION_GROUP_NAME = "Developer";

        /// <summary>
        /// Returns the static ServiceManager.Instance, not the serviceManager field built in
        /// InitializePluginServices; LoadSettings and SaveSettings fetch named services through
        /// this property after IsServiceLoaded has checked the field's LoadedServices.
        /// </summary>
        public IServiceManager ServiceManager
        {
           get { return RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance; }

        }

        /// <summary>
        /// Used both as the capacity of the recent-files collection and as the number of
        /// recent-file menu actions, so every stored entry has a menu slot.
        /// </summary>
        private const int MAX_RECENT_FILES = 20;
        /// <summary>
        /// Key prefix for the recent-files list; LoadRecentFiles and SaveRecentFiles append
        /// ProjectPath.Name so each project keeps its own list under it.
        /// </summary>
        private const string RECENT_FILES_ROOT = @"Software\IO Interactive\G2\Editor\RecentFiles\";
        /// <summary>
        /// The toolbar label names the layout currently in force, so after switching to Legacy the
        /// Legacy text and image are shown.
        /// </summary>
        private const string LAYOUT_G2_LABEL = "Toggle Keyboard Layout (current: G2)";
        private const string LAYOUT_LEGACY_LABEL = "Toggle Keyboard Layout (current: Legacy)";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel appStatusText;
        private System.Windows.Forms.Timer runScriptTrigger;
        private Xceed.DockingWindows.DockLayoutManager dockLayoutManager;
        private MenuStripEx mainMenu;
        private System.Windows.Forms.ToolStripStatusLabel longOperationStatusText;
        private System.Windows.Forms.ToolStripProgressBar longOperationProgressBar;

        /// <summary>
        /// Filled by InitializeResourceServer from the 'assembly:/' resource root; stays null until
        /// MainForm_Load has run that step.
        /// </summary>
        private string assemblyPath;
        /// <summary>
        /// Startup scene from the command line; OpenStartupDocumentAfterFullInitialization opens it
        /// only when no recovery files were loaded instead.
        /// </summary>
        private readonly string startupDocumentPath;
        /// <summary>
        /// Action-system conditions fetched in InitializeEditorActions; the DisplayHidden and
        /// SelectionLocked properties read and write their values, and their Changed events raise
        /// this form's own events.
        /// </summary>
        private SimpleCondition displayHidden;
        private SimpleCondition selectionLocked;
        private ActionGroup mainActionGroup;
        /// <summary>
        /// Set at the end of OnShown. Until then OnClosing cancels every close, and
        /// runScriptTrigger_Tick returns without doing anything.
        /// </summary>
        private bool initComplete;
        /// <summary>
        /// Set at the end of CreateViews; BindAllViewsToDocument does nothing while this is false,
        /// because the views it assigns do not exist yet.
        /// </summary>
        private bool viewsInitialized;
        /// <summary>
        /// Null when the listener on port 16001 could not be created; EngineControllerList is then
        /// handed that null.
        /// </summary>
        private EngineConnectionListener engineConnectionListener;

        /// <summary>
        ///  The status strip at the bottom of the Main Editor Form.
        /// </summary>
        public StatusStrip StatusStrip
        {
            get { return statusStrip1; }
        }

        /// <summary>
        /// The DockLayoutManager for the main application form.
        /// </summary>
        public Xceed.DockingWindows.DockLayoutManager DockLayoutManager
        {
            get { return dockLayoutManager; }
        }

        /// <summary>
        /// The main instance of this form.
        /// </summary>
        public static MainForm MainApplicationForm
        {
            get { return mainApplicationForm; }
        }

        /// <summary>
        /// The base path of the Editor binaries.
        /// </summary>
        public string AssemblyPath
        {
            get { return assemblyPath; }
        }

        /// <summary>
        /// These view properties are assigned in CreateViews and CreateWpfViews. The WPF ones stay
        /// null where WpfAvailable is false, and DebugViewWindow also without the
        /// enableDeveloperMode option, which is why LoadSettings and SaveSettings test them for
        /// null.
        /// </summary>
        public GraphView GraphView { get; private set; }

        public Views.Engine.EngineView EngineView { get; private set; }

        public Views.SceneTree.SceneEntityView SceneView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase BrickView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase RecordsOnSceneView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase RepositoryContentView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase RepositoryDetailView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase SceneIssuesView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase DebugViewWindow { get; private set; }

        public AssetBrowserWpfToolWindow AssetBrowser { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase ResourcePreview { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase ResourceAnalyzer { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase ResourceAnalyzerDetailView { get; private set; }

        public RENNOTIX.Apps.Editor.View.WpfToolWindow.WpfToolWindowBase ResourceAnalyzerTreeView { get; private set; }

        /// <summary>
        /// Created on first access, e.g. when its lazy dock window is first shown; it loads and
        /// saves no user settings.
        /// </summary>
        public EntityView EntityTypeBrowser
        {
            get { return entityView ?? (entityView = new EntityView()); }
        }

        /// <summary>
        /// Created on first access and loads its settings under 'ResourceView.' once. SaveSettings
        /// writes nothing for it while resourceView is still null, so a browser never opened this
        /// session leaves its stored keys untouched.
        /// </summary>
        public ResourceView ResourceBrowser
        {
            get
            {
                if (resourceView == null)
                {
                    resourceView = new ResourceView();
                    resourceView.LoadSettings("ResourceView.", userSettingsService.UserSettings);
                }
                return resourceView;
            }
        }

        private RuntimeParametersView RuntimeParametersView
        {
            get { return runtimeParametersView ?? (runtimeParametersView = new RuntimeParametersView()); }
        }

        /// <summary>
        /// Built around EngineView as it is at first read; read before CreateViews assigns
        /// EngineView, it would receive null.
        /// </summary>
        private EngineConnectionsView EngineConnectionsView
        {
            get
            {
                if (engineConnectionsView == null)
                {
                    engineConnectionsView = new EngineConnectionsView(EngineView);
                    engineConnectionsView.LoadSettings("EngineConnectionsView.", userSettingsService.UserSettings);
                }
                return engineConnectionsView;
            }
        }

        /// <summary>
        /// Built from the shared engines list; like the resource browser it is saved only once it
        /// has been created.
        /// </summary>
        private SnapSettingsView SnapSettingsView
        {
            get
            {
                if (snapSettingsView == null)
                {
                    snapSettingsView = new SnapSettingsView(engines);
                    snapSettingsView.LoadSettings("SnapSettingsView.", userSettingsService.UserSettings);
                }
                return snapSettingsView;
            }
        }

        /// <summary>
        /// Wraps viewportController, which CreateViews creates; this view loads no user settings
        /// and SaveSettings does not save it.
        /// </summary>
        private ViewportSettingsView ViewportSettingsView
        {
            get
            {
                if (viewportSettingsView == null)
                {
                    viewportSettingsView = new ViewportSettingsView(viewportController);
                }
                return viewportSettingsView;
            }
        }

        /// <summary>
        /// Created on first access; ShowReferenceView reaches it through this property right after
        /// activating its dock window.
        /// </summary>
        private RENNOTIX.Editor.View.ResourceReferences.ResourceReferencesView ResourceReferencesView
        {
            get { return resourceReferencesView ?? (resourceReferencesView = new RENNOTIX.Editor.View.ResourceReferences.ResourceReferencesView()); }
        }

        /// <summary>
        /// Created on first access when its lazy dock window is shown.
        /// </summary>
        private CommandHistoryView CommandHistoryView
        {
            get { return commandHistoryView ?? (commandHistoryView = new CommandHistoryView()); }
        }

        /// <summary>
        /// Engine controllers shared with the workspace, EngineView, EngineService and
        /// SnapSettingsView; Dispose releases them after the workspace.
        /// </summary>
        private EngineControllerList engines;
        private ResourceView resourceView;
        private EntityView entityView;
        private SnapSettingsView snapSettingsView;
        private ViewportSettingsView viewportSettingsView;
        private RENNOTIX.Editor.View.ResourceReferences.ResourceReferencesView resourceReferencesView;
        private CommandHistoryView commandHistoryView;
        private EngineConnectionsView engineConnectionsView;
        /// <summary>
        /// Dispatcher over this form, also registered with RemoteCallManager until Dispose clears
        /// it; work queued through it is run via this form.
        /// </summary>
        private readonly IDispatcher mainDispatcher;
        private Workspace.Workspace workspace;
        /// <summary>
        /// Supplied by the caller; its InnerSynchronizer points at this form from the constructor
        /// until Dispose clears it and drops the reference.
        /// </summary>
        private DeferringControlSynchronizer deferringControlSynchronizer;

        /// <summary>
        /// Keeps toolbar placement in ToolStrips.config in the user's Editor data folder; OnClosing
        /// stores the current placement.
        /// </summary>
        private readonly ToolStripController toolStripController;

        internal EngineControllerList EnginesControl { get { return engines; } }

        /// <summary>
        /// Controls all the viewports in the Editor
        /// </summary>
        internal ViewportController ViewportController { get { return viewportController; } }

        private ViewportController viewportController;

        private RENNOTIX.Editor.View.RuntimeParameters.RuntimeParametersView runtimeParametersView;
        private ServiceManager serviceManager;
        private ISourceControlService sourceControlService;
        /// <summary>
        /// Cleared by the script trigger when the command line asks to exit after running, so
        /// OnClosing closes without the save prompt.
        /// </summary>
        private bool askForSaveOnExit = true;

        /// <summary>
        /// Command line arguments are parsed to this object.
        /// </summary>
        private readonly EditorRunOptions runOptions = EditorRunOptions.GetFromCommandLine();

        /// <summary>
        /// A collection of all recently opened files.
        /// </summary>
        private readonly RecentFilesCollection recentFiles = new RecentFilesCollection(MAX_RECENT_FILES);

        /// <summary>
        /// Toolbars plug-ins register from their ReadyForCustomMainToolbars handler;
        /// InitMainMenuAndToolbar adds them to the top panel once, so a toolbar registered after
        /// that is never added.
        /// </summary>
        private readonly List<ToolStrip> customToolstrips = new List<ToolStrip>();

        /// <summary>
        /// Takes care of handling pinned trace messages so that they become errors in the Errors window.
        /// </summary>
        private PinnedTraceMessageErrorManagerBinding pinnedTraceMessageErrorManagerBinding;
        private TraceSinkMonitorService traceSinkMonitorService;

        private ErrorBrowser errorBrowser;
        /// <summary>
        /// The central error manager for the editor. All errors passed around in the editor is initially
        /// signalled to this class. 
        /// </summary>
        private ErrorManager errorManager;

        /// <summary>
        /// This presents a non modal dialog whenever a non modal notification is passed to it.
        /// </summary>
        private NonModalNotificationManager nonModalNotificationManager;

        private EditorSettingsService editorSettingsService;
        private IUserSettingsService userSettingsService;

        private CommandLineToolsLauncher commandLineToolsLauncher;
        private TargetManagerStatusChecker targetManagerStatusChecker;

        private static MainForm mainApplicationForm;

        private readonly SplashScreen splashScreen;

        private FileChangeNotificationDialog fileChangeNotificationDialog;

        /// <summary>
        /// Used for context-based help in the status bar
        /// </summary>
        private StatusBarHelp statusBarHelp;

        private UserOptionsManager userOptionsManager;

        /// <summary>
        /// Registered under 'MainForm.' once the user-options manager signals it is ready.
        /// </summary>
        private readonly MainFormUserOptions userOptions = new MainFormUserOptions();

        private UserOptionsViewManager userOptionsViewManager;

        /// <summary>
        /// Tears down in a set order: status help and live debugging first, the dock windows closed
        /// through the PanelService, error and trace components, then all services shut down before
        /// the workspace's handlers are detached and the workspace disposed, followed by engines,
        /// listener, resource database, dispatcher and synchronizer. DisposeAndNull leaves each
        /// field null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            using (Operation op = Operation.Start("Shutting down the editor"))
            {
                // Mono's Application.Exit closes the form, which disposes it, and then disposes it
                // again: the second time finds the services shut down and the members let go.
                if (disposing && !IsDisposed)
                {
                    DisposableUtil.DisposeAndNull(ref statusBarHelp);

                    Singleton<LiveDebugManager>.Instance.DisconnectEngine();

                    if (components != null)
                    {
                        components.Dispose();
                    }

                    dockLayoutManager.SuspendLayout();
                    // Casts to the concrete PanelService to reach CloseDockWindows; the docking
                    // layout is suspended here and not resumed in this method.
                    PanelService panelService = (PanelService)serviceManager.GetServiceInstance<IPanelService>();
                    panelService.CloseDockWindows();

                    DisposableSingleton<EntityCategoryManager>.Instance.Dispose();

                    DisposableUtil.DisposeAndNull(ref pinnedTraceMessageErrorManagerBinding);
                    DisposableUtil.DisposeAndNull(ref traceSinkMonitorService);
                    DisposableUtil.DisposeAndNull(ref targetManagerStatusChecker);

                    DisposableUtil.DisposeAndNull(ref fileChangeNotificationDialog);

                    DisposableUtil.DisposeAndNull(ref viewportController);
                    DisposableUtil.DisposeAndNull(ref userOptionsViewManager);

                    DisposableUtil.DisposeAndNull(ref errorBrowser);
                    DisposableUtil.DisposeAndNull(ref errorManager);
                    DisposableUtil.DisposeAndNull(ref nonModalNotificationManager);

                    editorSettingsService = null;
                    sourceControlService = null;

                    if (serviceManager != null)
                    {
                        serviceManager.ShutdownAllServices();
                        serviceManager = null;
                    }

                    if (workspace != null)
                    {
                        // Only these three handlers are detached before disposal, so the
                        // workspace's closing and change events stop reaching this form.
                        workspace.FileChanged -= OnWorkspaceFileChanged;
                        workspace.CurrentDocumentClosing -= OnCurrentDocumentClosing;
                        workspace.CurrentDocumentChanged -= OnCurrentDocumentChanged;

                        DisposableUtil.DisposeAndNull(ref workspace);
                    }

                    DisposableUtil.DisposeAndNull(ref engines);
                    DisposableUtil.DisposeAndNull(ref engineConnectionListener);

                    // The disconnect handler is removed before Shutdown, so any
                    // ResourceDatabaseDisconnected raised from here on no longer queues the
                    // shutdown dialog and Application.Exit.
                    Singleton<ResourceDatabase>.Instance.ResourceDatabaseDisconnected -= OnResourceDatabaseDisconnected;
                    ResourceDatabase.Shutdown();

                    RemoteCallManager.SetMainDispatcher(null);
                    DisposableUtil.DisposeAndNull(ref userOptionsManager);

                    // Undoes the link made in the constructor, so the caller's synchronizer no
                    // longer forwards to this form.
                    deferringControlSynchronizer.InnerSynchronizer = null;
                    deferringControlSynchronizer = null;
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Windows Forms designer layout: the status strip sits in the bottom tool-strip panel, the
        /// docking manager fills the content panel, and runScriptTrigger ticks every 1000 ms once
        /// InitializeScripting starts it. Mouse-down on the top tool-strip panel and the active
        /// tool window change are also wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.appStatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.longOperationStatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.longOperationProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.runScriptTrigger = new System.Windows.Forms.Timer(this.components);
            this.dockLayoutManager = new Xceed.DockingWindows.DockLayoutManager();
            this.mainMenu = new RENNOTIX.Tools.Editor.MenuStripEx();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dockLayoutManager)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1130, 621);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 24);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(1130, 668);
            this.toolStripContainer1.TabIndex = 7;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.appStatusText,
            this.longOperationStatusText,
            this.longOperationProgressBar});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1130, 22);
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // appStatusText
            // 
            this.appStatusText.Name = "appStatusText";
            this.appStatusText.Size = new System.Drawing.Size(1115, 17);
            this.appStatusText.Spring = true;
            this.appStatusText.Text = "Ready";
            this.appStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // longOperationStatusText
            // 
            this.longOperationStatusText.Name = "longOperationStatusText";
            this.longOperationStatusText.Size = new System.Drawing.Size(63, 17);
            this.longOperationStatusText.Text = "Operation:";
            this.longOperationStatusText.Visible = false;
            // 
            // longOperationProgressBar
            // 
            this.longOperationProgressBar.Name = "longOperationProgressBar";
            this.longOperationProgressBar.Size = new System.Drawing.Size(100, 16);
            this.longOperationProgressBar.Visible = false;
            // 
            // runScriptTrigger
            // 
            this.runScriptTrigger.Interval = 1000;
            this.runScriptTrigger.Tick += new System.EventHandler(this.runScriptTrigger_Tick);
            // 
            // dockLayoutManager
            // 
            this.dockLayoutManager.Style = Xceed.DockingWindows.RenderStyle.VisualStudio2008;
            this.dockLayoutManager.Initialize(this.toolStripContainer1.ContentPanel, null);
            this.dockLayoutManager.ActiveToolWindowChanged += new System.EventHandler(this.dockLayoutManager_ActiveToolWindowChanged);
            // 
            // mainMenu
            // 
            this.mainMenu.ClickThrough = true;
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(1130, 24);
            this.mainMenu.TabIndex = 8;
            this.mainMenu.Text = "menuStrip1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1130, 692);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.mainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Editor";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dockLayoutManager)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Does the work that must precede the controls: working directory, dispatcher,
        /// resource-server connection, engine listener and workspace. A failed resource-server
        /// connection shows an error and calls Application.Exit, but the constructor still runs to
        /// its end.
        /// </summary>
        public MainForm(SplashScreen splashScreen, DeferringControlSynchronizer deferringControlSynchronizer)
        {
            this.deferringControlSynchronizer = deferringControlSynchronizer;

            // change application base directory to allow load of assemblies
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            this.splashScreen = splashScreen;
            splashScreen.Owner = this;

            // Assigned early, so code running later in this constructor can already read
            // MainApplicationForm.
            mainApplicationForm = this;

            if (DisposableSingleton<ScriptManager>.Instance.IsScriptingEnabled)
            {
                // Import entire assembly into scripting manager.
                // This means that any functions added to classes fulfilling the following conditions
                // (namespace, accessibility, static etc) will be accessible to the scripting manager.
                DisposableSingleton<ScriptManager>.Instance.ImportAssemblyForType(GetType());
                // add global scripting functions
                ScriptCommands scriptFunctions = new ScriptCommands(DisposableSingleton<ScriptManager>.Instance);
            }

            // From here on the caller's deferring synchronizer forwards to this form.
            deferringControlSynchronizer.InnerSynchronizer = this;

            mainDispatcher = new SynchronizedDispatcher(this);
            RemoteCallManager.SetMainDispatcher(mainDispatcher);

            try
            {
                using (Operation.StartUserOperation("Connecting to resource server"))
                {
                    // Reading the singleton performs the connection inside this user operation; a
                    // failure arrives either as ConnectionException or wrapped in
                    // TypeInitializationException, and both get the same error and exit.
                    ResourceDatabase resourceDatabase = Singleton<ResourceDatabase>.Instance;
                }
            }
            catch (TypeInitializationException)
            {
                Dialog.ShowError(this, "Editor could not establish a connection to the resource server. It will now shut down.");
                // Application.Exit does not end the constructor; the steps below still run.
                Application.Exit();
            }
            catch (ConnectionException)
            {
                Dialog.ShowError(this, "Editor could not establish a connection to the resource server. It will now shut down.");
                Application.Exit();
            }

            targetManagerStatusChecker = new TargetManagerStatusChecker();

            try
            {
                // Listens on port 16001 for engines that open the connection themselves; if that
                // fails a warning is posted and only engine-initiated connections are lost.
                engineConnectionListener = new EngineConnectionListener(16001);
            }
            catch (EngineConnectionException e)
            {
                TraceSink.PostWarning(
                    "Engine Connections",
                    "{0}. Engine-initiated connections will not be possible.",
                    e.Message);
                engineConnectionListener = null;
            }
            engines = new EngineControllerList(engineConnectionListener);


            // Required for Windows Form Designer support
            InitializeComponent();

            // Set last winow state
            if (Properties.Settings.Default.LastWindowStateSet)
            {
                // Manual start position lets the saved location apply. Only the saved top-left
                // point is tested: a point at (5000, 100) on a virtual screen 3840 pixels wide
                // puts the window 40 pixels right of and below the primary screen's corner
                // instead.
                StartPosition = FormStartPosition.Manual;
                Size = Properties.Settings.Default.LastWindowSize;
                Point pos = Properties.Settings.Default.LastWindowPosition;
                Rectangle virtualScreen = SystemInformation.VirtualScreen;
                if (virtualScreen.Contains(pos))
                {
                    Location = pos;
                }
                else
                {
                    pos = Screen.PrimaryScreen.Bounds.Location;
                    pos.Offset(40, 40);
                    Location = pos;
                }

                if (Properties.Settings.Default.LastWindowState != FormWindowState.Minimized)
                {
                    // Note that we can't set the startup state to minimized!
                    WindowState = Properties.Settings.Default.LastWindowState;
                }
            }

            // Per-user data folder for the editor; ToolStrips.config and the docking layout file
            // both live there.
            string userFolder = Helpers.GetFileNameInUserDataDirectory("Editor");

            toolStripController = new ToolStripController(Path.Combine(userFolder, "ToolStrips.config"));
            // Redraw of the tool-strip container stays off until OnShown turns it back on, so
            // toolbars are built without being painted step by step.
            ControlUtil.SetRedraw(toolStripContainer1, false);
            toolStripController.AddContainer(toolStripContainer1);
            // Toolbars with no stored placement go to the top panel of toolStripContainer1.
            toolStripController.DefaultPanel = toolStripContainer1.Name + ".Top";

            using (Progress.Start("Creating workspace"))
            {
                // The workspace gets the engine list; its FileChanged event is hooked here at
                // once, the other workspace events only in InitializeWorkspace during Load.
                workspace = new Workspace.Workspace(engines);
            }
            workspace.FileChanged += OnWorkspaceFileChanged;

            startupDocumentPath = runOptions.StartupScene;
        }

        internal void ResetWindowLayout()
        {
            dockLayoutManager.SuspendLayout();
            try
            {
                // with visual studio style there is a bug when ToolWindows
                // are not part of the layout - an exception will be thrown
                // the following works around this - setting visible to false
                // puts the ToolWindow out of the layout and we can safely modify it
                foreach (Xceed.DockingWindows.ToolWindow toolWindow in dockLayoutManager.ToolWindows)
                {
                    toolWindow.ToolWindowVisible = false;
                }

                // Loads the DefaultLayout.xml resource embedded beside this type. The stream is
                // read twice: ReplaceMissingDockingComponents parses it to add placeholders for
                // keys the editor lacks, so it is rewound to the start before LoadLayout reads it
                // again.
                using (Stream defaultLayout = GetType().Assembly.GetManifestResourceStream(GetType(), "DefaultLayout.xml"))
                {
                    G2Debug.Assert(defaultLayout != null);
// ReSharper disable AssignNullToNotNullAttribute
                    ReplaceMissingDockingComponents(defaultLayout);
// ReSharper restore AssignNullToNotNullAttribute
                    defaultLayout.Seek(0, SeekOrigin.Begin);
                    dockLayoutManager.LoadLayout(defaultLayout);
                }
            }
            finally
            {
                dockLayoutManager.ResumeLayout();
            }
        }

        private void OnPropertyChangesBeginning()
        {
        }

        /// <summary>
        /// Runs after EngineView finishes a batch of property changes, so the Undo and Redo actions
        /// reflect the new command history.
        /// </summary>
        private static void OnPropertyChangesEnded()
        {
            EditActions.UpdateUndoRedoEnabled();
        }

        private void OnResourceDatabaseDisconnected()
        {
            // Only queues the work through the main dispatcher, so the error dialog and exit run
            // from that queue rather than inside the database's event call.
            mainDispatcher.BeginInvoke(new System.Action(HandleResourceDatabaseDisconnected));
        }

        private static void HandleResourceDatabaseDisconnected()
        {
            TraceSink.TraceWarning("Editor", "ResourceDatabase was disconnected");
            Dialog.ShowError("The Resourceserver was disconnected. Editor cannot run with no Resourceserver connected. Shutting down. Use the recovery system to recover any unsaved work");
            Application.Exit(); // Do not allow "do you really want to exit?" - that half-dead state is bad!
        }

        /// <summary>
        /// Finishes start-up once the window is shown: command-line tools, menu visibility, ending
        /// the action-manager update begun in MainForm_Load, closing the splash and turning toolbar
        /// redraw back on. initComplete is set only after all of this, and OnClosing and
        /// runScriptTrigger_Tick both wait on it.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            using (Operation.StartUserOperation("Activating editor"))
            {
                using (Progress.Start("Initializing tools"))
                {
                    // Needs commandLineToolsLauncher, created in InitializeViews during Load,
                    // which has already run by the time the form is shown.
                    LoadCommandLineToolDefinitions();

                    if (!mainMenu.Visible)
                    {
                        mainMenu.Visible = true;
                    }
                    
                    // Releases the suspension made in the action startup code
                    ActionManager.Instance.EndUpdate();

                    splashScreen.StartClosing();

                    ControlUtil.SetRedraw(toolStripContainer1, true);
                    toolStripContainer1.Refresh();
                    UpdateRecentFilesMenu();
                }

                initComplete = true;

                base.OnShown(e);
            }
        }

        /// <summary>
        /// Adds one action per defined command-line tool to the Tools group. Only LoadException is
        /// caught and traced, after which start-up goes on without those tools; any other exception
        /// leaves this method.
        /// </summary>
        private void LoadCommandLineToolDefinitions()
        {
            try
            {
                ActionGroup tools = ActionManager.Instance.FindGroup("Tools");
                G2Debug.Assert(tools != null);


                commandLineToolsLauncher.LoadDefinitions();
                commandLineToolsLauncher.CreateActions(tools);
            }
            catch (CommandLineTools.LoadException e)
            {
                TraceSink.TraceWarning("Editor", "Error initializing command line tool definitions:\n{0}", e);
            }
        }

        private void LoadRecentFiles()
        {
            // Reads the list stored under the key for the current project's name.
            recentFiles.Load(RECENT_FILES_ROOT + ProjectPath.Name);
        }

        private void LoadSettings()
        {
            bool hidden;
            // A missing setting reads as false, so hidden entities are not displayed on a first
            // run.
            if (!userSettingsService.UserSettings.TryGetSetting("DisplayHidden", out hidden)) hidden = false;
            DisplayHidden = hidden;
            
            DisposableSingleton<UserOptionsManager>.Instance.LoadSettings("UserOptions.", userSettingsService.UserSettings);
            using (Progress.Start("Loading engine view settings"))
            {
                EngineView.LoadSettings("EngineView.", userSettingsService.UserSettings);
            }

            SceneView.LoadSettings("SceneView.", userSettingsService.UserSettings);
            // Prefixes here must match those in SaveSettings; 'SceneIssuesView' has no trailing
            // dot in either place, so its keys are still found.
            BrickView?.LoadSettings("BrickView.", userSettingsService.UserSettings);
            if (AssetBrowser != null)
            {
                AssetBrowser.LoadSettings("UnifiedAssetView.", userSettingsService.UserSettings);
                // Insert-entity from the selection actions is wired only when the asset browser
                // exists, which needs WPF.
                SelectionActions.OnInsertEntity += EntityActions.CreateEntityInActiveScope;
            }

            SceneIssuesView?.LoadSettings("SceneIssuesView", userSettingsService.UserSettings);

            using (Progress.Start("Loading favorites"))
            {
                Singleton<FavoritesManager>.Instance.Load(this);
            }

            if (DebugViewWindow != null)
            {
                using (Progress.Start("Loading Debug View settings"))
                {
                    DebugViewWindow.LoadSettings("DebugViewWindow.", userSettingsService.UserSettings);
                }
            }

            // Each named service is queried only after IsServiceLoaded finds it among the loaded
            // services, so one that was not loaded is skipped rather than looked up.
            if (IsServiceLoaded("LoadoutEditor"))
            {
                var loadoutService = ServiceManager.GetNamedServiceInstance<IUserCustomizable>("LoadoutEditor");
                loadoutService.LoadSettings("LoadoutEditor", userSettingsService.UserSettings);
            }

            if (IsServiceLoaded("BrickGraphService"))
            {
                var brickgraphService = ServiceManager.GetNamedServiceInstance<IUserCustomizable>("BrickGraphService");
                brickgraphService.LoadSettings("BrickGraph", userSettingsService.UserSettings);
            }
        }

        /// <summary>
        /// Whether a plug-in service of that name was added: the loadout editor is a plug-in
        /// listed in the editor settings, and the WPF services are left out without WPF.
        /// </summary>
        private bool IsServiceLoaded(string serviceName)
        {
            // Compares ServiceName with ordinal, case-sensitive string equality against the
            // services held by the serviceManager field.
            return serviceManager.LoadedServices.Any(service => service.ServiceName == serviceName);
        }

        // Handles both successful and unsuccessful resource database getresource
        // requests - if the request fails due to the resource not being in the
        // database anymore, it is removed from the recent items list and user is
        // notified about this

        private void OnRecentFileOpen(string filePath)
        {
            // Called by the recent-file menu actions set up in InitializeEditorActions with the
            // stored path.
            try
            {
                // note that OpenDocumentSafely also will open the file, if the user blocks
                // it for support purposes. However, we do not want the file to be deleted from
                // the recent files list, just because it is blocked.
                
                if (!File.Exists(filePath))
                {
                    // The entry is removed, the list saved and the menu rebuilt before the error
                    // is shown, so the menu is already current when the message appears.
                    recentFiles.Remove(filePath);
                    SaveRecentFiles();
                    UpdateRecentFilesMenu();

                    string errorText = string.Format("The file '{0}' doesn't exist.\n\nIt has been removed from the Recent files menu.", filePath);
                    Dialog.ShowError(errorText);
                    return;
                }
                workspace.OpenDocumentSafely(filePath);
            }
            catch (Exception e)
            {
                // Any exception while opening goes to the crash handler instead of back into the
                // menu action.
                CrashHandler.CrashOnException(e);
            }
        }

        /// <summary>
        /// Order matters: the save prompt, recording the open scene in recent files, the service
        /// and start-up checks, draining queued thread-pool work, then saving user settings, window
        /// state, viewports, toolbars and docking layout before all documents close. Any exception
        /// goes to the crash handler, and base.OnClosing still runs afterwards.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                bool hasCurrentDocument = false;

                // With askForSaveOnExit false the prompt is skipped and hasCurrentDocument stays
                // false, so the open scene is not added to recent files.
                if (askForSaveOnExit && !workspace.CanCloseDocument(ref hasCurrentDocument))
                {
                    e.Cancel = true;
                    return;
                }

                if (hasCurrentDocument)
                {
                    string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(workspace.CurrentDocument.SceneEntity.StoredInResource);
                    UpdateRecentFiles(path);
                }

                // This check comes after the recent-files update, so a close refused by a service,
                // or tried before OnShown finished, has still recorded the scene.
                if (!serviceManager.CanClose() || !initComplete)
                {
                    e.Cancel = true;
                    return;
                }

                using (ProgressLogWindow.ShowIfHidden(this))
                using (Progress.Start("Waiting for asynchronous jobs to complete"))
                {
                    // Application.DoEvents is passed in so the window keeps processing messages
                    // while queued work items finish.
                    ThreadPoolHelper.WaitForWorkItemsToComplete(Application.DoEvents);
                }

                // SaveSettings is detached from the settings-saving event and then called once
                // directly, so later UserSettingsSaving events no longer reach this form's views.
                userSettingsService.UserSettingsSaving -= SaveSettings;
                SaveSettings();
                SaveWindowState();

                Singleton<RuntimeParameterManager>.Instance.DetachFromEngineEvents();

                // Store settings for our viewport in the editor
                viewportController.StoreSettings();

                // Store the Actor Interface ToolBar Settings for Reload in next Editor Session
                toolStripController.StoreSettings();

                // Save all current editor settings before exit                
                Properties.Settings.Default.Save();
                string userFolder = Helpers.GetFileNameInUserDataDirectory("Editor");

                // Written to the same file CreateViews loads on the next start.
                dockLayoutManager.SaveLayout(Path.Combine(userFolder, "XceedDocking.dockconfig"));

                ResyncManager.IsShuttingDown = true;
                workspace.CloseAllDocuments();
            }
            catch (Exception e2)
            {
                CrashHandler.CrashOnException(e2);
            }
            base.OnClosing(e);
        }

        private void SaveRecentFiles()
        {
            recentFiles.Save(RECENT_FILES_ROOT + ProjectPath.Name);
        }

        /// <summary>
        /// Stores state and bounds for the constructor to restore. When maximized or minimized,
        /// RestoreBounds is stored: a window maximized from 800x600 at (100, 100) reopens maximized
        /// with those normal bounds kept for un-maximizing.
        /// </summary>
        private void SaveWindowState()
        {
            Properties.Settings.Default.LastWindowState = WindowState;
            Properties.Settings.Default.LastWindowStateSet = true;
            if (WindowState == FormWindowState.Normal)
            {
                Properties.Settings.Default.LastWindowSize = Size;
                Properties.Settings.Default.LastWindowPosition = Location;
            }
            else
            {
                Properties.Settings.Default.LastWindowSize = RestoreBounds.Size;
                Properties.Settings.Default.LastWindowPosition = RestoreBounds.Location;
            }
        }

        /// <summary>
        /// Mirror of LoadSettings with the same key prefixes; lazily created views whose fields are
        /// still null write nothing. It runs from OnClosing and, until then, whenever
        /// UserSettingsSaving is raised.
        /// </summary>
        private void SaveSettings()
        {
            Singleton<FavoritesManager>.Instance.Save();

            userSettingsService.UserSettings.SetUserSetting("DisplayHidden", DisplayHidden);

            DisposableSingleton<UserOptionsManager>.Instance.SaveSettings("UserOptions.", userSettingsService.UserSettings);

            EngineView.SaveSettings("EngineView.", userSettingsService.UserSettings);

            if (snapSettingsView != null)
            {
                snapSettingsView.SaveSettings("SnapSettingsView.", userSettingsService.UserSettings);
            }

            if (resourceView != null)
            {
                resourceView.SaveSettings("ResourceView.", userSettingsService.UserSettings);
            }

            if (AssetBrowser != null)
            {
                AssetBrowser.SaveSettings("UnifiedAssetView.", userSettingsService.UserSettings);
            }

            SceneView.SaveSettings("SceneView.", userSettingsService.UserSettings);
            BrickView?.SaveSettings("BrickView.", userSettingsService.UserSettings);
            SceneIssuesView?.SaveSettings("SceneIssuesView", userSettingsService.UserSettings);

            if (engineConnectionsView != null)
            {
                engineConnectionsView.SaveSettings("EngineConnectionsView.", userSettingsService.UserSettings);
            }

            if (DebugViewWindow != null)
            {
                DebugViewWindow.SaveSettings("DebugViewWindow.", userSettingsService.UserSettings);
            }

            if (IsServiceLoaded("LoadoutEditor"))
            {
                var loadoutService = ServiceManager.GetNamedServiceInstance<IUserCustomizable>("LoadoutEditor");

                loadoutService.SaveSettings("LoadoutEditor", userSettingsService.UserSettings);
            }

            if (IsServiceLoaded("BrickGraphService"))
            {
                var brickgraphService = ServiceManager.GetNamedServiceInstance<IUserCustomizable>("BrickGraphService");
                brickgraphService.SaveSettings("BrickGraph", userSettingsService.UserSettings);
            }
        }

        /// <summary>
        /// Both overloads hide the window before adding it, so the docking layout loaded afterwards
        /// decides which windows appear; this one takes any ToolWindow, the other a LazyToolWindow.
        /// </summary>
        private void AddToDockingFrameworkChecked(Xceed.DockingWindows.ToolWindow window)
        {
            window.ToolWindowVisible = false;
            dockLayoutManager.ToolWindows.Add(window);
        }

        /// <summary>
        /// Same as AddToDockingFrameworkChecked, for windows whose content is built on first
        /// display.
        /// </summary>
        private void AddToDockingFramework(LazyToolWindow window)
        {
            window.ToolWindowVisible = false;
            dockLayoutManager.ToolWindows.Add(window);
        }

        public void StopPlaying()
        {
            // Sets the shared engine list's PlayMode to Stopped; OnCurrentDocumentClosing calls
            // this for every document that is not a repository.
            engines.PlayMode = PlayMode.Stopped;         
        }


#region FileActions

        private void OnNewDocumentCreated()
        {
            SetStatusText("New document created");
        }

        /// <summary>
        /// Remembers the workspace's last folders for the next file dialogs; a scene loaded in
        /// recovery mode is not added to recent files and gets its own status text.
        /// </summary>
        private void OnMainSceneLoaded(string fileName, bool inRecoveryMode)
        {
            Properties.Settings.Default.InitialSceneDirectory = workspace.LastSceneFolder;
            Properties.Settings.Default.InitialTemplateDirectory = workspace.LastTemplateFolder;

            if (!inRecoveryMode)
            {
                UpdateRecentFiles(fileName);
                SetStatusText(string.Format("Loaded '{0}'", fileName));
            }
            else
            {
                SetStatusText(string.Format("Recovered '{0}'", fileName));
            }
        }

        /// <summary>
        /// Does nothing until CreateViews has finished. Passing null unbinds the scene, graph and
        /// engine views and also disposes any pending file-change dialog; every bind ends with
        /// ResetEditorStates, which unlocks the selection.
        /// </summary>
        private void BindAllViewsToDocument(EntityDocument document)
        {
            if (!viewsInitialized)
            {
                return;
            }

            using (Progress.Start("Binding views to document"))
            {
                if (document == null)
                {
                    DisposableUtil.DisposeAndNull(ref fileChangeNotificationDialog);
                }

                SceneView.Document = document;
                SceneView.Update();
                GraphView.Document = document;

                EngineView.SetDocument(document);
                EngineView.Update();

                mainApplicationForm.Update();

                ResetEditorStates();
            }
        }

        private void ResetEditorStates()
        {
            SelectionLocked = false;
        }

        private void AddFileToRecentFiles(string fileName)
        {
            recentFiles.Add(fileName);
        }

        /// <summary>
        /// fileName must not be null; an empty name gives just 'Editor [64-bit]', while a document
        /// named Harbor with unsaved changes gives 'Harbor - Editor [64-bit] *'.
        /// </summary>
        private void UpdateTitle(string fileName, bool modified)
        {
            string s = "Editor [64-bit]";

            string title = s;
            if (fileName.Length > 0)
            {
                title = fileName + " - " + s;
            }

            if (modified)
            {
                title += " *";
            }

            Text = title;
        }

        /// <summary>
        /// The list is saved and the menu rebuilt only when the collection reports a change after
        /// Add.
        /// </summary>
        private void UpdateRecentFiles(string filePath)
        {
            AddFileToRecentFiles(filePath);
            if (recentFiles.IsChanged)
            {
                SaveRecentFiles();
                UpdateRecentFilesMenu();
            }
        }

        private void UpdateRecentFilesMenu()
        {
            FileActions.UpdateRecentFilesActions(recentFiles);
        }
#endregion

        // This is done on load to allow setup for all controls in form before showing.
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Runs the start-up chain with the form hidden. Order is required: plug-in services
            // supply sourceControlService and userSettingsService used by the workspace and the
            // hide/freeze serializers; the workspace gets a document before views exist; views are
            // created, then bound by InitializeWorkspace3; menus and toolbars are built from the
            // registered actions; settings load only after all views exist.
            using (Operation.Start("Initializing editor"))
            {
                TraceSink.TraceInfo("Editor", "Initializing app");
                Visible = false;

                // Suspends updates for the ActionManager instance until the OnLoad code is ready for this
                ActionManager.Instance.BeginUpdate();

                try
                {
                    using (Progress.Start("Initialize plugin services"))
                    {
                        InitializePluginServices();
                    }
                }
                catch (RENNOTIX.ToolsBase.Model.PluginServices.ServiceException serviceException)
                {
                    TraceSink.TraceError("Editor", serviceException.ToString());
                    Dialog.ShowError(
                        string.Format(
                            "Plug-in service initialization failed.\n{0}\n (See trace sink for more information.)",
                            ExceptionFormatter.GetMessagesAsLines(serviceException)));
                    // After the error dialog G2Debug.Fail is called; if it returns, start-up
                    // continues with whatever services were set up.
                    G2Debug.Fail("Unrecoverable error loading plug-in services.");
                }

                using (Progress.Start("Initializing editor components"))
                {
                    InitializeBugDatabase();
                    InitializeWorkspace();
                    InitializeHideAndFreezeStates();

                    InitializeResourceServer();
                    InitializeEngine();
                    InitializeWorkspace2();

                    InitializeViews();

                    InitializeWorkspace3();

                    InitializeScripting();
                    RaiseInitializationFinished();

                    InitMainMenuAndToolbar();

                    using (Progress.Start("Loading settings"))
                    {
                        LoadSettings();
                        userSettingsService.UserSettingsSaving += SaveSettings;
                    }
                    
                    // Holding Shift while the editor loads, or setting the
                    // donotlaunchengineexecutable option, skips connecting engines.
                    bool skipEngineAutoLaunch = Control.ModifierKeys == Keys.Shift;
                    skipEngineAutoLaunch |= G2Application.Instance.GetApplicationOptionBool("donotlaunchengineexecutable", false);
                    if (!skipEngineAutoLaunch)
                    {
                        using (Progress.Start("Connecting engine"))
                        {
                            // Connects the active engine and the passive engines marked for
                            // auto-connect; this follows LoadSettings, so EngineView already has
                            // its stored settings.
                            EngineView.ConnectActiveAndAutoConnectedPassiveEngines();
                        }
                    } 
                    
                    LoadRecentFiles();
                    
                    // moved here so that it is ready when the editor window becomes visible
                    Visible = true;
                    Activate();

                    // Source control preparation and the startup document come only after the
                    // window is visible and activated.
                    sourceControlService.TryPrepareEnvironment();
                    OpenStartupDocumentAfterFullInitialization();
                }

                // Periodic recovery saving is switched on after the whole start-up, unless the
                // workspace user options disable recovery.
                if (DisposableSingleton<Workspace.Workspace>.Instance.UserOptions.RecoveryFeatureLevel != RecoveryFeatureLevel.Disabled)
                {
                    DisposableSingleton<Workspace.Workspace>.Instance.FileRecovery.PeriodicSaveEnabled = true;
                }
                TraceSink.TraceInfo("Editor", "Initialization done.");
                SetStatusText("Done.");
            }
        }

        private void OpenStartupDocumentAfterFullInitialization()
        {
            if (! DisposableSingleton<Workspace.Workspace>.Instance.ScanAndAskToLoadRecoveryFiles()) 
            {
                // Important: Only load startup document if there is no recovery file.
                // Otherwise we would create a mess. See G2T-2337.
                if (!String.IsNullOrEmpty(startupDocumentPath))
                    DisposableSingleton<Workspace.Workspace>.Instance.OpenDocument(startupDocumentPath, true);
            }
        }

        /// <summary>
        /// Takes the node lists found under /Settings/Help/BugDatabase, picks the first non-empty
        /// one and passes its first node to BugDatabase; with no entries the bug database is left
        /// uninitialized.
        /// </summary>
        private void InitializeBugDatabase()
        {
            IEnumerable<IXmlNodeListOccurence> nodes = GetEditorSettingsNodes("/Settings/Help/BugDatabase");
            XmlNodeList set = (from n in nodes select n.Nodes).Select(s => s).FirstOrDefault(s => !s.IsEmpty());

            // If BugDatabase has found any valid entries
            if (set != null && set.Count > 0)
            {
                BugDatabase.Instance.Initialize(set[0]);
            }
        }

        private void InitializeWorkspace()
        {
            // Hooks the workspace's document events to this form and registers its options under
            // 'Workspace.'; it runs after InitializePluginServices, so sourceControlService is
            // already set.
            workspace.OwnerForm = this;
            workspace.SourceControlService = sourceControlService;
            workspace.CurrentDocumentChanged += OnCurrentDocumentChanged;
            workspace.DocumentChanged += OnDocumentChanged;
            workspace.NewDocumentCreated += OnNewDocumentCreated;
            workspace.CurrentDocumentClosing += OnCurrentDocumentClosing;
            workspace.MainSceneLoaded += OnMainSceneLoaded;
            workspace.DocumentSaved += OnDocumentSaved;
            workspace.DocumentSavedToRecovery += OnDocumentSavedToRecovery;

            DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions +=
                delegate(IUserOptionsRegistry registry)
                    {
                        registry.AddProperties("Workspace.", workspace.UserOptions);
                    };
        }

        // Create all Editor-side state serializers
        private void InitializeHideAndFreezeStates()
        {
            // The serializers are constructed with the user settings service and no reference to
            // them is kept here.
            new HideStateSerializer(userSettingsService);
            new FrozenStateSerializer(userSettingsService);
        }

        private void InitializeResourceServer()
        {
            using (Progress.Start("Initializing resource server connection"))
            {
                SetStatusText("Initializing resource server connection ...");

                Singleton<ResourceDatabase>.Instance.ResourceDatabaseDisconnected += OnResourceDatabaseDisconnected;
                
                // assemblyPath is the file path of the 'assembly:/' resource root.
                assemblyPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));
                
                String constructionFolder = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("construction:/")); // Dummy-usage to ensure that the folder exists.
            }
        }

        private void InitializeEngine()
        {
            // Engine and target-manager options are registered when the user-options manager
            // signals it is ready, not now.
            DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions += RegisterEngineAndTargetManagerUserOptions;
            Singleton<RuntimeParameterManager>.Instance.AttachToEngineEvents();

            Singleton<RuntimeParameterManager>.Instance.Favorites.Load();
        }

        /// <summary>
        /// Engine options go under 'EngineControllerList.' and each target type's options under
        /// 'TargetManager.', the TargetType's string form and a dot.
        /// </summary>
        private void RegisterEngineAndTargetManagerUserOptions(IUserOptionsRegistry registry)
        {
            registry.AddProperties("EngineControllerList.", Singleton<EngineUserOptions>.Instance);

            foreach (KeyValuePair<TargetType, object> options in DisposableSingleton<TargetManager>.Instance.UserOptions)
            {
                string basePath = string.Format("TargetManager.{0}.", options.Key);
                registry.AddProperties(basePath, options.Value);
            }
        }

        private void InitializeWorkspace2()
        {
            workspace.TryCreateNewDocument();
        }


        /// <summary>
        /// Creates the views, then wires objects that need them: the command-line launcher gets a
        /// chooser that resolves ResourceBrowser only when asked, and the graph and scene views use
        /// EngineView to create entities.
        /// </summary>
        private void InitializeViews()
        {
            CreateViews();
            //user options must be read after CreateViews - so that all viewers has added there settings

            commandLineToolsLauncher = new CommandLineToolsLauncher(workspace, 
                new MainForm.LazyResourceChooser(delegate { return ResourceBrowser; }), mainDispatcher);
            commandLineToolsLauncher.SourceControlHelper = sourceControlService;
            GraphView.EntityCreator = EngineView;
            GraphView.SourceControlService = sourceControlService;
            EngineView.PropertyChangesBeginning += OnPropertyChangesBeginning;
            EngineView.PropertyChangesEnded += OnPropertyChangesEnded;
            SceneView.SetEntityCreator(EngineView);
        }
        
        private void InitializeWorkspace3()
        {
            // Restores the scene and template folders saved by OnMainSceneLoaded, then binds the
            // views, which now exist, to the document made in InitializeWorkspace2.
            workspace.SetInitialDirectories(Properties.Settings.Default.InitialSceneDirectory, Properties.Settings.Default.InitialTemplateDirectory);
            BindAllViewsToDocument(workspace.CurrentDocument);
        }

        private void InitializeScripting()
        {
            // The timer's ticks return at once until OnShown sets initComplete.
            runScriptTrigger.Start();
        }

        private void RaiseInitializationFinished()
        {
            // Raised once, after scripting is set up and before the menu and toolbars are built.
            if (InitializationFinished != null)
            {
                InitializationFinished();
            }
        }

        private void OnDocumentSaved(
            Scene scene,
            ResourceID resource,
            ResourceID originalResource,
            IEnumerable<ResourceID> filesSaved)
        {
            // Acts only when at least one file was written. Status and recent files use the
            // current document's MainResource with a 24-hour time stamp, e.g. '14:05:09 - Document
            // saved as ...'.
            if (!filesSaved.IsEmpty())
            {
                ResourceID resID = workspace.CurrentDocument.MainResource;

                SetStatusText(string.Format("{0} - Document saved as '{1}'", DateTime.Now.ToString("HH:mm:ss"), resID));

                string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resID);
                UpdateRecentFiles(path);
            }
        }

        private void OnDocumentSavedToRecovery(Scene scene, ResourceID resource)
        {
            SetStatusText(string.Format("{0} - Document saved to recovery", DateTime.Now.ToString("HH:mm:ss")));
        }

        /// <summary>
        /// Called when the current EntityDocument is about to be closed.
        /// </summary>
        private void OnCurrentDocumentClosing()
        {
            // Playback is stopped for every document type except Repository, then the views are
            // unbound.
            G2DocumentType docType = workspace.CurrentDocument.DocumentType;
            if (docType != G2DocumentType.Repository)
            {
                StopPlaying();
            }
            // unbind to avoid viewers keeping refs.
            BindAllViewsToDocument(null);
        }

        private PluginServiceDescriptor GetPluginDescriptor()
        {
            // Registers this form itself as the IEditorService implementation.
            var serviceDescriptor = new PluginServiceDescriptor(
                ServiceIdentifier.Of<IEditorService>(),
                this)
                                    {
                                        Description = "Access to core editor functionality."
                                    };
            return serviceDescriptor;
        }

        /// <summary>
        /// Builds the service manager in two rounds. Core editor services and the built-in service
        /// types are added and started, then the settings, source-control, user-settings and
        /// resource-actions instances are fetched for the error and trace components. Plug-in
        /// assemblies named in the editor settings are then loaded from the startup folder, and
        /// StartAllServices runs again for them.
        /// </summary>
        private void InitializePluginServices()
        {
            serviceManager = new ServiceManager();
            serviceManager.UserWarning +=
                delegate(string title, string message)
                    {
                        Dialog.Show(new DialogMessage(title, message));
                    };
            serviceManager.AddService(GetPluginDescriptor());

            PanelService panelService = new PanelService(dockLayoutManager);
            serviceManager.AddService(panelService.GetPluginDescriptor());

            userOptionsManager = new UserOptionsManager();
            userOptionsViewManager = new UserOptionsViewManager(panelService, userOptionsManager);

            DOMService domService = new DOMService(workspace);
            serviceManager.AddService(domService.GetPluginDescriptor());

            // The error manager is built on the DOM service, before any of the service types below
            // are started.
            errorManager = new ErrorManager(domService);

            nonModalNotificationManager = new NonModalNotificationManager(panelService);

            EngineService engineService = new EngineService(engines);
            serviceManager.AddService(engineService.GetPluginDescriptor());

            // Actions and the Main, MainMenu and MainToolbar groups are created here, between the
            // core service registrations and the built-in service types.
            InitializeEditorActions();

            serviceManager.AddService(typeof(UserSettingsService));
            serviceManager.AddService(typeof(ResourceActionsService));
            serviceManager.AddService(typeof(EditorSettingsService));
            serviceManager.AddService(typeof(EntityPropertyGridService));
            serviceManager.AddService(typeof(SourceControlService));
            serviceManager.AddService(typeof(SourceControlUIService));
            serviceManager.AddService(typeof(SequenceEditorService));
            serviceManager.AddService(typeof(RENNOTIX.Editor.SelectionSetServices.SelectionSetService));
            serviceManager.AddService(typeof(RENNOTIX.Tools.Editor.MaterialEditor.MaterialEditorService));
            serviceManager.AddService(typeof(PinSignalLogViewService));
            serviceManager.AddService(typeof(RENNOTIX.Editor.SceneSearchService.SceneSearchService));
            serviceManager.AddService(typeof(RENNOTIX.Editor.CurveEditorServices.CurveEditorService));
            serviceManager.AddService(typeof(EnumEditorService));
            serviceManager.AddService(typeof(RENNOTIX.Editor.Services.Repository.Implementation.RepositoryService));
            if (WpfAvailable)
            {
                // These build their WPF windows when they start, or (the resource profiler) its
                // view holds WPF controls.
                serviceManager.AddService(typeof(RuntimeResourceService));
                serviceManager.AddService(typeof(BrickGraphService));
                serviceManager.AddService(typeof(BrickPropertiesService));
            }
            serviceManager.AddService(typeof(ProgressUnlockGUIService));

            serviceManager.StartAllServices();

            // Cast to the concrete EditorSettingsService, which supplies GetPluginNames below and
            // GetEditorSettingsNodes for plug-ins.
            editorSettingsService = (EditorSettingsService)serviceManager.GetServiceInstance<IEditorSettingsService>();

            sourceControlService = serviceManager.GetServiceInstance<ISourceControlService>();
            userSettingsService = serviceManager.GetServiceInstance<IUserSettingsService>();
            IResourceActionsService resourceActionsService = serviceManager.GetServiceInstance<IResourceActionsService>();

            // Initialize error browser that needs all of these services. These services all need the error manager
            errorBrowser = new ErrorBrowser(panelService, userSettingsService, domService, resourceActionsService);

            // Initialize trace viewer monitoring services, which needs the error manager, and becomes visually
            // identifiable once the error system is running, which it may not always be, hence this step is
            // postponed.
            traceSinkMonitorService = new TraceSinkMonitorService();
            pinnedTraceMessageErrorManagerBinding = new PinnedTraceMessageErrorManagerBinding(panelService, engineService, traceSinkMonitorService, userSettingsService);

            // These static initializers run after the first StartAllServices, so the built-in
            // services exist when they run.
            EntityListWindowManager.Instance.Initialize();

            ResourceActions.Initialize();

            EditActions.InitializeServiceDependentActions();

            // note: This must be load order dependant, since plug-in actions might depend on actions
            // that must be bound immediately after the editor is booted
            string pluginPath = Application.StartupPath;
            var targetFileTypes = editorSettingsService.GetPluginNames();
            // Passes the plug-in names from the editor settings and the '.plugin.dll' suffix; the
            // second StartAllServices then starts the services these assemblies added.
            serviceManager.LoadServicesInFolder(pluginPath, targetFileTypes.ToArray(), ".plugin.dll");
            serviceManager.StartAllServices();

            InitEntityCategories();

            // The Sound menu works through the sound plug-in; without it listed in the editor
            // settings the menu is left out.
            if (IsServiceLoaded(ServiceIdentifier.Of<ISoundService>()))
            {
                SoundActions.Initialize();
            }
        }

        /// <summary>
        /// Creates each action set and the global keyboard shortcut scope. The SelectionLocked and
        /// DisplayHidden conditions are fetched only after the Initialize calls and cast to
        /// SimpleCondition; their Changed events feed EditorStateChanged and
        /// EntityVisibilityChanged.
        /// </summary>
        private void InitializeEditorActions()
        {
            mainActionGroup = new ActionGroup("Main");
            new ActionGroup("MainMenu", "", mainActionGroup);
            var mainToolBar = new ActionGroup("MainToolbar", "", mainActionGroup);
            InitializeKeyboardLayoutActions(mainToolBar);

            // Shortcuts with no more specific scope resolve against the Main group.
            RENNOTIX.ToolsBase.Controls.KeyboardShortcutMessageFilter.DefaultScope = new GlobalKeyboardShortcutScope(mainActionGroup);
            // Prepare support for TreeViewAdv-based legacy controls supporting shortcuts
            KeyboardShortcutMessageFilter.Instance.AddLegacyControlHandler(typeof(TreeViewAdv), new RENNOTIX.Editor.Controls.TreeViewAdvKeyboardShortcutLegacyControlHandler());

            FileActions.Initialize();
            FileActions.InitializeRecentFilesActions(MAX_RECENT_FILES, OnRecentFileOpen);
            EditActions.Initialize();
            ViewActions.Initialize();
            ToolsActions.Initialize();
            EngineActions.Initialize();
            HelpActions.Initialize();
            SpecialActions.Initialize();

            selectionLocked = (SimpleCondition)ActionManager.Instance.GetCondition("SelectionLocked");
            selectionLocked.Changed += selectionLocked_Changed;

            displayHidden = (SimpleCondition)ActionManager.Instance.GetCondition("DisplayHidden");
            displayHidden.Changed += displayHidden_Changed;

            // developer menu, only visible in developer builds or to developers with editor source
            ActionGroup developerMenu = new ActionGroup(DEVELOPER_MENU_ACTION_GROUP_NAME, "Developer only", "MainMenu");
            developerMenu.HideWhenDisabled = true;
            // Disabled with HideWhenDisabled, the Developer menu stays out of sight until
            // something enables the group.
            developerMenu.Enabled = false;
        }

        /// <summary>
        /// Adds a toolbar group with a toggle for camera control. The label and image start at the
        /// G2 version and are switched only by the option's ValueChanged handler.
        /// </summary>
        private void InitializeKeyboardLayoutActions(ActionGroup mainToolBar)
        {
            ActionGroup keyboardLayoutGroup = new ActionGroup("MainToolbar.KeyboardLayout", String.Empty, mainToolBar);
            DelegateAction toggleKeyboardAction = new DelegateAction(
                "Engine.ToggleKeyboardLayout",
                LAYOUT_G2_LABEL,
                keyboardLayoutGroup,
                null,
                action =>
                    {
                        // G2 becomes Legacy, and any other value becomes G2.
                        EngineUserOptions.Instance.CameraControlType.Value = (EngineUserOptions.Instance.CameraControlType.Value == CameraControlType.G2)
                            ? CameraControlType.Legacy
                            : CameraControlType.G2;
                    });
            toggleKeyboardAction.Image = Properties.Resources.g2;

            EngineUserOptions.Instance.CameraControlType.ValueChanged +=
                delegate(CameraControlType newValue, CameraControlType oldValue)
                {
                    if (newValue == CameraControlType.Legacy)
                    {
                        toggleKeyboardAction.DisplayName = LAYOUT_LEGACY_LABEL;
                        toggleKeyboardAction.Image = Properties.Resources.legacy;
                    }
                    else
                    {
                        toggleKeyboardAction.DisplayName = LAYOUT_G2_LABEL;
                        toggleKeyboardAction.Image = Properties.Resources.g2;
                    }
                };
        }

        /// <summary>
        /// ReadyForCustomMainToolbars is raised before any strip is added, so plug-ins calling
        /// RegisterCustomMainToolbar in that handler get their strips added after the action-group
        /// toolbars. Each child of MainToolbar must be an ActionGroup and becomes its own
        /// ToolStripEx in the top panel.
        /// </summary>
        private void InitMainMenuAndToolbar()
        {
            DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions += delegate(IUserOptionsRegistry registry)
                                                                                        {
                                                                                            registry.AddProperties("MainForm.", userOptions);
                                                                                        };

            if (ReadyForCustomMainToolbars != null)
            {
                ReadyForCustomMainToolbars(this);
            }

            ActionGroup mainMenu = ActionManager.Instance.GetGroup("MainMenu");
            mainMenu.RegisterToolStrip(this.mainMenu);

            ActionGroup mainToolbar = ActionManager.Instance.GetGroup("MainToolbar");
            foreach (RENNOTIX.Tools.ActionSystem.Action toolbar in mainToolbar.Actions)
            {
                G2Debug.Assert(toolbar.IsActionGroup);
                ActionGroup group = (ActionGroup)toolbar;
                ToolStrip strip = new ToolStripEx();
                // The strip is filled from its action group; the top panel is made visible as soon
                // as any toolbar group exists.
                group.RegisterToolStrip(strip);

                toolStripContainer1.TopToolStripPanel.Controls.Add(strip);
                toolStripContainer1.TopToolStripPanelVisible = true;
            }

            foreach (ToolStrip toolStrip in customToolstrips)
            {
                toolStripContainer1.TopToolStripPanel.Controls.Add(toolStrip);
            }

            statusBarHelp = new StatusBarHelp(statusStrip1);
        }

        private static void InitEntityCategories()
        {
            // Constructed without keeping a reference; Dispose and the category selector methods
            // reach it through DisposableSingleton<EntityCategoryManager>.Instance.
            new EntityCategoryManager();
        }

        /// <summary>
        /// Whether WPF runs here. Mono has no WPF (only a stand-in of its type names); there the WPF
        /// tool windows, their View menu entries and the services that build WPF windows are left out.
        /// </summary>
        internal static readonly bool WpfAvailable = Type.GetType("Mono.Runtime") == null;

        /// <summary>
        /// The WPF tool windows; a method of its own, so CreateViews runs without WPF.
        /// </summary>
        private void CreateWpfViews()
        {
            // Each WPF view is hidden and added under its key, so the layout loaded later in
            // CreateViews decides whether it shows.
            AssetBrowser = new AssetBrowserWpfToolWindow(Singleton<FavoritesManager>.Instance);
            AddToDockingFrameworkChecked(AssetBrowser);

            ResourceAnalyzer = new ResourceAnalyzerWpfToolWindow();
            AddToDockingFrameworkChecked(ResourceAnalyzer);

            ResourceAnalyzerDetailView = new ResourceDetailListWpfToolWindow();
            AddToDockingFrameworkChecked(ResourceAnalyzerDetailView);

            ResourceAnalyzerTreeView = new ResourceTreeWpfToolWindow();
            AddToDockingFrameworkChecked(ResourceAnalyzerTreeView);

            ResourcePreview = new WpfToolWindow<ResourceControl>("DockKey_ResourceControl");
            AddToDockingFrameworkChecked(ResourcePreview);

            BrickView = new WpfToolWindow<BrickReferenceView>("DockKey_BrickView");
            AddToDockingFrameworkChecked(BrickView);

            SceneIssuesView = new WpfToolWindow<SceneIssuesView>();
            AddToDockingFrameworkChecked(SceneIssuesView);

            RecordsOnSceneView = new WpfToolWindow<RepositoryView>();
            AddToDockingFrameworkChecked(RecordsOnSceneView);

            RepositoryContentView = new WpfToolWindow<RepositoryContentView>();
            AddToDockingFrameworkChecked(RepositoryContentView);

            RepositoryDetailView = new WpfToolWindow<RepositoryDetailView>();
            AddToDockingFrameworkChecked(RepositoryDetailView);

            // Created only with the enableDeveloperMode application option, so LoadSettings and
            // SaveSettings check DebugViewWindow for null.
            if (G2Application.Instance.GetApplicationOptionBool("enableDeveloperMode", false))
            {
                DebugViewWindow = new WpfToolWindow<DebugView>();
                AddToDockingFrameworkChecked(DebugViewWindow);
            }
        }

        private void CreateViews()
        {
            // Creates every dock window with layout suspended: EngineView and its viewport
            // controller first, handed to EngineService, then eager views, lazy windows that build
            // their content on first display, and plug-in windows from the panel service. The
            // user's layout file is loaded if present, otherwise the embedded default.
            // viewsInitialized is set only after AllViewsCreated.
            IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();

            dockLayoutManager.SuspendLayout();
            try
            {
                using (Progress.Start("Creating docking windows"))
                {
                    using (Progress.Start("Creating engine container view"))
                    {
                        viewportController = new ViewportController();
                        EngineView = new EngineView(engines, viewportController);
                        AddToDockingFrameworkChecked(EngineView);
                        // EngineView starts with the document InitializeWorkspace2 created, since
                        // that step runs before this one.
                        EngineView.SetDocument(workspace.CurrentDocument);
                        ((EngineService)serviceManager.GetServiceInstance<IEngineService>()).SetEngineView(EngineView);
                    }

                    // Lazy windows are keyed by their DockKey string, which must match keys stored
                    // in layout files; a stored key the editor lacks gets a placeholder in
                    // ReplaceMissingDockingComponents.
                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_RuntimeParametersView", () => RuntimeParametersView)));

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_EngineConnectionsDialog", () => EngineConnectionsView)));

                    using (Progress.Start("Creating entity type view"))
                    {
                        AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_EntityView", () => EntityTypeBrowser)));
                    }

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_ResourceView", () => ResourceBrowser)));

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_ResourceReferencesView", () => ResourceReferencesView)));

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_SnapSettingsView", () => SnapSettingsView)));

                    SceneView = new SceneEntityView();
                    AddToDockingFrameworkChecked(SceneView);

                    GraphView = new GraphView();
                    AddToDockingFrameworkChecked(GraphView);

                    if (WpfAvailable)
                    {
                        CreateWpfViews();
                    }

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_CommandHistoryView", () => CommandHistoryView)));

                    AddToDockingFramework(new LazyToolWindow(new DockWindowDefinition("DockKey_ViewportSettingsView", () => ViewportSettingsView)));

                    using (Progress.Start("Creating plugin windows"))
                    {
                        // Plug-in dock window definitions are wrapped as lazy windows, while
                        // ready-made plug-in tool windows are added directly.
                        foreach (DockWindowDefinition window in panelService.GetDockWindows())
                        {
                            AddToDockingFramework(new LazyToolWindow(window));
                        }

                        foreach (Xceed.DockingWindows.ToolWindow window in panelService.GetToolWindows())
                        {
                            AddToDockingFrameworkChecked(window);
                        }
                    }
                }

                using (Progress.Start("Loading docking layout"))
                {
                    string userFolder = Helpers.GetFileNameInUserDataDirectory("Editor");
                    string layoutFileName = Path.Combine(userFolder, "XceedDocking.dockconfig");
                    if (File.Exists(layoutFileName))
                    {
                        // A docking or XML failure while loading the user's layout falls back to
                        // the default layout.
                        LoadLayout(layoutFileName, true);
                    }
                    else
                    {
                        ResetWindowLayout();
                    }
                }
            }
            finally
            {
                dockLayoutManager.ResumeLayout();
            }
            panelService.AllViewsCreated();

            viewsInitialized = true;
        }

        private void OnCurrentDocumentChanged(EntityDocument document)
        {
            // Binds the views first, then sets the title; a null document gives the bare title.
            BindAllViewsToDocument(document);

            if (document == null)
            {
                UpdateTitle(string.Empty, false);
            }
            else
            {
                UpdateTitle(document.Name, document.IsModified);
            }
        }

        private void OnDocumentChanged(EntityDocument document)
        {
            // Changes to documents other than the current one leave the title alone.
            if (document == workspace.CurrentDocument)
            {
                UpdateTitle(document.Name, document.IsModified);
            }
        }

        internal void ShowSnapSettingsView()
        {
             serviceManager.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_SnapSettingsView");
        }

        internal void SaveWindowLayout()
        {
            // Reopens the save dialog after an access or I/O failure so another path can be
            // chosen; it ends only on a successful save or Cancel.
            for(; ; )
            {
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Title = "Save layout as...";
                    saveFileDialog.CheckPathExists = true;
                    saveFileDialog.Filter = "Config files (*.dockconfig)|*.dockconfig|All files|*.*";
                    saveFileDialog.FilterIndex = 1;
                    saveFileDialog.OverwritePrompt = true;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.InitialDirectory = ProjectPath.Path;
                    DialogResult saveDialogResult = saveFileDialog.ShowDialog(this);
                    switch (saveDialogResult)
                    {
                        case DialogResult.OK:
                            try
                            {
                                // The layout is written to the chosen file and the status line
                                // names that file.
                                dockLayoutManager.SaveLayout(saveFileDialog.FileName);
                                SetStatusText(string.Format("Window layout saved as '{0}'", saveFileDialog.FileName));
                                return;
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                TraceSink.TraceWarning("Editor", "Saving window layout failed: " + e);
                                Dialog.ShowError("Saving window layout failed. Unable to save window layout:\n" + e.Message);
                            }
                            catch (IOException e)
                            {
                                TraceSink.TraceWarning("Editor", "Saving window layout failed: " + e);
                                Dialog.ShowError("Saving window layout failed. Unable to save window layout:\n" + e.Message);
                            }
                            break;
                        case DialogResult.Cancel:
                            return;
                    }
                }
            }
        }

        private void LoadLayout(string fileName, bool loadDefaultOnFail)
        {
            // Prepares the file on disk before loading: placeholders for missing keys, then
            // removal of empty floating windows. Docking and XML errors are traced, reported and,
            // if loadDefaultOnFail, followed by the default layout; other exceptions, such as a
            // missing file, leave this method.
            try
            {
                // there is an issue when you load a version of the layout with different
                //  set of plugins, so replace all missing plugins with dummy
                //  views, this does mean that layout will have to be reloaded
                ReplaceMissingDockingComponents(fileName);
                StripEmptyToolWindowsFromLayout(fileName);
                dockLayoutManager.LoadLayout(fileName);
                SetStatusText(string.Format("Window layout loaded from '{0}'", fileName));
            }
            catch (Xceed.DockingWindows.DockingWindowsException e)
            {
                TraceSink.TraceWarning("Editor", "Unable to load docking layout: {0}", e);
                Dialog.ShowError("Unable to load layout. For detailed error message check the TraceViewer.");
                // go back to default
                if (loadDefaultOnFail)
                {
                    ResetWindowLayout();
                }
            }
            catch (XmlException e)
            {
                TraceSink.TraceWarning("Editor", "Unable to load docking layout: {0}", e);
                Dialog.ShowError("Unable to load layout. For detailed error message check the TraceViewer.");
                // go back to default
                if (loadDefaultOnFail)
                {
                    ResetWindowLayout();
                }
            }
        }

        private static void StripEmptyToolWindowsFromLayout(string fileName)
        {
            // The Xceed framework cannot deal with empty empty Toolwindow nodes. Some layouts may have been saved with an empty ToolWindow.
            // This causes a crash when restoring the lays out. See PU-34.
            // This function removes the empty toolwindow nodes from the layout config file
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver the parser does not fetch external entities or DTDs named in the
            // layout file.
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.Load(fileName);
                XmlNodeList windows = xmldoc.GetElementsByTagName("FloatingWindow");
                List<XmlNode> removeList = new List<XmlNode>();
                foreach (XmlNode window in windows)
                {
                    XmlNodeList toolWindows = window.SelectNodes(".//ToolWindow");
                    // A floating window counts as empty when no ToolWindow element exists anywhere
                    // beneath it.
                    if (toolWindows != null && toolWindows.Count == 0)
                    {
                        removeList.Add(window);
                    }
                }
                if (removeList.Count > 0)
                {
                    // Nodes are collected first and removed afterwards, because
                    // GetElementsByTagName returns a live list that would shift while being
                    // removed from.
                    foreach (XmlNode node in removeList)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    // A read-only file is reported and left as it is; the caller still goes on to
                    // load it unchanged.
                    if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0)
                    {
                        Dialog.ShowError("Can not correct Layout Config file " + fileName + " because it's readonly.");
                        return;
                    }
                    xmldoc.Save(fileName);
                    TraceSink.TraceInfo("Editor", "DockingLayout file {0} had some invalid nodes. Corrected before loading.", fileName);
                }
            }
            catch (XmlException e)
            {
                // Only XML parse errors are caught here; an I/O failure passes on to LoadLayout.
                TraceSink.TraceError("Editor", "An error occoured while correcting Window Layout Config file: {0}\n{1}", fileName, e);
            }
        }

        internal void LoadWindowLayout()
        {
            // Uses the same filter and start folder as the save dialog; a failed load falls back
            // to the default layout.
            using (OpenFileDialog loadFileDialog = new OpenFileDialog())
            {
                loadFileDialog.Title = "Open layout from...";
                loadFileDialog.CheckPathExists = true;
                loadFileDialog.CheckFileExists = true;
                loadFileDialog.RestoreDirectory = true;
                loadFileDialog.Filter = "Config files (*.dockconfig)|*.dockconfig|All files|*.*";
                loadFileDialog.FilterIndex = 1;
                loadFileDialog.InitialDirectory = ProjectPath.Path;
                DialogResult loadDialogResult = loadFileDialog.ShowDialog(this);
                if (loadDialogResult == DialogResult.OK)
                {
                    LoadLayout(loadFileDialog.FileName, true);
                }
            }
        }

        internal void ShowReferenceView(ResourceID resourceID)
        {
            // Activates the dock window first, then sets the resource through the lazy property,
            // which creates the view if it is still missing.
            serviceManager.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ResourceReferencesView");
            ResourceReferencesView.CurrentResource = resourceID;
        }

        #region IPluginManagerHostInterface Members
        
        public Scene CurrentScene
        {
            get
            {
                if (workspace.CurrentDocument == null)
                {
                    return null;
                }

                return workspace.CurrentDocument.SceneEntity;
            }
        }

        public bool DisplayHidden
        {
            get
            {
                return displayHidden.Value;
            }

            set
            {
                displayHidden.Value = value;
            }
        }

        public bool SelectionLocked
        {
            get
            {
                return selectionLocked.Value;
            }

            set
            {
                selectionLocked.Value = value;
            }
        }

        public event EventHandler EntityVisibilityChanged;


        public bool IsEntityVisible(Entity entity)
        {
            // A system entity is never visible, a hidden one only while DisplayHidden is on:
            // hidden, not a system entity, DisplayHidden off gives false.
            return ((!entity.IsHidden || DisplayHidden) && (!entity.IsSystemEntity));
        }

        public event EditorStateChangedHandler EditorStateChanged;

        #region camera control

        public void ZoomToSelected()
        {
            EngineView.ZoomToSelected();
        }

        public void MoveCameraToEntities(ReadOnlyCollection<EntityReference> entities)
        {
            EngineView.MoveCameraToEntities(entities);
        }

        #endregion

        #region Editor settings support via EditorSettingsService

        public event VoidFunc InitializationFinished;

        public IEnumerable<IXmlNodeListOccurence> GetEditorSettingsNodes(string path)
        {
            return editorSettingsService.GetEditorSettingsNodes(path);
        }
        #endregion


        public void SetStatusText(string statusText)
        {
            // Callable from worker threads: off the UI thread it queues itself with BeginInvoke
            // and returns before the text changes.
            if (InvokeRequired)
            {
                BeginInvoke(new VoidFunc<string>(SetStatusText), statusText);
            }
            else
            {
                appStatusText.Text = statusText;
            }
        }

        public ILongOperationFeedback StartLongOperation(string text, int stepCount)
        {
            // Each call returns a new feedback object drawing on the shared status label and
            // progress bar.
            return new LongOperationStatusbarFeedback(longOperationStatusText, longOperationProgressBar, text, stepCount);
        }
        
        public event Action<IEditorService> ReadyForCustomMainToolbars;

        public void RegisterCustomMainToolbar(ToolStrip toolStrip)
        {
            // Only toolbars registered before InitMainMenuAndToolbar has run end up on screen.
            customToolstrips.Add(toolStrip);
        }

        public void StartProgram(string programName)
        {
            // programName is appended to the application base directory by plain concatenation, so
            // it must be a path relative to that folder.
            string asyEditorDir = AppDomain.CurrentDomain.BaseDirectory;
            Process.Start(asyEditorDir + programName);
        }

        public void LaunchResourceProducer(string command, string arguments, ResourceID outID)
        {
            commandLineToolsLauncher.LaunchResourceProducer(command, arguments, outID);
        }

        public void LaunchResourceProducer(string command, string arguments, List<ResourceID> outIDs)
        {
            commandLineToolsLauncher.LaunchResourceProducer(command, arguments, outIDs);
        }

        public void RegisterEntityCategorySelector(string selectorName, System.Func<Entity, string> selector)
        {
            DisposableSingleton<EntityCategoryManager>.Instance.RegisterEntityCategorySelector(selectorName, selector);
        }

        public void UnRegisterEntityCategorySelector(string selectorName)
        {
            DisposableSingleton<EntityCategoryManager>.Instance.UnRegisterEntityCategorySelector(selectorName);
        }

        public void UpdateCategories()
        {
            // Repaints the scene view with its children and refreshes the graph binder's
            // categories after category selectors change.
            SceneView.Invalidate(true);
            GraphView.GraphBinder.UpdateBinderCategories();
        }

        public ActionGroup MainActionGroup
        {
            get { return mainActionGroup; }
        }

        #endregion

        void selectionLocked_Changed(Condition sender)
        {
            RaiseEditorStateChanged("SelectionLocked", selectionLocked.Value);
        }

        void displayHidden_Changed(Condition sender)
        {
            // Entity visibility is signalled before the general state change.
            RaiseEntityVisibilityChanged();

            RaiseEditorStateChanged("DisplayHidden", displayHidden.Value);
        }

        private void RaiseEditorStateChanged(string state, object newValue)
        {
            if (EditorStateChanged != null)
            {
                EditorStateChanged(state, newValue);
            }
        }

        private void RaiseEntityVisibilityChanged()
        {
            if (EntityVisibilityChanged != null)
            {
                EntityVisibilityChanged(this, null);
            }
        }

        private void runScriptTrigger_Tick(object sender, EventArgs e)
        {
            // Handles command-line automation once: it returns on each one-second tick until
            // initComplete, then stops the timer, opens the LoadScene resource, runs RunScript
            // and, with ExitAfterRun, closes the editor without the save prompt. An exception
            // while opening the scene sets exit code 1 and closes the form.
            if (!initComplete)
            {
                return;
            }

            runScriptTrigger.Stop();

            if (!String.IsNullOrEmpty(runOptions.LoadScene))
            {
                // LoadScene holds a resource ID string, converted to a file path before opening.
                string scenePath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID(runOptions.LoadScene));
                try
                {
                    workspace.OpenDocumentSafely(scenePath);
                }
                catch (Exception ex)
                {
                    Environment.ExitCode = 1;
                    TraceSink.TraceError("Editor", "Editor crashed while loading scene '{0}'\n{1}", scenePath, ex);
                    Close();
                }
            }

            // we requires the editor to be completed loaded before we run the script
            if (!String.IsNullOrEmpty(runOptions.RunScript))
            {
                while (!initComplete)
                {
                    Application.DoEvents();
                }
                DisposableSingleton<ScriptManager>.Instance.RunFile(runOptions.RunScript);
            }
            
            if (runOptions.ExitAfterRun)
            {
                askForSaveOnExit = false;
                // A modal box still up (e.g. one shown at start) leaves this form disabled, and
                // Mono ignores Close on a disabled form: the boxes are closed, as they go with
                // their owner on Windows, and the next tick closes the editor, loading and
                // running nothing again.
                if (!Enabled)
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        box.Close();
                    }
                    // With both options cleared, the restarted timer's next tick skips loading and
                    // scripting and goes straight to the exit step.
                    runOptions.LoadScene = null;
                    runOptions.RunScript = null;
                    runScriptTrigger.Start();
                    return;
                }
                Close();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Each activation raises a synthetic left-button mouse event at the cursor's client
            // position, with one click and zero wheel delta.
            Point p = PointToClient(Cursor.Position);
            RaiseMouseEvent(this, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        // Used to ensure that the RaiseMouseEvent is called every time the window
        // is activated.
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Activate and the mouse event run only when Focus fails.
            bool activateSucceeded = Focus();
            if (!activateSucceeded)
            {
                Activate();
                RaiseMouseEvent(this, e);
            }
        }

        private void OnWorkspaceFileChanged(EntityDocument sender, EntityFile file, string propertyName)
        {
            // Maps a file property change to a notification: Exists false gives Deleted, Exists
            // true gives Modified only while a dialog is already open, LastModified gives
            // Modified, IsReadOnly turning true gives ReadOnlyFlagSet, and anything else is
            // ignored. The first change creates the dialog; later ones add to that same dialog.
            FileChangeNotificationType? changeNotificationType = null;
            if (propertyName == "Exists")
            {
                if (!file.Exists)
                {
                    changeNotificationType = FileChangeNotificationType.Deleted;
                }
                else if (fileChangeNotificationDialog != null)
                {
                    // there is no notification about the creation of the file in the Spyder system
                    // in this stage, however, we still tell the editor.
                    changeNotificationType = FileChangeNotificationType.Modified;
                }
            }
            else if (propertyName == "LastModified")
            {
                changeNotificationType = FileChangeNotificationType.Modified;
            }
            else if (propertyName == "IsReadOnly" && file.IsReadOnly)
            {
                changeNotificationType = FileChangeNotificationType.ReadOnlyFlagSet;
            }

            // run notification here
            if (changeNotificationType == default(FileChangeNotificationType?))
            {
                return;
            }
            if (fileChangeNotificationDialog == null)
            {
                fileChangeNotificationDialog = new FileChangeNotificationDialog();
                fileChangeNotificationDialog.Closing += fileChangeNotificationDialog_Closing;
                // Shown later through BeginInvoke, so further changes raised before it appears
                // still join the same dialog.
                BeginInvoke(new System.Action(ShowFileChangeNotificationDialog));
            }
            fileChangeNotificationDialog.AddChange(changeNotificationType.Value, file.ResourceID);
        }

        void ShowFileChangeNotificationDialog()
        {
            // The dialog may already be disposed, e.g. by unbinding the views on document close,
            // before this queued call runs.
            if (IsDisposed || fileChangeNotificationDialog == null)
            {
                return;
            }
            fileChangeNotificationDialog.ShowDialogCentered(this);
        }

        void fileChangeNotificationDialog_Closing(object sender, CancelEventArgs e)
        {
            // Reads the dialog's results before detaching and disposing it. A reload confirmed
            // with OK reopens the current document from its file; a reload with any other result
            // marks each modified resource as modified in source control.
            bool reload = fileChangeNotificationDialog.RequestReload;
            var dialogResult = fileChangeNotificationDialog.DialogResult;
            IEnumerable<ResourceID> modifiedResources = fileChangeNotificationDialog.ModifiedResources;

            fileChangeNotificationDialog.Closing -= fileChangeNotificationDialog_Closing;
            DisposableUtil.DisposeAndNull(ref fileChangeNotificationDialog);

            if (reload)
            {
                if (dialogResult == DialogResult.OK)
                {
                    // Reopens from the current document's MainResource, passing true as the
                    // startup-document path does.
                    ResourceID resID = workspace.CurrentDocument.MainResource;
                    string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resID);
                    workspace.OpenDocument(path, true);
                }
                else
                {
                    // make source control mark as modified, if not done already.
                    // note that in this case we have a message pump that has to take care of the message
                    // from marking as modified. This is done, to prevent asking sourcecontrol to many
                    // times.
                    foreach (var resource in modifiedResources)
                    {
                        sourceControlService.SetResourceModifiedStatus(resource, true);
                    }
                }
            }
        }
        
        // Replace components in layout that we don't have with a dummy version
        private void ReplaceMissingDockingComponents(string path)
        {
            // Opens the file read-only just to parse its keys; the stream is closed before the
            // layout itself is loaded.
            using (FileStream infile = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                ReplaceMissingDockingComponents(infile);
            }
        }

        private void dockLayoutManager_ActiveToolWindowChanged(object sender, EventArgs e)
        {
            // The as-cast gives null for any window that is not a LazyToolWindow.
            Xceed.DockingWindows.ToolWindow window = dockLayoutManager.ActiveToolWindow as LazyToolWindow;

            // When a LazyToolWindow is given active selection context it will default to
            // using the Dockwindow as selection context.                        
            if (window != null)
            {
                // note that if the LazyToolWindow do have its window created, it will register
                // the selection context - this may also be null; in which case the selection
                // context will be cleared - this is correct behavior
                SelectionManager.Instance.SetActiveSelectionContextFromInterfaces(((LazyToolWindow)window).DockWindow);
                return;
            }

            // general behavior - no special casing needed
            SelectionManager.Instance.SetActiveSelectionContextFromInterfaces(dockLayoutManager.ActiveToolWindow);
        }

        private void ReplaceMissingDockingComponents(Stream stream)
        {
            // Find components in layout file
            Set<string> availableComponents = GetToolWindowKeys(stream);

            // Remove all components that we do have
            foreach (Xceed.DockingWindows.ToolWindow window in dockLayoutManager.ToolWindows)
            {
                availableComponents.Remove(window.Key);
            }

            // For the rest create a dummy component
            foreach (string key in availableComponents)
            {
                PlaceholderToolWindow dummyWindow = new
                    PlaceholderToolWindow
                    {
                        ErrorHeader = string.Format("Unable to load \"{0}\":", key),
                        ErrorText = string.Format
                        ("The view was not available when the docking layout was loaded. This may be due to a disabled or malfunctioning plug-in. \r\n" +
                          "This placeholder view will be replaced by \"{0}\" when the problem is fixed. If you do not expect to fix the problem, you can safely close this view.", key),
                            Text = key,
                            Key = key
                            };
                dockLayoutManager.ToolWindows.Add(dummyWindow);
            }
        }

        private static Set<string> GetToolWindowKeys(Stream stream)
        {
            // Collects the key attributes of /DockingWindowsLayout/ToolWindows/ToolWindow nodes;
            // nodes without one are skipped.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stream);
            XmlNodeList windowkeys = xmlDocument.DocumentElement.SelectNodes("/DockingWindowsLayout/ToolWindows/ToolWindow");
            Set<string> set = new Set<string>();

            foreach (XmlNode key in windowkeys)
            {
                // XML attribute names are case-sensitive, so only a lowercase 'key' attribute is
                // read.
                XmlNode keyAttr = key.Attributes.GetNamedItem("key");
                if (keyAttr != null)
                {
                    set.Add(keyAttr.Value);
                }
            }
            return set;
        }

        /// <summary>
        /// Calls the getter on every read, so the wrapped chooser (here ResourceBrowser) is created
        /// only when SelectedResources is first requested.
        /// </summary>
        private class LazyResourceChooser : IResourceChooser
        {
            private readonly System.Func<IResourceChooser> chooserGetter;

            public LazyResourceChooser(System.Func<IResourceChooser> chooserGetter)
            {
                this.chooserGetter = chooserGetter;
            }

            public IEnumerable<ResourceID> SelectedResources
            {
                get { return chooserGetter().SelectedResources; }
            }
        }
    }
}
