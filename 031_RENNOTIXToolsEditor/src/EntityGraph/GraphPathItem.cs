/*
 * Draws one breadcrumb segment for an entity, with its name on the left and a small arrow box on
 * the right. The constructor measures the name to size the control. The mouse enter and leave
 * handlers set the hover state, which turns the painted background and frame on or off. A left
 * click on the name makes that entity the context entity. A left click on the arrow box pops up a
 * menu of the entity's visible children, and picking one makes that child the context entity.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TelmeVex;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.EntityGraph
{
    public class GraphPathItem : Control
    {
        /// <summary>
        /// Width in pixels of the arrow box at the right edge; sizing, painting and hit testing all
        /// use it, so changing it moves all three together.
        /// </summary>
        const int arrowWidth = 17;
        const int arrowSize = 8;
        // This is our current top-of-viewstate entity.
        private Entity entity;
        private bool hoverActive;

        private IDOMService domService;

        /// <summary>
        /// Initialize Component
        /// </summary>
        public GraphPathItem(Entity entity)
        {
            InitializeComponent();
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            headerFormat.LineAlignment = StringAlignment.Center;
            headerFormat.Alignment = StringAlignment.Near;

            this.entity = entity;
            using (var graphics = CreateGraphics())
            {
                // Control width is the measured name width truncated to an int, plus one pixel,
                // plus the arrow box; a name measuring 60.4 pixels gives 60 + 1 + 17 = 78.
                Width = (int)graphics.MeasureString(this.entity.Name, this.Font).Width + 1 + arrowWidth;
            }
        }

        private StringFormat headerFormat = new StringFormat();
        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            var rect = ClientRectangle;
            // Shrinking by one pixel keeps the outline from DrawRectangle, which covers Width + 1
            // pixels, inside the client area.
            rect.Width -= 1;
            rect.Height -= 1;

            if (hoverActive)
            {
                // paint background
                using (var bgBrush = new LinearGradientBrush(rect, NxColors.LightenColor(Color.SkyBlue, 1.2f), NxColors.LightenColor(Color.SkyBlue, .8f), LinearGradientMode.Vertical))
                {
                    graphics.FillRectangle(bgBrush, ClientRectangle);
                }
            }
            if (hoverActive)
            {
                // paint lower right box
                graphics.DrawRectangle(Pens.Black, rect);
                // X position of the divider line that marks the left edge of the arrow box.
                var boxStart = rect.Width - arrowWidth + 1;
                graphics.DrawLine(Pens.Black, boxStart, 0, boxStart, rect.Height);

                using (var glassPen = new Pen(Color.FromArgb(64, Color.White), 5f))
                {
                    graphics.DrawRectangle(glassPen, rect);
                }
            }

            var widthPos = rect.Width - arrowSize - 4;
            // The arrow is vertically centred: with rect.Height 19, heightPos is 19 / 2 - 4 = 5
            // and the triangle spans y 5 to 13.
            var heightPos = rect.Height / 2 - 4;
            // draw down arrow
            graphics.DrawPolygon(Pens.Black, new Point[] {
                new Point(widthPos, heightPos ),
                new Point(widthPos + 4, heightPos + 4),
                new Point(widthPos, heightPos + arrowSize )
            });

            // draw entity name
            graphics.DrawString(entity.Name, this.Font, Brushes.Black, rect, headerFormat);

            base.OnPaint(e);
        }

        private void InitializeComponent()
        {
            // 
            // EntityGraphPathItem
            // 
            SuspendLayout();
            MouseLeave += new EventHandler(OnMouseLeave);
            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseEnter += new EventHandler(OnMouseEnter);
            ResumeLayout(false);
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            hoverActive = true;
            // Passing false repaints this control without invalidating its child controls.
            this.Invalidate(false);
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            hoverActive = false;
            this.Invalidate(false);
        }

        private void OnChildSelect(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                if (menuItem.Tag != null)
                {
                    // Tag carries the child Entity stored when the menu was built in OnMouseDown.
                    var newContext = menuItem.Tag as Entity;
                    if (newContext != null)
                    {
                        CoreEntityCommands.SetContextEntity(newContext);
                    }
                }
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            var rect = ClientRectangle;

            // Any x left of the arrow box counts as a click on the name itself.
            if (e.X < (rect.Width - arrowWidth))
            {
                CoreEntityCommands.SetContextEntity(entity);
                return;
            }

            var menu = new ContextMenu();

            foreach (var child in entity.Children)
            {
                // Children that the DOM service reports as not visible are left out of the menu.
                if (!domService.IsEntityVisible(child))
                {
                    continue;
                }
                var item = new MenuItem(child.Name, OnChildSelect);
                item.Tag = child;
                menu.MenuItems.Add(item);
            }

            // The menu opens just below the control, aligned with the left edge of the arrow box.
            menu.Show(this, new Point(rect.Width - arrowWidth, rect.Height));
        }
    }
}
