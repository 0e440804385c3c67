using System.Drawing;
using System.Windows.Forms;

namespace TextureMonger
{
    /// <summary>
    /// A check box whose box is outlined in the colour of its channel.
    /// </summary>
    public class ColorCheckbox : CheckBox
    {
        private Color outlineColor = Color.Black;

        public Color OutlineColor
        {
            get { return outlineColor; }
            set { outlineColor = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(outlineColor, 2))
            {
                e.Graphics.DrawRectangle(pen, 1, 1, ClientSize.Width - 2, ClientSize.Height - 2);
            }
        }
    }
}
