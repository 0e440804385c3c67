// Stands in for Xceed.DockingWindows.ToolWindow (Xceed DockingWindows, not served): a dockable panel
// identified by Key, shown by a DockLayoutManager as a tab of its host.
using System;
using System.Windows.Forms;

namespace Xceed.DockingWindows
{
    public enum ToolWindowState
    {
        Normal,
        Collapsed
    }

    public class ToolWindow : UserControl
    {
        private bool toolWindowVisible = true;
        private bool clientAreaVisible;
        private bool enteredUnseen;

        public string Key { get; set; }

        /// <summary>
        /// The bounds the window takes when it floats. This host shows every window as a tab and
        /// never floats one, so the bounds are only kept.
        /// </summary>
        public System.Drawing.Rectangle FloatingWindowBounds { get; set; }

        /// <summary>The manager holding this window, set when it is added to DockLayoutManager.ToolWindows.</summary>
        internal DockLayoutManager DockLayoutManager { get; set; }

        /// <summary>The tab group showing this window; null while the window is not part of the layout.</summary>
        public ToolWindowGroup ParentGroup
        {
            get { return DockLayoutManager != null && toolWindowVisible ? DockLayoutManager.Group : null; }
        }

        public ToolWindowState State
        {
            get { return Collapsed ? ToolWindowState.Collapsed : ToolWindowState.Normal; }
        }

        /// <summary>A window that is in the layout but not the selected tab of its group.</summary>
        public bool Collapsed
        {
            get { return ParentGroup != null && ParentGroup.SelectedToolWindow != this; }
        }

        /// <summary>Whether this is the active tool window of its manager.</summary>
        public bool IsActive
        {
            get { return DockLayoutManager != null && DockLayoutManager.ActiveToolWindow == this; }
        }

        /// <summary>Whether the window is part of the layout.</summary>
        public bool ToolWindowVisible
        {
            get { return toolWindowVisible; }
            set
            {
                if (toolWindowVisible == value)
                {
                    return;
                }

                toolWindowVisible = value;
                if (DockLayoutManager != null)
                {
                    DockLayoutManager.UpdateLayout();
                }

                NotifyToolWindowVisibleChanged();
            }
        }

        /// <summary>Whether the content of the window can be seen: in the layout and the selected tab.</summary>
        public bool ToolWindowClientAreaVisible
        {
            get { return clientAreaVisible; }
        }

        /// <summary>Puts the window in the layout, selects it and makes it the active tool window.</summary>
        public void Activate()
        {
            if (DockLayoutManager == null)
            {
                return;
            }

            // A window entering the layout is selected before it hears of it, so that its view,
            // which refreshes on the change only while it is visible, sees itself visible.
            bool entering = !toolWindowVisible;
            if (entering)
            {
                toolWindowVisible = true;
                DockLayoutManager.UpdateLayout();
            }
            DockLayoutManager.Group.SelectedToolWindow = this;
            if (entering)
            {
                NotifyToolWindowVisibleChanged();
            }
            DockLayoutManager.SetActiveToolWindow(this);
            Focus();
        }

        internal void SetClientAreaVisible(bool value)
        {
            if (clientAreaVisible == value)
            {
                return;
            }

            clientAreaVisible = value;
            OnToolWindowClientAreaVisibleChanged();
            NotifyIfSeen();
        }

        /// <summary>
        /// Tells the window that it left the layout, or that it entered it once it can be seen: the
        /// host shown (the editor restores its layout while its main window loads, which Mono shows
        /// only afterwards) and its tab selected, as the window would be in a layout of its own pane.
        /// </summary>
        internal void NotifyToolWindowVisibleChanged()
        {
            enteredUnseen = toolWindowVisible && DockLayoutManager != null;
            if (!enteredUnseen)
            {
                OnToolWindowVisibleChanged();
            }

            NotifyIfSeen();
        }

        /// <summary>Tells a window that entered the layout unseen, once it can be seen.</summary>
        internal void NotifyIfSeen()
        {
            if (enteredUnseen && clientAreaVisible && DockLayoutManager != null && DockLayoutManager.HostShown)
            {
                enteredUnseen = false;
                OnToolWindowVisibleChanged();
            }
        }

        internal void Close()
        {
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnToolWindowVisibleChanged()
        {
        }

        protected virtual void OnToolWindowClientAreaVisibleChanged()
        {
        }

        protected virtual void OnClosed(EventArgs e)
        {
        }
    }
}
