/*
 * Hosts one inline property editor control for an EntityPropertyWrapper in a grid row. Alongside
 * the editor it can show fly-out and external-editor buttons docked right and an extender control
 * supplied by a parent editor. For editors that implement ISupportsPropertyDraw, it also draws a
 * small value preview at the left. The base PropertyEditorPanel calls the When... hooks as the
 * target or editor control changes; these hooks rewire the redraw event, decide button visibility
 * from the factory and place the editor between the preview and the buttons. The background color
 * marks a writable, focused panel, and Return and Escape commit or cancel the edit and return
 * focus to the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// This class is used to hold PropertyEditorInfo information including
    /// the custom property editor, fly-out button and external editor button.
    /// </summary>
    internal sealed partial class InlinePropertyEditorPanel : PropertyEditorPanel
    {
        /// <summary>
        /// Upper bounds for the value preview rectangle computed in CalculateValueDrawRect.
        /// </summary>
        const int MAX_VALUEDRAW_HEIGHT = 36;
        const int MAX_VALUEDRAW_WIDTH = 36;
        /// <summary>
        /// Default row height, also used as the minimum height and as the designer height of both
        /// buttons.
        /// </summary>
        const int DEFAULT_HEIGHT = 19;

        public InlinePropertyEditorPanel()
        {
            InitializeComponent();

            // Color our buttons, since we overrode the default BackColor property.
            this.flyOutButton.BackColor = SystemColors.Control;
            this.flyOutButton.ForeColor = SystemColors.ControlText;
            this.externalEditorButton.BackColor = SystemColors.Control;
            this.externalEditorButton.ForeColor = SystemColors.ControlText;

            // Colors go through UpdateBackColor and SetBackColor, because the public BackColor
            // setter does nothing.
            UpdateBackColor(false);
            // Replaces the designer's caret text with a down arrow. Both buttons stay hidden until
            // WhenPropertyEditorControlChanged reads the factory's capabilities.
            this.flyOutButton.Text = "▼";
            this.externalEditorButton.Visible = false;
            this.flyOutButton.Visible = false;
        }

        public IPropertyEditorControl ParentEditor
        {
            get { return this.parentEditor; }
            // The previous extender control is removed and disposed before a new one may be
            // created, so at most one is ever attached. Target must be set before this property,
            // because the extender is created for that target.
            set
            {
                if (this.extenderControl != null)
                {
                    this.Controls.Remove(this.extenderControl);
                    DisposableUtil.DisposeAndNull(ref this.extenderControl);
                }

                this.parentEditor = value;
                if (this.parentEditor is IChildPropertyExtender)
                {
                    G2Debug.Assert(this.Target != null);
                    this.extenderControl = ((IChildPropertyExtender)this.parentEditor).CreateChildExtenderControl(this.Target);
                    if (this.extenderControl != null)
                    {
                        // The extender is docked right next to the buttons, and
                        // SetPropertyEditorControlBounds subtracts its width from the editor's
                        // width.
                        this.extenderControl.Dock = DockStyle.Right;
                        this.Controls.Add(this.extenderControl);
                    }
                }
            }
        }

        /// <summary>
        /// This property must always remain White. If the BackColor isn't White, the focus
        /// border fill will not work correctly.
        ///
        /// The setter is made a no-op to ensure someone doesn't use it.
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            // Internal color changes write base.BackColor directly through SetBackColor.
            set { /* Disallow use */}
        }

        /// <summary>
        /// Gets the minimum size of our control. Subclasses can override this if they
        /// want.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                // At least 32x19, grown to the editor control's own minimum. For example, an
                // editor minimum of 50x15 gives 50x19.
                Size size = new Size(32, DEFAULT_HEIGHT);
                if (this.EditorControl != null)
                {
                    size.Width = Math.Max(size.Width, this.EditorControl.MinimumSize.Width);
                    size.Height = Math.Max(size.Height, this.EditorControl.MinimumSize.Height);
                }
                return size;
            }
            // Assignments are ignored; the value is always computed.
            set {  }
        }

        public event ShowFlyOutHandler ShowFlyOut;

        internal void Activate()
        {
            UpdateBackColor(true);
        }

        internal void Deactivate()
        {
            // The pending edit is committed before the highlight is removed, so leaving the panel
            // keeps the typed value.
            this.CommitEdit();
            UpdateBackColor(false);
        }

        protected override IPropertyEditorControl CreatePropertyEditor()
        {
            return this.Factory.CreateInlinePropertyEditor();
        }

        /// <summary>
        /// Invoked when the TargetIsReadOnlyChanged event is received
        /// </summary>
        /// <param name="source">The wrapper whose read-only state changed.</param>
        protected override void target_ReadOnlyStateChanged(EntityPropertyWrapper source)
        {
            base.target_ReadOnlyStateChanged(source);
            // Button states and color depend on Target.ReadOnly, so both are refreshed.
            // ContainsFocus keeps the highlight if the user is still in the panel.
            UpdateButtonsEnabled();
            UpdateBackColor(this.ContainsFocus);
        }

        protected override void WhenTargetChanged()
        {
            UpdateButtonsEnabled();
            UpdateBackColor(this.ContainsFocus);
        }

        protected override void WhenPropertyEditorControlChanging()
        {
            // Unhooks the outgoing editor's redraw event and clears the preview rectangle. An
            // editor that cannot draw its value then starts at the left margin.
            base.WhenPropertyEditorControlChanging();

            var drawableEditor = PropertyEditor as ISupportsPropertyDraw;
            if (drawableEditor != null)
            {
                drawableEditor.ValueRedrawNeeded -= PropertyEditor_ValueRedrawNeeded;
            }
            this.valueDrawRect = Rectangle.Empty;
        }

        protected override void WhenPropertyEditorControlChanged()
        {
            if (this.PropertyEditor != null)
            {
                var drawableEditor = this.PropertyEditor as ISupportsPropertyDraw;
                if (drawableEditor != null)
                {
                    drawableEditor.ValueRedrawNeeded += this.PropertyEditor_ValueRedrawNeeded;
                    this.CalculateValueDrawRect();
                }
            }
            // These flags are cached for layout. SetPropertyEditorControlBounds reads them rather
            // than the buttons' Visible, which in WinForms reports false while any parent is
            // hidden.
            this.externalEditorButton.Visible = this.externalEditNeeded = this.Factory != null && this.Factory.SupportsExternalPropertyEditor;
            this.flyOutButton.Visible = this.flyOutNeeded = this.Factory != null && this.Factory.SupportsFlyOutPropertyEditor;
            this.UpdateButtonsEnabled();

            if (this.EditorControl != null)
            {
                this.EditorControl.TabIndex = 0;
                // Brings the editor in front of the docked buttons, then sizes it to the space
                // between the preview and the buttons.
                this.EditorControl.BringToFront();
                this.UpdateBackColor(false);
                this.SetPropertyEditorControlBounds();
                this.Invalidate();
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            if (!EditorControl.Focused)
            {
                // SetCurrentFocusedItem is called as a result of certain grid operations (e.g. teleport-to-camera),
                // but the focus doesn't actual shift (since the focus was already within the grid). We post
                // a message to get the focus moved in such cases.
                BeginInvoke(new Action(() => EditorControl.Focus()));
            }

            // Tells the owning grid this panel became active, so the grid can track the current
            // row.
            EntityPropertyGridControl parentGrid = this.PropertyGridControl;
			parentGrid.NotifyActivePanelChange(this, true);
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            EntityPropertyGridControl parentGrid = this.PropertyGridControl;
            if (parentGrid != null)
            {
                parentGrid.NotifyActivePanelChange(this, false);
            }
            base.OnLeave(e);
        }

        /// <summary>
        /// OnSizeChanged: Called when the control is resized. This updates the fly-out and external editor button.
        /// </summary>
        /// <param name="e">arguments</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Keeps the buttons square to the row: a 21-pixel-high panel gives 19-pixel-wide
            // buttons.
            this.externalEditorButton.Width = this.Height - 2;
            this.flyOutButton.Width = this.Height - 2;
            if (EditorControl != null)
            {
                // The preview rectangle depends on the height, so it is recomputed before the
                // editor's bounds, which start right of it.
                if (PropertyEditor is ISupportsPropertyDraw)
                {
                    this.CalculateValueDrawRect();
                }
                this.SetPropertyEditorControlBounds();
            }

            base.OnSizeChanged(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            var drawableEditor = this.PropertyEditor as ISupportsPropertyDraw;
            // Clicks count only inside the preview rectangle. The external-editor route fires only
            // when that button is both visible and enabled.
            if (drawableEditor != null && this.valueDrawRect.Contains(e.Location))
            {
                switch (drawableEditor.ImageClickBehavior)
                {
                    case PropertyImageClickBehavior.DoNothing:
                        break;
                    case PropertyImageClickBehavior.InvokeExternalEditor:
                        if (this.externalEditorButton.Visible && this.externalEditorButton.Enabled)
                        {
                            this.externalEditorButton.PerformClick();
                        }
                        break;
                    case PropertyImageClickBehavior.Custom:
                        drawableEditor.ImageClicked(this.Factory);
                        break;
                    default:
                        G2Debug.Fail("Unhandled PropertyImageClickBehavior: " + drawableEditor.ImageClickBehavior);
                        break;
                }
            }
            base.OnMouseClick(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Return:
                    // Return lets an editor that supports it suppress its control update, commits
                    // the edit and moves focus to the grid. Returning true marks the key as
                    // handled so it goes no further.
                    var grid = this.FindParentGrid();
                    var updateSuppresor = this.PropertyEditor as INeedsUpdateSuppression;
                    if (updateSuppresor != null)
                        updateSuppresor.SuppressUpdateControl();
                    CommitEdit();
                    grid.Focus();
                    return true;
                case Keys.Escape:
                    var gridEscape = this.FindParentGrid();
                    // Escape cancels the edit instead of committing it, then also returns focus to
                    // the grid.
                    CancelEdit();
                    gridEscape.Focus();
                    return true;
                default:
                    return base.ProcessDialogKey(keyData);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var drawableEditor = this.PropertyEditor as ISupportsPropertyDraw;
            if (drawableEditor != null)
            {
                var graphics = e.Graphics;
                var originalClip = graphics.Clip;

                // Drawing is clipped to the preview rectangle over a white fill, and the original
                // clip is restored afterwards so later painting is not limited.
                graphics.IntersectClip(this.valueDrawRect);
                graphics.FillRectangle(Brushes.White, this.valueDrawRect);
                drawableEditor.DrawValue(graphics, this.valueDrawRect);

                var drawRect = this.valueDrawRect;
                // DrawRectangle strokes width+1 by height+1 pixels, so shrinking by one keeps the
                // black border inside the clipped area.
                drawRect.Width -= 1;
                drawRect.Height -= 1;
                graphics.DrawRectangle(Pens.Black, drawRect);

                graphics.Clip = originalClip;
            }
        }

        /// <summary>
        /// Gets the EntityPropertyGridControl associated
        /// with the panel. This is found by walking up the
        /// control containment tree to the EntityPropertyGridControl.
        /// </summary>
        private EntityPropertyGridControl PropertyGridControl
        {
            get
            {
                // Walks up the parents to the nearest EntityPropertyGridControl, or returns null
                // if no ancestor is one.
                Control current = this.Parent;
                while (current != null && !(current is EntityPropertyGridControl))
                    current = current.Parent;
                return current as EntityPropertyGridControl;
            }
        }

        private void UpdateBackColor(bool focused)
        {
            // The focus color appears only for a writable target that has focus; a missing or
            // read-only target always shows the window color.
            if (this.Target == null ||
                this.Target.ReadOnly)
            {
                SetBackColor(SystemColors.Window);
            }
            else
            {
                SetBackColor(focused ? FOCUSED_BACKCOLOR : SystemColors.Window);
            }
        }

        private static readonly Color FOCUSED_BACKCOLOR = Color.Khaki;

        private void PropertyEditor_ValueRedrawNeeded()
        {
            this.Invalidate();
        }

        private void flyOutButton_Click(object sender, EventArgs e)
        {
            G2Debug.Assert(this.Factory.SupportsFlyOutPropertyEditor);
            G2Debug.Assert(this.ShowFlyOut != null);
            // Passes the factory and target to the ShowFlyOut subscriber, which is expected to
            // open the fly-out editor.
            this.ShowFlyOut(this, this.Factory, this.Target);
        }

        private void externalEditorButton_Click(object sender, EventArgs e)
        {
            // A read-only target opens the factory's external viewer, and a writable one opens the
            // external editor.
            if (this.Target.ReadOnly)
            {
                // When we are readonly, we invoke the external viewer
                G2Debug.Assert(this.Factory.SupportsExternalPropertyViewer);
                Factory.InvokeExternalPropertyViewer(Target);
            }
            else
            {
                // Otherwise we invoke the external editor
                G2Debug.Assert(this.Factory.SupportsExternalPropertyEditor);
                Factory.InvokeExternalPropertyEditor(Target);
            }
        }

        /// <summary>
        /// Updates the "enabled" state of the fly-out and external editor buttons. Called when the
        /// readonly state changes.
        /// </summary>
        private void UpdateButtonsEnabled()
        {
            if (this.Target == null)
            {
                this.flyOutButton.Enabled = false;
                this.externalEditorButton.Enabled = false;
            }
            else
            {
                // The external button needs a factory that supports external editing. For a
                // read-only target it also needs viewer support; for example, a read-only target
                // whose factory lacks a viewer gets a disabled button.
                this.flyOutButton.Enabled = !this.Target.ReadOnly;
                this.externalEditorButton.Enabled =
                    (this.Factory != null && this.Factory.SupportsExternalPropertyEditor &&
                        (!this.Target.ReadOnly || this.Factory.SupportsExternalPropertyViewer));

            }
        }

        private void SetBackColor(Color color)
        {
            // Writes the base property directly, because this class's BackColor setter ignores
            // assignments. The editor control is colored to match.
            base.BackColor = color;
            if (EditorControl != null)
            {
                this.EditorControl.BackColor = color;
            }
        }

        private void SetPropertyEditorControlBounds()
        {
            // The height is read back after being set, so vertical centering uses whatever height
            // the control ends up with.
            this.EditorControl.Height = this.Height - 2;
            var left = 3;
            if (!valueDrawRect.IsEmpty)
            {
                left = valueDrawRect.Right + 3;
            }

            // Example: a 274x21 panel with no preview, no extender and both buttons 19 wide gives
            // width 273-19-19-3 = 232. The editor bounds are then (3, 1, 229, 19). With a preview,
            // left moves to the preview's right edge plus 3.
            int width = this.Width - 1;
            if (this.extenderControl != null)
            {
                width -= this.extenderControl.Width;
            }
            if (this.flyOutNeeded)
            {
                width -= this.flyOutButton.Width;
            }
            if (this.externalEditNeeded)
            {
                width -= this.externalEditorButton.Width;
            }
            if (this.flyOutNeeded || this.externalEditNeeded)
            {
                width -= 3;
            }

            int editorHeight = EditorControl.Height;
            this.EditorControl.Bounds = new Rectangle(left, (this.Height - editorHeight) / 2, width - left, editorHeight);
            this.EditorControl.PerformLayout();
        }

        private void CalculateValueDrawRect()
        {
            // The preview is 1.5 times as wide as it is high, and both sides are capped at 36. A
            // 21-pixel row gives (3,1,28,19); a 60-pixel row gives a 36x36 preview.
            int height = Math.Min(this.Height - 2, MAX_VALUEDRAW_HEIGHT);
            int width = Math.Min((int)(height * 1.5f), MAX_VALUEDRAW_WIDTH);
            this.valueDrawRect = new Rectangle(3, (this.Height - height) / 2, width, height);
        }

        private IPropertyEditorControl parentEditor;
        private Control extenderControl;
        private bool flyOutNeeded;
        private bool externalEditNeeded;
        /// <summary>
        /// Empty means no preview; SetPropertyEditorControlBounds then starts the editor at x=3.
        /// </summary>
        private Rectangle valueDrawRect = Rectangle.Empty;
    }
}
