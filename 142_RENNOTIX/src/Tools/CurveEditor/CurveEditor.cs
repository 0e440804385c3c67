/*
 * Declares the handler signatures the curve editor uses for color correction changes, context menu
 * extension, background painting, tooltips and curve events, and the set of color correction
 * channels.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Editor.View.SequenceEditor.Forms;

namespace RENNOTIX.Tools.CurveEditor
{
    #region Delegates, EventHandlers and EventArgs
    public delegate void ColorCorrectionChangedHandler(object sender, ColorCorrectionChannel channel);
    public delegate void ContextMenuExtendHandler(object sender, ContextMenuStrip menu);
    public delegate void CurveEditorContentBackgroundPaintHandler(CurveEditor sender, Graphics g);
    public delegate void CurveEditorTooltipEventHandler(CurveEditor sender, CurveEditorTooltipEventArgs e);
    public delegate void CurveEventHandler(object sender, Curve curve);
    #endregion

    /// <summary>
    /// Gray comes first, then the nine XOfY pairings of red, green and blue; the explicit numbers 0
    /// to 9 fix each member's integer value.
    /// </summary>
    public enum ColorCorrectionChannel
    {
        Gray = 0,
        RedOfRed = 1,
        GreenOfRed = 2,
        BlueOfRed = 3,
        RedOfGreen = 4,
        GreenOfGreen = 5,
        BlueOfGreen = 6,
        RedOfBlue = 7,
        GreenOfBlue = 8,
        BlueOfBlue = 9,
    }
}
