/*
 * Keeps the editor's docking registrations and passes main-window queries through to the main
 * form. Dock window factories and tool windows are only stored in lists, which callers read back
 * through GetDockWindows and GetToolWindows. Requests to show a dock window that arrive before
 * AllViewsCreated are held in a set and replayed when AllViewsCreated runs; after that they go
 * straight to the layout manager. CloseDockWindows raises Closing first, then removes and disposes
 * every tool window of the layout manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;
using Xceed.DockingWindows;
using VoidFunc = RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc;

namespace RENNOTIX.Tools.Editor.Services.PanelServices
{
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Expected behaviour")]
    internal sealed class PanelService : IPanelService, IPlugin
    {
        public event ClosingHandler Closing;
        /// <summary>
        /// Subscriptions are added to and removed from the main form's own event, so the form holds
        /// the handlers, not this service.
        /// </summary>
        public event VoidFunc InitializationFinished
        {
            add { MainForm.InitializationFinished += value; }
            remove { MainForm.InitializationFinished -= value; }
        }

        private readonly List<DockWindowDefinition> dockWindowDefinitions = new List<DockWindowDefinition>();
        private readonly List<ToolWindow> toolWindows = new List<ToolWindow>();

        /// <summary>
        /// A set, so repeated requests for the same key are replayed once; it is set to null after
        /// AllViewsCreated.
        /// </summary>
        private HashSet<string> viewsToMakeVisible = new HashSet<string>();

        public PanelService(DockLayoutManager dockLayoutManager)
        {
            this.dockLayoutManager = dockLayoutManager;
        }

        public PluginServiceDescriptor GetPluginDescriptor()
        {
            return new PluginServiceDescriptor(ServiceIdentifier.Of<IPanelService>(), this)
            {
                Description = "Access to the main docking panel"
            };
        }

        public DockLayoutManager DockLayoutManager
        {
            get { return dockLayoutManager; }
        }

        System.Windows.Forms.Form IPanelService.MainForm
        {
            get { return MainForm; }
        }

        public void RegisterDockWindow(Func<DockWindow> controlFactory, string dockKey)
        {
            dockWindowDefinitions.Add(new DockWindowDefinition(dockKey, controlFactory));
        }

        public void RegisterToolWindow(ToolWindow toolWindow)
        {
            toolWindows.Add(toolWindow);
        }

        public void ActivateDockWindow(string dockKey)
        {
            dockLayoutManager.ToolWindows[dockKey].Activate();
        }

        public ToolWindow GetToolWindow(string dockKey)
        {
            return dockLayoutManager.ToolWindows[dockKey];
        }

        public IEnumerable<DockWindowDefinition> GetDockWindows()
        {
            return dockWindowDefinitions;
        }

        public IEnumerable<ToolWindow> GetToolWindows()
        {
            return toolWindows;
        }

        public void EnsureDockWindowVisible(string dockKey)
        {
            // Before all views exist the window for dockKey may not be in the layout yet, so the
            // key is queued and handled later.
            if (!allViewsCreated)
            {
                viewsToMakeVisible.Add(dockKey);
                return;
            }
            ToolWindow toolWindow = dockLayoutManager.ToolWindows[dockKey];

            // Make sure that the view is visible
            toolWindow.Visible = true;

            // if needed select the correct tool window in its parent group
            if (toolWindow.ParentGroup != null)
                toolWindow.ParentGroup.SelectedToolWindow = toolWindow;

            // if the view is collapsed, activate it; view might be hidden behind another window as well
            if (toolWindow.Collapsed)
                toolWindow.Activate();
        }

        public void CloseDockWindows()
        {
            using (Operation.Start("Closing dock windows"))
            {
                // notify clients that the dock windows are being closed
                if (Closing != null)
                    Closing(this);

                // close all dock windows
                ArrayList toolWindowsCopy = new ArrayList(dockLayoutManager.ToolWindows);
                // The live collection is emptied before disposal, which is why the loop walks the
                // copy taken just above.
                dockLayoutManager.ToolWindows.Clear();
                foreach (ToolWindow toolWindow in toolWindowsCopy)
                    toolWindow.Dispose();
            }
        }

        public ActionGroup MainActionGroup
        {
            get { return MainForm.MainActionGroup; }
        }

        public StatusStrip StatusStrip
        {
            get { return MainForm.StatusStrip; }
        }

        public void SetStatusText(string statusText)
        {
            MainForm.SetStatusText(statusText);
        }

        /// <summary>
        /// Calling this a second time throws, because the queued set is null after the first call.
        /// </summary>
        public void AllViewsCreated()
        {
            // The flag is set before the replay so each EnsureDockWindowVisible call takes the
            // immediate path instead of adding to the set being enumerated.
            allViewsCreated = true;

            foreach (string viewToMakeVisible in viewsToMakeVisible)
                EnsureDockWindowVisible(viewToMakeVisible);

            // From here on EnsureDockWindowVisible never touches the set, since allViewsCreated
            // stays true.
            viewsToMakeVisible = null;
        }

        private MainForm MainForm
        {
            // Each access reads the static MainApplicationForm again; no reference is cached here.
            [NotNull] get { return MainForm.MainApplicationForm; }
        }

        private readonly DockLayoutManager dockLayoutManager;
        private bool allViewsCreated;
    }
}
