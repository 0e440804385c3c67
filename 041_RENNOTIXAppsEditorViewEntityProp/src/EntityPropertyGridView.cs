/*
 * Hosts an EntityPropertyGridControl in a dock window and shares one font between the control and
 * its pool of inline editor panels. Settings are loaded under the "View" prefix at construction
 * and saved when the service calls SaveSettings. The control sleeps while the window is hidden,
 * and disposing releases the control, the pool and the font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.View.EntityPropertyGrid;

namespace RENNOTIX.Apps.Editor.View.EntityPropertyGrid {
    /// <summary>
    /// Shows the property grid inside a dock window.
    /// </summary>
    internal sealed class EntityPropertyGridView : DockWindow {
        private Font gridFont;
        private EntityPropertyGridControl control;
        private InlinePropertyEditorPanelPool inlinePropertyEditorPanelPool;

        public EntityPropertyGridView(EntityPropertyGridService service, EntityPropertyWrapperManager wrapperManager) {
            this.Tag = "Help: Properties View ; Entity Properties";
            this.Text = "Properties";

            // This single font instance is used by both the pool and the control, so Dispose
            // releases it only after both of them.
            gridFont = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);

            inlinePropertyEditorPanelPool = new InlinePropertyEditorPanelPool();
            inlinePropertyEditorPanelPool.Font = gridFont;

            control = new EntityPropertyGridControl(service, wrapperManager, inlinePropertyEditorPanelPool) {
                Font = gridFont,
                Dock = DockStyle.Fill,
            };

            // Layout is suspended while the control is added; the client size is then taken from
            // the control.
            SuspendLayout();
            Controls.Add(control);
            ResumeLayout(true);

            ClientSize = control.Size;

            IUserSettingsService serviceInstance = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            // Uses the same prefix as SaveSettings, so stored values round-trip between sessions.
            control.LoadSettings(EntityPropertyGridService.GetUserSettingsPrefix("View"), serviceInstance.UserSettings);
        }

        public EntityPropertyGridControl Control {
            get { return control; }
        }

        public void SaveSettings() {
            IUserSettingsService serviceInstance = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            control.SaveSettings(EntityPropertyGridService.GetUserSettingsPrefix("View"), serviceInstance.UserSettings);
        }

        internal bool SelectProperty(string propertyName) {
            return control.SelectProperty(propertyName);
        }

        internal void Unfreeze() {
            control.Unfreeze();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                control.Dispose();
                // The control is disposed first, then the pool and the font it used.
                DisposableUtil.DisposeAndNull(ref inlinePropertyEditorPanelPool);
                DisposableUtil.DisposeAndNull(ref gridFont);
            }
            base.Dispose(disposing);
        }

        protected override void OnVisibleChanged(EventArgs e) {
            // Guards the period before the constructor has assigned the control.
            if (control != null) {
                // A hidden window puts the grid into sleep mode, and showing the window wakes it
                // again.
                control.SleepMode = !Visible;
            }
            base.OnVisibleChanged(e);
        }
    }
}
