// Stands in for Xceed.DockingWindows.DockLayoutManager (Xceed DockingWindows, not served): holds the
// tool windows by key, shows those in the layout as tabs of one TabControl in the host control, and
// saves/loads the layout as <DockingWindowsLayout><ToolWindows><ToolWindow key=".." .../></ToolWindows>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Xceed.DockingWindows
{
    public enum RenderStyle
    {
        VisualStudio2005,
        VisualStudio2008
    }

    public class DockingWindowsException : Exception
    {
        public DockingWindowsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The tabs showing the tool windows of the layout.</summary>
    public class ToolWindowGroup
    {
        private readonly DockLayoutManager manager;

        internal ToolWindowGroup(DockLayoutManager manager)
        {
            this.manager = manager;
        }

        public ToolWindow SelectedToolWindow
        {
            get { return manager.SelectedToolWindow; }
            set { manager.SelectToolWindow(value); }
        }
    }

    public class ReadOnlyToolWindowCollection : ICollection, IEnumerable<ToolWindow>
    {
        private readonly DockLayoutManager manager;
        private readonly List<ToolWindow> windows = new List<ToolWindow>();

        internal ReadOnlyToolWindowCollection(DockLayoutManager manager)
        {
            this.manager = manager;
        }

        /// <summary>The window with the given key, or null.</summary>
        public ToolWindow this[string key]
        {
            get { return windows.FirstOrDefault(w => w.Key == key); }
        }

        public int Count
        {
            get { return windows.Count; }
        }

        public void Add(ToolWindow toolWindow)
        {
            if (this[toolWindow.Key] != null)
            {
                throw new ArgumentException(string.Format("A tool window with the key '{0}' is already added.", toolWindow.Key));
            }

            windows.Add(toolWindow);
            toolWindow.DockLayoutManager = manager;
            toolWindow.TextChanged += manager.OnToolWindowTextChanged;
            manager.UpdateLayout();
        }

        public void Clear()
        {
            var removed = windows.ToList();
            windows.Clear();
            foreach (var toolWindow in removed)
            {
                toolWindow.DockLayoutManager = null;
                toolWindow.TextChanged -= manager.OnToolWindowTextChanged;
            }

            manager.UpdateLayout();
            foreach (var toolWindow in removed)
            {
                toolWindow.Close();
            }
        }

        public IEnumerator<ToolWindow> GetEnumerator()
        {
            return windows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)windows).CopyTo(array, index);
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)windows).SyncRoot; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }
    }

    public class DockLayoutManager : Component, ISupportInitialize
    {
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private List<ToolWindow> order = new List<ToolWindow>();
        private int suspendCount;
        private bool updating;
        private ToolWindow layoutSelection;

        public DockLayoutManager()
        {
            ToolWindows = new ReadOnlyToolWindowCollection(this);
            Group = new ToolWindowGroup(this);
            tabs.SelectedIndexChanged += (sender, e) => OnSelectedTabChanged();
            tabs.VisibleChanged += (sender, e) => OnTabsVisibleChanged();
        }

        public event EventHandler ActiveToolWindowChanged;

        public ReadOnlyToolWindowCollection ToolWindows { get; private set; }

        /// <summary>
        /// The style is stored but never read, so the tabs look the same for either value, unlike
        /// the library, which draws its windows in the chosen style.
        /// </summary>
        public RenderStyle Style { get; set; }

        public ToolWindow ActiveToolWindow { get; private set; }

        internal ToolWindowGroup Group { get; private set; }

        /// <summary>Whether the host has been shown: the windows in the layout can be seen from then on.</summary>
        internal bool HostShown { get; private set; }

        internal ToolWindow SelectedToolWindow
        {
            get { return tabs.SelectedTab != null ? (ToolWindow)tabs.SelectedTab.Tag : null; }
        }

        /// <summary>Shows the layout inside <paramref name="dockHost"/>.</summary>
        public void Initialize(Control dockHost, Control documentHost)
        {
            dockHost.Controls.Add(tabs);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void SuspendLayout()
        {
            suspendCount++;
        }

        public void ResumeLayout()
        {
            if (suspendCount > 0 && --suspendCount == 0)
            {
                UpdateLayout();
            }
        }

        public void SaveLayout(string fileName)
        {
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement("DockingWindowsLayout"));
            var list = root.AppendChild(document.CreateElement("ToolWindows"));
            foreach (var toolWindow in ToolWindows)
            {
                var element = (XmlElement)list.AppendChild(document.CreateElement("ToolWindow"));
                element.SetAttribute("key", toolWindow.Key);
                element.SetAttribute("visible", toolWindow.ToolWindowVisible ? "true" : "false");
                if (toolWindow == SelectedToolWindow)
                {
                    element.SetAttribute("selected", "true");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            document.Save(fileName);
        }

        public void LoadLayout(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                LoadLayout(stream);
            }
        }

        /// <summary>
        /// Puts the windows listed in the layout in the given order and visibility; windows it does
        /// not list leave the layout.
        /// </summary>
        public void LoadLayout(Stream stream)
        {
            XmlNodeList entries;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                document.Load(stream);
                entries = document.SelectNodes("/DockingWindowsLayout/ToolWindows/ToolWindow");
            }
            catch (XmlException e)
            {
                throw new DockingWindowsException("The docking layout could not be read.", e);
            }

            var listed = new List<ToolWindow>();
            ToolWindow selected = null;
            SuspendLayout();
            try
            {
                foreach (XmlElement entry in entries)
                {
                    var toolWindow = ToolWindows[entry.GetAttribute("key")];
                    if (toolWindow == null)
                    {
                        continue;
                    }

                    listed.Add(toolWindow);
                    toolWindow.ToolWindowVisible = entry.GetAttribute("visible") != "false";
                    if (entry.GetAttribute("selected") == "true")
                    {
                        selected = toolWindow;
                    }
                }

                foreach (var toolWindow in ToolWindows.Except(listed).ToList())
                {
                    toolWindow.ToolWindowVisible = false;
                }

                order = listed;
                layoutSelection = selected;
            }
            finally
            {
                ResumeLayout();
            }
        }

        internal void SetActiveToolWindow(ToolWindow toolWindow)
        {
            if (ActiveToolWindow == toolWindow)
            {
                return;
            }

            ActiveToolWindow = toolWindow;
            var handler = ActiveToolWindowChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void SelectToolWindow(ToolWindow toolWindow)
        {
            var page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == toolWindow);
            if (page != null)
            {
                tabs.SelectedTab = page;
                OnSelectedTabChanged();
            }
        }

        /// <summary>Rebuilds the tabs from the windows in the layout (laid-out order first).</summary>
        internal void UpdateLayout()
        {
            if (suspendCount > 0 || updating)
            {
                return;
            }

            updating = true;
            try
            {
                var wanted = order.Where(w => ToolWindows.Contains(w))
                    .Concat(ToolWindows.Except(order))
                    .Where(w => w.ToolWindowVisible)
                    .ToList();
                var selected = layoutSelection ?? SelectedToolWindow;
                layoutSelection = null;

                foreach (var page in tabs.TabPages.Cast<TabPage>().Where(p => !wanted.Contains((ToolWindow)p.Tag)).ToList())
                {
                    page.Controls.Clear();
                    tabs.TabPages.Remove(page);
                    page.Dispose();
                }

                for (int i = 0; i < wanted.Count; i++)
                {
                    var toolWindow = wanted[i];
                    var page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == toolWindow);
                    if (page == null)
                    {
                        page = new TabPage(toolWindow.Text) { Tag = toolWindow };
                        toolWindow.Dock = DockStyle.Fill;
                        page.Controls.Add(toolWindow);
                    }

                    if (tabs.TabPages.IndexOf(page) != i)
                    {
                        tabs.TabPages.Remove(page);
                        tabs.TabPages.Insert(i, page);
                    }
                }

                if (selected != null && wanted.Contains(selected))
                {
                    SelectToolWindow(selected);
                }

                if (ActiveToolWindow != null && !wanted.Contains(ActiveToolWindow))
                {
                    SetActiveToolWindow(null);
                }
            }
            finally
            {
                updating = false;
            }

            OnSelectedTabChanged();
        }

        internal void OnToolWindowTextChanged(object sender, EventArgs e)
        {
            var page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == sender);
            if (page != null)
            {
                page.Text = ((ToolWindow)sender).Text;
            }
        }

        private void OnTabsVisibleChanged()
        {
            if (HostShown || !tabs.Visible)
            {
                return;
            }

            HostShown = true;
            foreach (var toolWindow in ToolWindows.ToList())
            {
                toolWindow.NotifyIfSeen();
            }
        }

        private void OnSelectedTabChanged()
        {
            if (updating)
            {
                return;
            }

            var selected = SelectedToolWindow;
            foreach (var toolWindow in ToolWindows.ToList())
            {
                toolWindow.SetClientAreaVisible(toolWindow == selected);
            }
        }
    }
}
