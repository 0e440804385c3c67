/*
 * A WinForms label that fills its area with a vertical two-colour gradient before drawing its
 * usual content. A band of VerticalBorderSize pixels at the top is left unfilled. Setting any of
 * the three properties invalidates the control so the change is repainted.
 */
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RENNOTIX.Editor.GBufferPickingServices
{
    class GradientLabel : Label
    {
        Color gradientTopColor = Color.White;
        Color gradientBottomColor = Color.White;
        int verticalBorderSize;

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle all = new Rectangle(0, 0, Width, Height);
            // Starts the fill below the top border only; with Height 20 and border 4 it covers y 4
            // to 20, so the bottom edge is not inset.
            Rectangle client = new Rectangle(0, verticalBorderSize, Width, Height - verticalBorderSize);

            // The gradient runs down the horizontal centre from y = border to y = Height - border,
            // so with Height 20 and border 4 the colour blend spans y 4 to 16.
            LinearGradientBrush brush = 
                new LinearGradientBrush(
                    new Point(Size.Width / 2, verticalBorderSize), 
                    new Point(Size.Width/2, Height-verticalBorderSize), 
                    GradientTopColor, 
                    GradientBottomColor);
            
            e.Graphics.FillRectangle(brush, client);

            // The base paint runs after the fill so the label's text is drawn over the gradient.
            base.OnPaint(e);
        }

        public Color GradientTopColor
        {
            get { return gradientTopColor; }
            set { gradientTopColor = value; Invalidate(); }
        }
        public Color GradientBottomColor
        {
            get { return gradientBottomColor; }
            set { gradientBottomColor = value; Invalidate(); }
        }

        public int VerticalBorderSize
        {
            get { return verticalBorderSize; }
            set { verticalBorderSize = value; Invalidate(); }
        }
    }
}
