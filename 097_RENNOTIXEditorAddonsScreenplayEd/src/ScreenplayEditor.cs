/*
 * Adds a screenplay editor panel to the editor. The plugin registers a dock window under
 * DockKey_ScreenplayEditor with a factory that builds one view lazily. Once the panel service
 * finishes initializing, it adds a View menu action that activates that window. The view hosts a
 * ScreenplayControl above a bottom status panel and follows the global selection, remembering the
 * one selected entity that supports ZDramaSetup.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.Services;
using TelmeVex;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using StringFormat = System.Drawing.StringFormat;

namespace RENNOTIX.Editor.Addons.ScreenplayEditor
{
    /// <summary>
    /// Depends on the panel service, which the constructor fetches and subscribes to right away.
    /// </summary>
    [PluginService(Description = "ScreenPlay Editor", Version = "1.0.0.0")]
    [PluginDependency(typeof(IPanelService))]
    public class ScreenplayEditor : IPlugin
    {
        private readonly IServiceManager serviceManager;
        private ScreenplayEditorView view;

        [PluginStartup]
        public ScreenplayEditor(IServiceManager manager)
        {
            serviceManager = manager;
            IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += PanelServiceInitializationFinished;
            // Passes the GetView factory rather than a built view, so no ScreenplayEditorView is
            // created here.
            panelService.RegisterDockWindow(GetView, "DockKey_ScreenplayEditor");
        }

        /// <summary>
        /// Builds the View.ScreenplayEditor action in the View group once the panel service reports
        /// that initialization has finished; the new DelegateAction is not kept in a field.
        /// </summary>
        private void PanelServiceInitializationFinished()
        {
            ActionGroup actionGroup = Singleton<ActionManager>.Instance.GetGroup("View");
            new DelegateAction("View.ScreenplayEditor", "Screenplay Editor", actionGroup, null, ShowView);
        }

        private void ShowView(Action a)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ScreenplayEditor");
        }

        private ScreenplayEditorView GetView()
        {
            // Creates the view on the first call and returns that same instance afterwards.
            return view ?? (view = new ScreenplayEditorView());
        }
    }

    public class ScreenplayEditorView : DockWindow
    {
        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel flowLayoutPanel1;
        private ScreenplayControl screenplayControl1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// The last selected entity that supports ZDramaSetup; null until one is selected, and not
        /// cleared when the selection moves to something else.
        /// </summary>
        private Entity selectedEntity = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.screenplayControl1 = new RENNOTIX.Editor.Addons.ScreenplayEditor.ScreenplayControl();
            this.label1 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 277);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(458, 31);
            this.flowLayoutPanel1.TabIndex = 4;
            //
            // screenplayControl1
            //
            this.screenplayControl1.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
                                                                                     System.Windows.Forms.AnchorStyles.Left) |
                                                                                    System.Windows.Forms.AnchorStyles.Right)));
            this.screenplayControl1.Location = new System.Drawing.Point(0, 0);
            this.screenplayControl1.Name = "screenplayControl1";
            this.screenplayControl1.Size = new System.Drawing.Size(458, 274);
            this.screenplayControl1.TabIndex = 0;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte) (0)));
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "You wish ! ... try again later ..";
            //
            // ScreenplayEditorView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.screenplayControl1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ScreenplayEditorView";
            this.Size = new System.Drawing.Size(458, 308);
            this.Text = "Charset Editor";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private readonly IDOMService domService;

        public ScreenplayEditorView()
        {
            InitializeComponent();

            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // The handler compares against selectedEntity, so repeated events for the same entity
            // do nothing.
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged += OnSelectionChanged;
            UpdateView();
        }

        private void OnSelectionChanged(IEnumerable<System.Type> changedSelectionTypes)
        {
            Entity entity = null;
            IReadOnlyCollection<Entity> entities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            // Only a single selected entity is considered. No selection, several selected, or one
            // without ZDramaSetup among its supported types gives null, which leaves
            // selectedEntity unchanged.
            if (entities.Count == 1)
            {
                entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
                if (!entity.SupportedTypes.Contains("ZDramaSetup"))
                {
                    entity = null;
                }
            }

            // Refreshes only when the selection moves to a different qualifying entity.
            if (entity != null && entity != selectedEntity)
            {
                selectedEntity = entity;
                UpdateView();
            }
        }

        private void UpdateView()
        {
        }
    }
}
