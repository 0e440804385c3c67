/*
 * A control that paints its client area with BackColor, draws an outline in FrameColor when
 * DrawFrame is set, and then raises its own Paint event so subscribers can draw on top. Changing
 * FrameColor or DrawFrame repaints the control.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace TelmeVex
{
public class NxPaintBox : Control
{
#region Instance Data

protected Color mFrameColor = Color.Black;
protected bool mDrawFrame = true;

#endregion

public NxPaintBox()
{
	// Double buffering with AllPaintingInWmPaint does all drawing in OnPaint with no separate
	// background erase, which avoids flicker. ResizeRedraw repaints the whole control after every
	// size change.
	SetStyle(ControlStyles.UserPaint,true);
	SetStyle(ControlStyles.AllPaintingInWmPaint,true);
	SetStyle(ControlStyles.DoubleBuffer,true);
	SetStyle(ControlStyles.ResizeRedraw,true);
	SetStyle(ControlStyles.Selectable,true);
	SetStyle(ControlStyles.SupportsTransparentBackColor,false);
	BackColor = Color.White;
}

[DefaultValue(typeof(Color),"White")]
public override Color BackColor
{
get {
	return base.BackColor;
}
set {
	base.BackColor = value;
}
}

[DefaultValue(typeof(Color),"Black")]
public Color FrameColor {
get {
	return mFrameColor;
} set {
	mFrameColor = value;
	Invalidate();
}
}

[DefaultValue(true)]
public bool DrawFrame
{
get {
	return mDrawFrame;
} set {
	mDrawFrame = value;
	Invalidate();
}
}

/// <summary>
/// This hides Control.Paint and passes subscribers the Graphics and clip rectangle. OnPaint never
/// calls base.OnPaint, so handlers on the base event are not raised by this class.
/// </summary>
public new event ControlPaintEventHandler Paint;

protected override void OnPaint(PaintEventArgs e)
{
	if (mDrawFrame) {
		NxPaint.FillRect(e.Graphics,ClientRectangle,BackColor);
		NxPaint.DrawRect(e.Graphics,ClientRectangle,mFrameColor);
	} else {
		NxPaint.FillRect(e.Graphics,ClientRectangle,BackColor);
	}
	
	// Raised after the fill and frame, so handlers draw over them.
	if (Paint != null)
		Paint(this,e.Graphics,e.ClipRectangle);
}

}// NxPaintBox
}// TelmeVex
