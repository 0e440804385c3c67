/*
 * Adds attached properties to an Actipro DockSite. Setting IsManaged to true attaches a
 * DockSiteBehaviorState, which hooks events on the site and on its top-level window. That state
 * opens registered windows, holding them until the site has loaded, and routes window closing and
 * closing-complete through HandleWindowClosedCommand. It keeps PrimaryDocument in sync with the
 * tabbed MDI host in both directions. It also persists the layout string: the layout is applied
 * when the top window loads and whenever Layout changes, and captured when the top window is
 * closing, with a flag that stops a capture from reloading itself.
 */
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
    public static class DockSiteBehavior
    {
        public static readonly DependencyProperty IsManagedProperty =
            DependencyProperty.RegisterAttached("IsManaged", typeof(bool), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsManagedChanged)));

        /// <summary>
        /// Setting this from outside activates the document window whose content is the new value.
        /// </summary>
        public static readonly DependencyProperty PrimaryDocumentProperty =
            DependencyProperty.RegisterAttached("PrimaryDocument", typeof(object), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnPrimaryDocumentChanged)));

        public static readonly DependencyProperty HandleWindowClosedCommandProperty =
            DependencyProperty.RegisterAttached("HandleWindowClosedCommand", typeof(ICommand), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Holds the serialized layout XML; the default "" means there is nothing to apply.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.RegisterAttached("Layout", typeof(string), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnLayoutChanged)));

        /// <summary>
        /// Private slot that stores the DockSiteBehaviorState of each managed site.
        /// </summary>
        private static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(DockSiteBehaviorState), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata(null));

        public static bool GetIsManaged(DockSite obj)
        {
            return (bool)obj.GetValue(IsManagedProperty);
        }

        public static void SetIsManaged(DockSite obj, bool value)
        {
            obj.SetValue(IsManagedProperty, value);
        }

        public static object GetPrimaryDocument(DockSite obj)
        {
            return obj.GetValue(PrimaryDocumentProperty);
        }

        public static void SetPrimaryDocument(DockSite obj, object value)
        {
            obj.SetValue(PrimaryDocumentProperty, value);
        }

        public static ICommand GetHandleWindowClosedCommand(DockSite obj)
        {
            return (ICommand)obj.GetValue(HandleWindowClosedCommandProperty);
        }

        public static void SetHandleWindowClosedCommand(DockSite obj, ICommand value)
        {
            obj.SetValue(HandleWindowClosedCommandProperty, value);
        }

        public static string GetLayout(DockSite obj)
        {
            return (string)obj.GetValue(LayoutProperty);
        }

        public static void SetLayout(DockSite obj, string value)
        {
            obj.SetValue(LayoutProperty, value);
        }

        /// <summary>
        /// Turning management on attaches a new state, which hooks the site's events at once;
        /// turning it off disposes that state to unhook them and then detaches it.
        /// </summary>
        private static void OnIsManagedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockSite dockSite = (DockSite)d;
            if ((bool)e.NewValue == true)
            {
                // Start managing
                dockSite.SetValue(StateProperty, new DockSiteBehaviorState(dockSite));
            }
            else
            {
                // Stop managing
                DockSiteBehaviorState state = dockSite.GetValue(StateProperty) as DockSiteBehaviorState;
                state.Dispose();
                dockSite.SetValue(StateProperty, null);
            }
        }

        private static void OnPrimaryDocumentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DockSite dockSite = sender as DockSite;
            if (dockSite != null)
            {
                // Activation is skipped when the requested content already sits in the active
                // window. Matching uses reference equality, and a value that no document window
                // holds does nothing.
                if (dockSite.ActiveWindow == null || dockSite.ActiveWindow.Content != e.NewValue)
                {
                    DocumentWindow window = dockSite.DocumentWindows.FirstOrDefault(w => w.Content == e.NewValue);
                    if (window != null)
                    {
                        window.Activate();
                    }
                }
            }
        }

        private static void OnLayoutChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DockSite dockSite = sender as DockSite;
            if (dockSite != null)
            {
                DockSiteBehaviorState state = dockSite.GetValue(StateProperty) as DockSiteBehaviorState;
                if (state != null)
                {
                    // Only managed sites have a state, so a Layout change on an unmanaged site is
                    // ignored.
                    state.OnLayoutChanged();
                }
            }
        }
    }

    public class DockSiteBehaviorState : IDisposable
    {
        [System.ComponentModel.Composition.Import]
        private LogService _logService;

        private DockSite _site;
        private Window _topLevelWindow;
        /// <summary>
        /// Windows registered before the site has loaded, held here until OnLoaded opens them.
        /// </summary>
        private System.Collections.Generic.List<DockingWindow> _pendingOpenWindows;

        private bool _disposed;
        /// <summary>
        /// True only while CaptureLayout writes the Layout property, so the change callback does
        /// not reload the layout that was just saved.
        /// </summary>
        private bool _capturing;

        public DockSiteBehaviorState(DockSite site)
        {
            // Fills _logService from the composition container; ApplyLayout uses it to log
            // failures.
            CompositionHost.SatisfyImportsOnce(this);
            _site = site;
            _pendingOpenWindows = new System.Collections.Generic.List<DockingWindow>();

            _site.Loaded += OnLoaded;
            _site.WindowRegistered += OnWindowRegistered;
            _site.WindowUnregistered += OnWindowUnregistered;
            _site.WindowClosing += OnWindowClosing;
            _site.WindowClosed += OnWindowClosed;

            // The top-level window is looked up only once, here. If the site has no Window
            // ancestor in the logical tree at this moment, the layout is neither applied when the
            // window loads nor captured when it closes.
            _topLevelWindow = LogicalTreeHelperEx.FindAncestorByType<Window>(_site);
            if (_topLevelWindow != null)
            {
                _topLevelWindow.Loaded += OnTopWindowLoaded;
                _topLevelWindow.Closing += OnTopWindowClosing;
            }
        }

        public void Dispose()
        {
            // Calls after the first do nothing.
            if (!_disposed)
            {
                _site.Loaded -= OnLoaded;
                _site.WindowRegistered -= OnWindowRegistered;
                _site.WindowUnregistered -= OnWindowUnregistered;
                _site.WindowClosing -= OnWindowClosing;
                _site.WindowClosed -= OnWindowClosed;

                if (_topLevelWindow != null)
                {
                    _topLevelWindow.Loaded -= OnTopWindowLoaded;
                    _topLevelWindow.Closing -= OnTopWindowClosing;
                }
                _disposed = true;
            }
        }

        internal void OnLayoutChanged()
        {
            if (!_capturing)
            {
                ApplyLayout();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With a tabbed MDI host, PrimaryDocument is first set from the host's current primary
            // window and then kept in sync through PrimaryWindowChanged.
            if (_site.HasMdi)
            {
                TabbedMdiHost mdiHost = _site.MdiHost as TabbedMdiHost;
                if (mdiHost != null)
                {
                    if (mdiHost.PrimaryWindow != null)
                    {
                        DockSiteBehavior.SetPrimaryDocument(_site, mdiHost.PrimaryWindow.Content);
                    }
                    mdiHost.PrimaryWindowChanged += OnPrimaryWindowChanged;
                }
            }

            // Opens the windows queued by OnWindowRegistered before loading, then empties the
            // queue.
            _pendingOpenWindows.ForEach(w => w.Open());
            _pendingOpenWindows.Clear();
        }

        private void OnWindowRegistered(object sender, DockingWindowEventArgs e)
        {
            DockingWindow window = e.Window;
            // A closed window registered before loading is queued; once the site has loaded, such
            // a window opens immediately.
            if (!window.IsOpen)
            {
                if (_site.IsLoaded == false)
                {
                    _pendingOpenWindows.Add(window);
                }
                else
                {
                    window.Open();
                }
            }
        }

        private void OnWindowUnregistered(object sender, DockingWindowEventArgs e)
        {
            DockingWindow window = e.Window;
            // A window unregistered before loading is removed from the queue so that OnLoaded does
            // not open it.
            int unregisteredIndex = _pendingOpenWindows.IndexOf(window);
            if (unregisteredIndex != -1)
            {
                _pendingOpenWindows.RemoveAt(unregisteredIndex);
            }
        }

        private void OnWindowClosing(object sender, DockingWindowEventArgs e)
        {
            DockingWindow window = e.Window;
            ICommand command = DockSiteBehavior.GetHandleWindowClosedCommand(_site);
            // The command's CanExecute acts as a veto on closing the window that holds the
            // content; with no command set, closing always goes ahead.
            if (command != null && !command.CanExecute(window.Content))
            {
                e.Cancel = true;
            }
        }

        private void OnWindowClosed(object sender, DockingWindowEventArgs e)
        {
            DockingWindow window = e.Window;
            ICommand command = DockSiteBehavior.GetHandleWindowClosedCommand(_site);
            if (command != null)
            {
                // Runs after the window has closed and passes that window's content as the
                // parameter.
                command.Execute(window.Content);
            }
        }

        private void OnPrimaryWindowChanged(object sender, DockingWindowPropertyChangedRoutedEventArgs e)
        {
            TabbedMdiHost mdiHost = sender as TabbedMdiHost;
            if (mdiHost != null && mdiHost.PrimaryWindow != null)
            {
                // Writing PrimaryDocument runs OnPrimaryDocumentChanged, which activates the
                // matching window only if it is not already active. When there is no primary
                // window, the property is set to null.
                DockSiteBehavior.SetPrimaryDocument(_site, mdiHost.PrimaryWindow.Content);
            }
            else
            {
                DockSiteBehavior.SetPrimaryDocument(_site, null);
            }
        }

        private void OnTopWindowLoaded(object sender, RoutedEventArgs e)
        {
            ApplyLayout();
        }

        private void OnTopWindowClosing(object sender, CancelEventArgs e)
        {
            CaptureLayout();
        }

        private void ApplyLayout()
        {
            string layout = DockSiteBehavior.GetLayout(_site);
            // A null or empty layout, which is the default, leaves the current arrangement
            // unchanged.
            if (!string.IsNullOrEmpty(layout))
            {
                try
                {
                    DockSiteLayoutSerializer deserializer = new DockSiteLayoutSerializer();
                    deserializer.LoadFromString(layout, _site);
                }
                catch (Exception ex)
                {
                    // A failure is logged and not rethrown, so the Loaded or property-change
                    // handler that called this still completes.
                    _logService.LogException("Could not deserialize layout", ex, false);
                }
            }
        }

        private void CaptureLayout()
        {
            DockSiteLayoutSerializer serializer = new DockSiteLayoutSerializer();
            string xml = serializer.SaveToString(_site);

            // SetLayout fires OnLayoutChanged synchronously; this flag makes that callback skip
            // ApplyLayout for the XML just captured.
            _capturing = true;
            DockSiteBehavior.SetLayout(_site, xml);
            _capturing = false;
        }
    }
}
