/*
 * Draws one breadcrumb segment: the item's name, followed by an arrow area arrowWidth pixels wide
 * at the right edge. Mouse enter and leave switch a hover flag and repaint, so hovering shows a
 * gradient fill, a border and a divider before the arrow. A left click on the name asks the item's
 * descriptor to select it. A left click on the arrow shows a menu of the descriptor's children,
 * and choosing one asks that child's descriptor to select it. The width is recomputed from the
 * name and font at construction and whenever the parent changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using TelmeVex;
using System.Drawing.Design;

namespace RENNOTIX.ToolsBase.Controls
{
    public class PathControlItem : Control
    {
        private PathItem pathItem;
        private bool hoverActive = false;
        private StringFormat headerFormat = new StringFormat();
        /// <summary>
        /// arrowWidth is the clickable arrow region at the right. arrowSize is the height of the
        /// drawn triangle, whose points span arrowY to arrowY+8.
        /// </summary>
        private const int arrowWidth = 17;
        private const int arrowSize = 8;

        public PathControlItem(PathItem pathItem)
        {
            InitializeComponent();
            this.headerFormat.LineAlignment = StringAlignment.Center;
            this.headerFormat.Alignment = StringAlignment.Near;
            // pathItem must be set before MeasureWidth runs, because the width comes from its
            // name.
            this.pathItem = pathItem;

            this.MeasureWidth();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            this.MeasureWidth();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Rectangle rect = this.ClientRectangle;
            // Shrinking by one pixel keeps the outline drawn with DrawRectangle inside the client
            // area.
            rect.Width = rect.Width - 1;
            rect.Height = rect.Height - 1;

            if(this.hoverActive)
            {
                using(LinearGradientBrush gr = new LinearGradientBrush(rect, NxColors.LightenColor(Color.SkyBlue, 1.2f), NxColors.LightenColor(Color.SkyBlue, 0.8f), LinearGradientMode.Vertical))
                {
                    g.FillRectangle(gr, this.ClientRectangle);
                }
            }

            if(this.hoverActive)
            {
                g.DrawRectangle(Pens.Black, rect);

                // Example: a client width of 100 gives rect.Width 99, so the divider sits at x =
                // 99 - 17 + 1 = 83.
                int x = rect.Width - arrowWidth + 1;
                g.DrawLine(Pens.Black, x, 0, x, rect.Height);

                using(Pen penBorder = new Pen(Color.FromArgb(64, Color.White), 5))
                {
                    g.DrawRectangle(penBorder, rect);
                }
            }

            // Continuing the example, arrowX = 99 - 8 - 4 = 87. The triangle (87,y), (91,y+4),
            // (87,y+8) points right and is vertically centred.
            int arrowX = rect.Width - arrowSize - 4;
            int arrowY = rect.Height / 2 - 4;
            g.DrawPolygon(Pens.Black, new Point[]{
                new Point(arrowX,arrowY),
                new Point(arrowX+4,arrowY+4),
                new Point(arrowX,arrowY+8),
            });

            g.DrawString(this.pathItem.Name, this.Font, Brushes.Black, rect, this.headerFormat);
            base.OnPaint(e);
        }

        private void MeasureWidth()
        {
            using(Graphics g = this.CreateGraphics())
            {
                // Width is the measured text width plus one pixel plus the arrow region. A name
                // and font measuring 60.4 give 60 + 1 + 17 = 78.
                this.Width = (int) GraphicsUtil.SafeMeasureString(g, this.pathItem.Name, this.Font).Width + 1 + arrowWidth;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.MouseLeave += new EventHandler(this.OnMouseLeave);
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseEnter += new EventHandler(this.OnMouseEnter);
            this.ResumeLayout(false);
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            this.hoverActive = true;
            this.Invalidate(false);
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            this.hoverActive = false;
            this.Invalidate(false);
        }

        private void OnChildSelect(object sender, EventArgs e)
        {
            // Each menu item carries its child PathItem in Tag, set when the menu is built on
            // mouse down.
            MenuItem item = sender as MenuItem;
            if(item != null && item.Tag != null)
            {
                PathItem childPathItem = item.Tag as PathItem;
                if(childPathItem != null)
                {
                    childPathItem.Descriptor.Select(childPathItem);
                }
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            Rectangle rect = this.ClientRectangle;
            // With a width of 100, clicks at X 0 to 82 select this item, and X 83 or more open the
            // children menu.
            if (e.X < rect.Width - arrowWidth)
            {
                this.pathItem.Descriptor.Select(this.pathItem);
            }
            else
            {
                ContextMenu menu = new ContextMenu();
                foreach (PathItem item in this.pathItem.Descriptor.GetChildren(this.pathItem))
                {
                    MenuItem menuItem = new MenuItem(item.Name, this.OnChildSelect);
                    menuItem.Tag = item;
                    menu.MenuItems.Add(menuItem);
                }
                // The menu opens under the control at the left edge of the arrow region.
                menu.Show(this, new Point(rect.Width - arrowWidth, rect.Height));
            }
        }
    }

    /// <summary>
    /// Holds the displayed name, an arbitrary tag and the descriptor whose Select and GetChildren
    /// calls the segment control uses.
    /// </summary>
    public class PathItem
    {
        public PathItem(string name, object tag, IPathDescriptor descriptor)
        {
            this.Name = name;
            this.Tag = tag;
            this.Descriptor = descriptor;
        }

        public string Name
        {
            get;
            set;
        }

        public object Tag
        {
            get;
            set;
        }

        public IPathDescriptor Descriptor
        {
            get;
            set;
        }
    }
}
