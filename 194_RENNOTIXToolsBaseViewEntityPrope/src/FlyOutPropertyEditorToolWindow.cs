/*
 * Shows a FlyOutPropertyEditorPanel in its own tool window owned by the main form, and keeps a
 * static list of open windows so callers can find or close them. The window owns the panel and the
 * EntityPropertyWrapperManager it is given. It retitles itself when the manager's target entities
 * change, and it closes when its wrapper leaves the manager's Wrappers collection or when the
 * panel ends editing. Closing ends the panel's edit and then disposes the window, which
 * unsubscribes its handlers, disposes the manager and panel, and removes itself from the list.
 * StartLocating lets a caller drag the window with the mouse until the left button is released or
 * capture is lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Drawing;
using System.Text;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    public sealed partial class FlyOutPropertyEditorToolWindow : Form
    {
        /// <summary>
        /// Takes ownership of panelHost and manager; Dispose(bool) disposes both along with this
        /// window.
        /// </summary>
        internal FlyOutPropertyEditorToolWindow(FlyOutPropertyEditorPanel panelHost, EntityPropertyWrapperManager manager)
        {
            panel = panelHost;
            this.Manager = manager;

            InitializeComponent();

            // The panel's size is read before the panel is added and docked with Fill, which would
            // otherwise resize it to the client area. The window is therefore built around the
            // panel's own size.
            var panelSize = panel.Size;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;

            var panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            this.Owner = panelService.MainForm;

            this.Controls.Add(panel);
            panel.BringToFront();
            panel.Dock = DockStyle.Fill;
            panel.EditEnded += panel_EditEnded;

            UpdateTitle();

            // panel size + window border + label size
            Size size = panelSize.Add(this.BorderSize);
            // Example: a 200x150 panel with a 16x30 border and the 12-pixel label gives a 216x192
            // window.
            size.Height += label1.Height;
            this.Size = size;

            bool allowResize = this.MinimumSize != Size.Empty && this.MinimumSize == this.MaximumSize;
            this.FormBorderStyle = allowResize ? FormBorderStyle.FixedToolWindow : FormBorderStyle.SizableToolWindow;

            // These handlers are removed again in Dispose(bool), before the manager is disposed.
            manager.TargetEntitiesChanged += manager_TargetEntitiesChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)manager.Wrappers).CollectionChanged += manager_WrapperCollectionChanged;

            // A window stays listed from here until Dispose(true) removes it.
            activeWindows.Add(this);
        }

        public static IList<FlyOutPropertyEditorToolWindow> ActiveWindows
        {
            // AsReadOnly wraps the live list, so the result also reflects windows opened or closed
            // later.
            get { return activeWindows.AsReadOnly(); }
        }

        /// <summary>
        /// Determines whether a fly-out window is already open for the given target.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsTargetTearedOut(EntityPropertyWrapper target)
        {
            // A window matches only when its target has the same property name and data type ID
            // and its target entity Set equals this one. The cheap property checks run first, so
            // an entity Set is built only for candidates.
            var targetSet = new Set<Entity>(target.TargetEntities);
            foreach (var activeEditor in activeWindows)
            {
                if (target.PropertyInfo.Name != activeEditor.Target.PropertyInfo.Name ||
                    target.PropertyInfo.DataTypeID != activeEditor.Target.PropertyInfo.DataTypeID)
                    continue;

                var activeEditorSet = new Set<Entity>(activeEditor.Target.TargetEntities);
                if (targetSet.Equals(activeEditorSet))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Closes all active fly-out windows.
        /// </summary>
        public static void CloseAllWindows()
        {
            // The loop ends only because each Close runs OnClosed, whose Dispose removes that
            // window from activeWindows; index 0 then holds a different window on the next pass.
            while (activeWindows.Count > 0)
                activeWindows[0].Close();
        }

        /// <summary>
        /// Gets the target of the embedded panel
        /// </summary>
        public EntityPropertyWrapper Target
        {
            get { return panel.Target; }
        }

        /// <summary>
        /// Calling this function will cause this window to follow the mouse until
        /// the mouse button is released.
        /// </summary>
        public void StartLocating()
        {
            G2Debug.Assert(this.locating == false);
            this.startLocation = this.Location;
            // Capturing the mouse keeps move and up events coming to this form even when the
            // pointer is outside it.
            this.startMousePos = Cursor.Position;
            this.Capture = true;
            this.locating = true;
        }

        /// <summary>
        /// Gets the maximum window size
        /// </summary>
        public override Size MaximumSize
        {
            get
            {
                // AddMaximumSize keeps an empty panel maximum empty, and Clamp in OnSizeChanged
                // treats an empty maximum as unbounded. Otherwise the border and label height are
                // added, as in MinimumSize.
                Size size = panel.MaximumSize.AddMaximumSize(this.BorderSize);
                size = size.AddMaximumSize(new Size(0, this.label1.Height));
                return size;
            }
        }

        /// <summary>
        /// Gets the minimum window size
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                Size size = panel.MinimumSize.Add(this.BorderSize);
                size = size.Add(new Size(0, this.label1.Height));
                return size;
            }
        }

        public Size BorderSize
        {
            // Extra size added by the non-client frame; e.g. Bounds 300x294 with ClientSize
            // 284x264 gives 16x30.
            get { return this.Bounds.Size.Sub(this.ClientSize); }
        }

        public EntityPropertyWrapperManager Manager { get; private set; }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (locating)
            {
                // Moves the window by the cursor's travel since StartLocating: a window that
                // started at (100,100), with the cursor moving from (500,300) to (520,310), ends
                // up at (120,110).
                Point delta = Cursor.Position.Sub(this.startMousePos);
                this.Location = this.startLocation.Add(delta);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (locating && (e.Button == MouseButtons.Left))
            {
                // We consume the causal mouse-up event
                this.EndLocating();
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (locating && !this.Capture)
            {
                // We lost the mouse capture for some other reason
                this.EndLocating();
            }
            base.OnMouseCaptureChanged(e);
        }

        private void EndLocating()
        {
            // locating is cleared before Capture is released, so the capture-change event this
            // raises finds locating false and does not end locating a second time.
            this.locating = false;
            this.Capture = false;
        }

        private void UpdateTitle()
        {
            // The display name
            StringBuilder sb = new StringBuilder();
            string sbnonewline = "";
            foreach (Entity target in panel.Target.TargetEntities)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                    sbnonewline += ", ";
                }

                // Starts a new tooltip line once the current line has passed 80 characters.
                // sbnonewline counts only the current line and is reset after each break. The
                // break follows the ", " separator, so the next name begins the new line.
                if(sbnonewline.Length > 80)
                {
                    sb.Append("\n");
                    sbnonewline = "";
                }

                sb.Append(target.Name);
                sbnonewline += target.Name;
            }
            string targets = sb.ToString();
            toolTip1.SetToolTip(label1, string.Format("{0} - {1}", panel.Target.DisplayName, targets ));


            // For the caption, line breaks are removed and the list is cut to 20 characters plus
            // '...'. For example, 'Alpha, Bravo, Charlie' (21 characters) becomes 'Alpha, Bravo,
            // Charli...', and the caption puts this before the display name.
            targets = targets.Replace("\n", "");
            if (targets.Length > 20)
                targets = targets.Substring(0, 20) + "...";
            this.Text = string.Format("{1} - {0}", panel.Target.DisplayName, targets);
        }

        private void manager_TargetEntitiesChanged(object sender, EventArgs e)
        {
            UpdateTitle();
        }

        private void manager_WrapperCollectionChanged(object sender, EventArgs e)
        {
            // The wrapper shown here has left the manager's collection, so the window has nothing
            // left to edit.
            if (!this.Manager.Wrappers.Contains(Target))
                this.Close();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Setting Size raises this method again with the clamped size, so the base handler
            // runs only once, and only for an in-range size.
            Size clampedSize = this.Size.Clamp(this.MinimumSize, this.MaximumSize);
            if (clampedSize != this.Size)
            {
                this.Size = clampedSize;
            }
            else
            {
                base.OnSizeChanged(e);
            }
        }

        /// <summary>
        /// When a FlyOutPropertyEditorToolWindow is closed, the window disposes itself.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnClosed(EventArgs e)
        {
            // This ensures that the EditEnded event won't occur when we're not totally ready to
            // be Disposed.
            using (this.ignorePanelEditEnded.Set())
            {
                this.panel.EndEdit();
            }

            base.OnClosed(e);
            // Runs Dispose(bool) right after closing: the window leaves the list, handlers are
            // detached, and the manager and panel are disposed.
            this.Dispose();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed;
        /// otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                activeWindows.Remove(this);
                if (this.Manager != null)
                {
                    this.Manager.TargetEntitiesChanged -= this.manager_TargetEntitiesChanged;
                    ((System.Collections.Specialized.INotifyCollectionChanged)this.Manager.Wrappers).CollectionChanged -= this.manager_WrapperCollectionChanged;
                    // Nulling the manager and panel after disposing them makes any later Dispose
                    // call skip these blocks.
                    this.Manager.Dispose();
                    this.Manager = null;
                }
                if (this.panel != null)
                {
                    this.Controls.Remove(this.panel);
                    this.panel.Dispose();
                    this.panel = null;
                }
            }
            base.Dispose(disposing);
        }

        private void panel_EditEnded()
        {
            // The flag is set only while OnClosed ends the edit. An EditEnded raised by that call
            // therefore does not call Close again on a window that is already closing.
            if (this.ignorePanelEditEnded)
                return;

            this.Close();
        }

        private FlyOutPropertyEditorPanel panel;
        private Point startLocation;
        private Point startMousePos;
        private bool locating;
        private readonly ScopeFlag ignorePanelEditEnded = new ScopeFlag();
        private static readonly List<FlyOutPropertyEditorToolWindow> activeWindows = new List<FlyOutPropertyEditorToolWindow>();
    }
}
