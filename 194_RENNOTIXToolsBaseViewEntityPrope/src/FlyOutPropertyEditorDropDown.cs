using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// The drag of a drop-down out of place: mouseLocation is the cursor on the screen, dragPos
    /// where the drag started within the drop-down.
    /// </summary>
    internal delegate void FlyOutTornHandler(Point mouseLocation, Point dragPos);

    /// <summary>
    /// Hosts a fly-out editor panel in a tool-strip drop-down.
    /// </summary>
    internal sealed class ToolStripFlyOutPropertyEditorPanel : ToolStripControlHost
    {
        public ToolStripFlyOutPropertyEditorPanel()
            : base(new FlyOutPropertyEditorPanel())
        {
            AutoSize = false;
        }

        public new FlyOutPropertyEditorPanel Control
        {
            get { return (FlyOutPropertyEditorPanel)base.Control; }
        }
    }

    /// <summary>
    /// Drop-down showing a fly-out editor below its row. Dragging its top grip (when tearing is
    /// enabled) raises Torn, so the editor can move into a window of its own.
    /// </summary>
    internal sealed class FlyOutPropertyEditorDropDown : ToolStripDropDown
    {
        private const int GRIP_HEIGHT = 6;
        private ToolStripFlyOutPropertyEditorPanel panel;
        private Point? dragStart;

        public FlyOutPropertyEditorDropDown()
        {
            AutoSize = false;
            Padding = new Padding(1, GRIP_HEIGHT, 1, 1);
            MinimumSize = new Size(100, 50);
        }

        public event FlyOutTornHandler Torn;

        public bool EnableTearing { get; set; }

        public ToolStripFlyOutPropertyEditorPanel Panel
        {
            get { return panel; }
            set
            {
                Items.Clear();
                panel = value;
                if (panel != null)
                {
                    Items.Add(panel);
                    LayoutPanel();
                }
            }
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutPanel();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            dragStart = EnableTearing && e.Button == MouseButtons.Left ? e.Location : (Point?)null;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragStart.HasValue && e.Button == MouseButtons.Left)
            {
                Size dragSize = SystemInformation.DragSize;
                var dragRect = new Rectangle(dragStart.Value.X - dragSize.Width / 2, dragStart.Value.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);
                if (!dragRect.Contains(e.Location))
                {
                    Point start = dragStart.Value;
                    dragStart = null;
                    if (Torn != null)
                    {
                        Torn(Cursor.Position, start);
                    }
                    return;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            dragStart = null;
            base.OnMouseUp(e);
        }

        private void LayoutPanel()
        {
            if (panel != null)
            {
                panel.Size = new Size(Width - Padding.Horizontal, Height - Padding.Vertical);
            }
        }
    }
}
