// Stands in for Actipro WPF Studio's docking (ActiproSoftware.Windows.Controls.Docking): a dock site
// holding tool and document windows, a tabbed MDI host with a primary window, and a layout
// serializer, on plain WPF (windows shown as tabs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DockingWindowEventArgs : CancelEventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; private set; }
    }

    public class DockingWindowPropertyChangedRoutedEventArgs : RoutedEventArgs
    {
        public DockingWindowPropertyChangedRoutedEventArgs(DockingWindow oldValue, DockingWindow newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DockingWindow OldValue { get; private set; }
        public DockingWindow NewValue { get; private set; }
    }

    /// <summary>A window of a dock site: open windows are shown as tabs of the site.</summary>
    public class DockingWindow : TabItem
    {
        private DockSite _site;

        public bool IsOpen { get; private set; }

        public DockSite DockSite { get { return _site; } }

        internal void SetSite(DockSite site)
        {
            _site = site;
        }

        public void Open()
        {
            if (IsOpen || _site == null)
                return;
            IsOpen = true;
            _site.ShowWindow(this);
        }

        /// <summary>Opens the window if needed and brings it to the front of its tab strip.</summary>
        public void Activate()
        {
            Open();
            if (_site != null)
                _site.ActivateWindow(this);
        }

        public void Close()
        {
            if (!IsOpen || _site == null)
                return;
            var args = new DockingWindowEventArgs(this);
            _site.RaiseWindowClosing(args);
            if (args.Cancel)
                return;
            IsOpen = false;
            _site.HideWindow(this);
            _site.RaiseWindowClosed(new DockingWindowEventArgs(this));
        }
    }

    public class ToolWindow : DockingWindow
    {
    }

    public class DocumentWindow : DockingWindow
    {
    }

    public class TabbedMdiContainer : TabControl
    {
    }

    /// <summary>Holds the document windows; the selected one is the primary window.</summary>
    public class TabbedMdiHost : TabbedMdiContainer
    {
        public event EventHandler<DockingWindowPropertyChangedRoutedEventArgs> PrimaryWindowChanged;

        public DockingWindow PrimaryWindow { get { return SelectedItem as DockingWindow; } }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (PrimaryWindowChanged != null)
                PrimaryWindowChanged(this, new DockingWindowPropertyChangedRoutedEventArgs(e.RemovedItems.OfType<DockingWindow>().FirstOrDefault(), PrimaryWindow));
        }
    }

    /// <summary>
    /// The docking site: tool windows in one tab strip and documents in the MDI host. Windows are
    /// registered when added, and shown when opened.
    /// </summary>
    public class DockSite : ContentControl
    {
        private List<DockingWindow> _windows = new List<DockingWindow>();
        private TabbedMdiHost _mdiHost = new TabbedMdiHost();
        private TabControl _toolWindows = new TabControl();

        public DockSite()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            Grid.SetColumn(_toolWindows, 1);
            grid.Children.Add(_mdiHost);
            grid.Children.Add(_toolWindows);
            Content = grid;
        }

        public event EventHandler<DockingWindowEventArgs> WindowRegistered;
        public event EventHandler<DockingWindowEventArgs> WindowUnregistered;
        public event EventHandler<DockingWindowEventArgs> WindowClosing;
        public event EventHandler<DockingWindowEventArgs> WindowClosed;

        public bool HasMdi { get { return true; } }

        public object MdiHost { get { return _mdiHost; } }

        public IList<DockingWindow> Windows { get { return _windows.AsReadOnly(); } }

        public IEnumerable<DocumentWindow> DocumentWindows { get { return _windows.OfType<DocumentWindow>(); } }

        /// <summary>The window last activated or opened.</summary>
        public DockingWindow ActiveWindow { get; private set; }

        internal void ActivateWindow(DockingWindow window)
        {
            var host = window.Parent as TabControl;
            if (host != null)
                host.SelectedItem = window;
            ActiveWindow = window;
        }

        public void RegisterWindow(DockingWindow window)
        {
            if (_windows.Contains(window))
                return;
            _windows.Add(window);
            window.SetSite(this);
            if (WindowRegistered != null)
                WindowRegistered(this, new DockingWindowEventArgs(window));
        }

        public void UnregisterWindow(DockingWindow window)
        {
            if (!_windows.Remove(window))
                return;
            if (window.IsOpen)
                HideWindow(window);
            if (WindowUnregistered != null)
                WindowUnregistered(this, new DockingWindowEventArgs(window));
        }

        internal void ShowWindow(DockingWindow window)
        {
            var host = window is DocumentWindow ? (TabControl)_mdiHost : _toolWindows;
            host.Items.Add(window);
            host.SelectedItem = window;
            ActiveWindow = window;
        }

        internal void HideWindow(DockingWindow window)
        {
            _mdiHost.Items.Remove(window);
            _toolWindows.Items.Remove(window);
            if (ActiveWindow == window)
                ActiveWindow = null;
        }

        internal void RaiseWindowClosing(DockingWindowEventArgs e)
        {
            if (WindowClosing != null)
                WindowClosing(this, e);
        }

        internal void RaiseWindowClosed(DockingWindowEventArgs e)
        {
            if (WindowClosed != null)
                WindowClosed(this, e);
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    /// <summary>Saves and restores which windows of a site are open, by window name.</summary>
    public class DockSiteLayoutSerializer
    {
        /// <summary>
        /// This stub writes only each window's name and whether it is open, unlike Actipro's
        /// serializer, which also records where windows are docked and their sizes.
        /// </summary>
        public string SaveToString(DockSite site)
        {
            var root = new XElement("DockSiteLayout");
            foreach (var window in site.Windows)
                root.Add(new XElement("Window", new XAttribute("Name", window.Name), new XAttribute("IsOpen", window.IsOpen)));
            return root.ToString();
        }

        public void LoadFromString(string layout, DockSite site)
        {
            var root = XElement.Parse(layout);
            foreach (var element in root.Elements("Window"))
            {
                var window = site.Windows.FirstOrDefault(w => w.Name == (string)element.Attribute("Name"));
                if (window == null)
                    continue;
                if ((bool)element.Attribute("IsOpen"))
                    window.Open();
                else
                    window.Close();
            }
        }
    }
}
