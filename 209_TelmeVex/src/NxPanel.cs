/*
 * A container panel that fills a background, draws a frame in one of several styles, and can place
 * a title on any side with a chosen alignment. OnPaint runs a fixed sequence: PaintInit,
 * PaintBackground, then title background, frame and title, and finally PaintFinalize. The
 * per-paint fields set early in that sequence are read by the later steps. DisplayRectangle
 * reserves room for the frame and title, so child controls are laid out inside them. The designer
 * classes add a smart-tag panel that edits Title, FrameType and Skin.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design;
using TelmeVex.Design;

namespace TelmeVex
{
public enum NxPanelFrameType
{
	None,
	Single,
	Box,
	RoundedRect,
	RoundedBox,
	BevelIn,
	BevelOut,
	Ctrl3DIn,
	Ctrl3DOut,
	RoundedRectIn,
	RoundedRectOut
};

[Designer(typeof(NxPanelDesigner))]
public class NxPanel : NxContainerControl
{
#region Instance Data

/// <summary>
/// Added on both sides of the measured title width to cut the gap in the frame, and taken back off
/// in PaintTitle when the text rectangle is formed.
/// </summary>
private const int TitleMarginWidth = 3;
protected Graphics mPaintGraphics; // only valid within OnPaint
private GraphicsPath mBkgPath; // only valid within OnPaint and children
private NxRect mFrameRect; // only valid within OnPaint

private NxPanelFrameType mFrameType = NxPanelFrameType.RoundedRect;
private int mFrameRounding = 5; // effective only for rounded frame types
private NxMixedColor mFrameColor = new NxMixedColor(SystemColors.ControlDarkDark);
private NxMixedColor mBackColor = new NxMixedColor(SystemColors.Control);

private HorizontalAlignment mTitleAlign = HorizontalAlignment.Center;
private Side mTitleSide = Side.Top;
private string mTitle = "";
private NxMixedColor mTitleBackColor = new NxMixedColor(Color.Transparent);
private NxMixedColor mTitleColor   = new NxMixedColor(SystemColors.ControlText);
private Font mTitleFont = DefaultFont;

/// <summary>
/// Set by PaintTitleBackground and read by TitleClipRect, so the title background must be painted
/// before PaintFrame runs.
/// </summary>
private NxRect mTitleBackRect;
/// <summary>
/// Computed in PaintFrame, then shrunk and used as the text rectangle by PaintTitle.
/// </summary>
private NxRect mTitleClipRect;

#endregion

public NxPanel(): base(true)
{
	// The fill that is seen comes from mBackColor painted along mBkgPath, so this class leaves
	// corners outside a rounded path unfilled.
	base.BackColor = Color.Transparent;
}

#region Rounding Properties and Methods

protected bool IsRounded
{
get {
	return mFrameType == NxPanelFrameType.RoundedBox || 
		   mFrameType == NxPanelFrameType.RoundedRect ||
		   mFrameType == NxPanelFrameType.RoundedRectIn ||
		   mFrameType == NxPanelFrameType.RoundedRectOut;
}
}

#endregion

#region Paint Methods

protected override void OnPaint(PaintEventArgs pe)
{
	// Anti-aliasing is used only for rounded frames, where curved edges would look jagged.
	pe.Graphics.SmoothingMode = IsRounded ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed;
	PaintInit(pe.Graphics);
	PaintBackground(pe.Graphics);
	if (mFrameType != NxPanelFrameType.None)
	{
		PaintTitleBackground(pe.Graphics);
		PaintFrame(pe.Graphics);
		PaintTitle(pe.Graphics);
	}
	PaintFinalize();
	
	// Called last, so Paint handlers draw over the panel's own drawing.
	base.OnPaint(pe);
}

// Is a title set and a frame drawn
protected bool ShouldPaintTitle
{ get {
	return ((mTitle.Length > 0) && (mFrameType != NxPanelFrameType.None));
}}

private void PaintInit(Graphics g)
{
	mPaintGraphics = g;
	
	mFrameRect = ClientRectangle;
	// For group-box style frames, the frame edge on the title side moves inward by half the title
	// height so the line runs through the middle of the title. With a font height of 13,
	// TitleHeight is 17 and the top edge moves down 8. Box and RoundedBox keep the full rectangle
	// and fill a title band instead.
	if (ShouldPaintTitle && mFrameType != NxPanelFrameType.Box && mFrameType != NxPanelFrameType.RoundedBox)
	{
		int  halfTH = TitleHeight >> 1;
		switch (mTitleSide)
		{
			case Side.Top:		mFrameRect.Top += halfTH; break;
			case Side.Bottom:	mFrameRect.Bottom -= halfTH; break;
			case Side.Left:		mFrameRect.Left += halfTH; break;
			case Side.Right:	mFrameRect.Right -= halfTH; break;
			default: break;
		}
	}
}

private int TitleHeight
{ get {
	return mTitleFont.Height + 4;
}}

/// <summary>
/// The path is built from mFrameRect, so a shifted frame also shifts the filled area. PaintFrame
/// and PaintTitleBackground reuse this path until PaintFinalize disposes it.
/// </summary>
private void PaintBackground(Graphics g)
{
	// Create the background path used for filling and framing
	if (IsRounded)
		mBkgPath = NxPaint.RoundedRectPath(mFrameRect,mFrameRounding);
	else
		mBkgPath = NxPaint.RectPath(mFrameRect);
	
	Brush br = new SolidBrush(mBackColor);
	g.FillPath(br,mBkgPath);
	br.Dispose();
}

/// <summary>
/// The band spans the whole client width or height with a depth of TitleHeight. Only Box fills it
/// as a plain rectangle, and only RoundedBox fills it intersected with the background path so the
/// rounded corners survive. Other frame types draw nothing here.
/// </summary>
private void PaintTitleBackground(Graphics g)
{
	mTitleBackRect = ClientRectangle;
	
	switch (mTitleSide)
	{
		case Side.Top:		mTitleBackRect.Height = TitleHeight; break;
		case Side.Bottom:	mTitleBackRect.Top = mTitleBackRect.Bottom - TitleHeight; break;
		case Side.Left:		mTitleBackRect.Width = TitleHeight; break;
		case Side.Right:	mTitleBackRect.Left = mTitleBackRect.Right - TitleHeight; break;
	}
	
	Brush brush = new SolidBrush(mTitleBackColor);
	if (mFrameType == NxPanelFrameType.RoundedBox)
	{
		Region region = new Region(mBkgPath);
		region.Intersect(mTitleBackRect);
		g.FillRegion(brush,region);
		region.Dispose();
	}
	else if (mFrameType == NxPanelFrameType.Box)
	{
		Rectangle rect = mTitleBackRect;
		g.FillRectangle(brush,rect);
	}
	
	brush.Dispose();
}

protected StringFormat GetHTitleStringFormat()
{
	return new StringFormat(StringFormatFlags.NoWrap) {
		Alignment = StringAlignment.Center,
		LineAlignment = StringAlignment.Center };
}

protected StringFormat GetVTitleStringFormat()
{
	return new StringFormat(StringFormatFlags.DirectionVertical|StringFormatFlags.NoWrap) {
		Alignment = StringAlignment.Center,
		LineAlignment = StringAlignment.Center };
}

/// <summary>
/// Starts from the title band and pulls both ends in by the rounding, if any, plus 2 pixels. If the
/// title fits, it then narrows the band to the title's length, placed by alignment. For example, a
/// title measuring 50 pixels gives titleSize 56; when centered, X1 moves by half of what remains
/// beyond 56. A title that does not fit keeps the whole inset band.
/// </summary>
private Rectangle TitleClipRect
{ get {
	if (mFrameType == NxPanelFrameType.None)
		return Rectangle.Empty;
	
	NxRect r = mTitleBackRect;
	
	// During painting the paint Graphics is reused. Otherwise a temporary one is created and
	// disposed just for measuring.
	Graphics g = mPaintGraphics != null ? mPaintGraphics : CreateGraphics();
	SizeF size = g.MeasureString(mTitle,mTitleFont);
	int titleSize = Size.Ceiling(size).Width + (TitleMarginWidth*2);
	if (mPaintGraphics == null) g.Dispose();
	
	if (mTitleSide == Side.Top || mTitleSide == Side.Bottom)
	{
		// Starting with background rectangle, adjust boundaries to clip for title alignment
		if (IsRounded)
		{
			r.X1 += mFrameRounding;
			r.X2 -= mFrameRounding;
		}
		r.X1 += 2;
		r.X2 -= 2;
			
		if (titleSize < r.Width)
		{
			switch (mTitleAlign)
			{
			case HorizontalAlignment.Left: r.X2 = r.X1 + titleSize; break;
			case HorizontalAlignment.Right: r.X1 = r.X2 - titleSize; break;
			case HorizontalAlignment.Center:
				r.X1 += (r.Width - titleSize) >> 1;
				r.Width = titleSize;
				break;
			}
		}
	}
	else
	{
		// Left and right titles apply the same inset and alignment along the vertical axis.
		if (IsRounded)
		{
			r.Y1 += mFrameRounding;
			r.Y2 -= mFrameRounding;
		}
		r.Y1 += 2;
		r.Y2 -= 2;
		
		if (titleSize < r.Height)
		{
			switch (mTitleAlign)
			{
				case HorizontalAlignment.Left: r.Y2 = r.Y1 + titleSize; break;
				case HorizontalAlignment.Right: r.Y1 = r.Y2 - titleSize; break;
				case HorizontalAlignment.Center:
					r.Y1 += (r.Height - titleSize) >> 1;
					r.Height = titleSize;
					break;
			}
		}
	}
	
	return r;
}}

private void PaintFrame(Graphics g)
{
	Region oldClip = g.Clip;
	Region newClip=null;
	bool xQclip = false;
	
	mTitleClipRect = TitleClipRect;
	
	// For frame types other than Box and RoundedBox, the title rectangle is excluded from the clip
	// so the frame line breaks behind the title. The original clip is restored at the end.
	if (ShouldPaintTitle && mFrameType != NxPanelFrameType.Box
		&& mFrameType != NxPanelFrameType.RoundedBox)
	{
		xQclip = true;
		newClip = g.Clip.Clone();
		newClip.Exclude(mTitleClipRect);
		g.Clip = newClip;
	}

	Color outerColor,outerShoWColor,outerHgLtColor,titleColor;
	NxColors.GetCtrl3DColors(mFrameColor,out outerColor,out outerShoWColor,
				out outerHgLtColor,out titleColor);
	 
	switch (mFrameType)
	{
	case NxPanelFrameType.BevelIn:
		NxPaint.Draw3DRect(g,mFrameRect,outerHgLtColor,outerShoWColor);
		break;
	case NxPanelFrameType.BevelOut:
		NxPaint.Draw3DRect(g,mFrameRect,outerShoWColor,outerHgLtColor);
		break;
	case NxPanelFrameType.Ctrl3DIn:
		NxPaint.DrawCtrl3DRect(g,mFrameRect,SystemColors.Control,true);
		break;
	case NxPanelFrameType.Ctrl3DOut:
		NxPaint.DrawCtrl3DRect(g,mFrameRect,SystemColors.Control,false);
		break;
	case NxPanelFrameType.RoundedRect:
	case NxPanelFrameType.RoundedBox:
		NxPaint.DrawRoundedRect(g,mFrameRect,mFrameRounding,mFrameColor);
		break;
	case NxPanelFrameType.Single:
	case NxPanelFrameType.Box:
		NxPaint.DrawRect(g,mFrameRect,mFrameColor);
		break;
	case NxPanelFrameType.RoundedRectIn:
	case NxPanelFrameType.RoundedRectOut:
		// A diagonal gradient whose blend jumps from 0 to 1 between positions 0.49 and 0.51
		// strokes the path in two nearly solid halves. RoundedRectIn starts with the highlight
		// color and RoundedRectOut starts with the shadow color.
		bool FrameColorIn = mFrameType == NxPanelFrameType.RoundedRectIn;
		Color cStart = FrameColorIn ? outerHgLtColor : outerShoWColor;
		Color cEnd = FrameColorIn ? outerShoWColor : outerHgLtColor;
		LinearGradientBrush brush = new LinearGradientBrush(mFrameRect,cStart,cEnd,LinearGradientMode.ForwardDiagonal);
		Blend blend = new Blend(4);
		blend.Factors = new float[] { 0,0,1,1 };
		blend.Positions = new float[] { 0,0.49F,0.51F,1 };
		brush.Blend = blend;
		Pen pen = new Pen(brush);
		
		g.DrawPath(pen,mBkgPath);
		pen.Dispose();
		brush.Dispose();
		break;
	default:
		break;
	}
	
	if (xQclip)
	{
		g.Clip = oldClip;
		newClip.Dispose();
	}
}

private void PaintTitle(Graphics g)
{
	if (ShouldPaintTitle)
	{
		g.SmoothingMode = SmoothingMode.AntiAlias;
		bool sideVertical = mTitleSide == Side.Left || mTitleSide == Side.Right;
		StringFormat titleFormat = sideVertical ? GetVTitleStringFormat() : GetHTitleStringFormat();
		titleFormat.Trimming = StringTrimming.EllipsisCharacter;

		// Shrinks the rectangle by the margin along the title's run, so the text fills the
		// measured length while the frame gap keeps a margin. The ellipsis trimming shortens
		// titles longer than the band.
		if (sideVertical)
			mTitleClipRect.Expand(0,-TitleMarginWidth);
		else
			mTitleClipRect.Expand(-TitleMarginWidth,0);

		Brush titleBrush = new SolidBrush(mTitleColor);
		g.DrawString(mTitle,mTitleFont,titleBrush,mTitleClipRect,titleFormat);
		titleFormat.Dispose();
		titleBrush.Dispose();
	}
}

/// <summary>
/// Disposing the path and clearing the Graphics reference makes TitleClipRect create its own
/// Graphics when it is used outside painting.
/// </summary>
private void PaintFinalize()
{
	if (mBkgPath != null)
	{
		mBkgPath.Dispose();
		mBkgPath = null;
	}
	mPaintGraphics = null;
}

/// <summary>
/// Every appearance setter goes through this method, so a subclass can override it to react to
/// appearance changes.
/// </summary>
protected virtual void OnChanged()
{ Invalidate(); }

#endregion

#region Appearance Properties

[NxSkinProp]
[RefreshProperties(RefreshProperties.Repaint)]
[Category("Appearance")]
public NxPanelFrameType FrameType {
	get { return mFrameType; }
	set { 
		mFrameType = value;
		// Only Box and RoundedBox paint a title background, so the other types reset it to
		// transparent. PerformLayout follows because DisplayRectangle depends on the frame type.
		if (mFrameType != NxPanelFrameType.Box && mFrameType != NxPanelFrameType.RoundedBox)
			mTitleBackColor.Set(Color.Transparent);
		OnChanged();
		PerformLayout();
	}
}

[Category("Appearance")]
[NxSkinProp]
public int FrameRounding {
	get { return mFrameRounding; }
	set { 
		mFrameRounding = value;
		OnChanged();
		PerformLayout();
	}
}
	
[NxSkinProp]
[Category("Appearance")]
public NxMixedColor FrameColor { get { return mFrameColor; } set { mFrameColor = value; OnChanged(); } }

[Category("Appearance")]
[DefaultValue(typeof(SystemColors),"Control")]
public NxMixedColor BackColor { get { return mBackColor; } set { mBackColor = value; OnChanged(); } }

[DefaultValue("")]
[Category("Appearance")]
public string Title { get { return mTitle; } set { mTitle = value; OnChanged(); PerformLayout(); } }

[NxSkinProp]
[Category("Appearance")]
public NxMixedColor TitleColor	{ get { return mTitleColor; } set { mTitleColor = value; OnChanged(); } }
/// <summary>
/// The designer serializes this value only when it differs from the default the field starts with.
/// </summary>
public bool ShouldSerializeTitleColor() { return mTitleColor.Color != SystemColors.ControlText; }

[NxSkinProp]
[Category("Appearance")]
public NxMixedColor TitleBackColor	{ get { return mTitleBackColor; } set { mTitleBackColor = value; OnChanged(); } }
public bool ShouldSerializeTitleBackColor() { return mTitleBackColor.Color != Color.Transparent; }

[Category("Appearance")]
[NxSkinProp]
public Font TitleFont {
	get { return mTitleFont; }
	set { 
		mTitleFont = value;
		OnChanged();
		PerformLayout();
	}
}
/// <summary>
/// This compares by reference, so only the DefaultFont instance itself counts as unchanged.
/// </summary>
public bool ShouldSerializeTitleFont() { return mTitleFont != DefaultFont; }
public void ResetTitleFont() { TitleFont = DefaultFont; }

[Category("Appearance")]
[DefaultValue(typeof(Side),"Top")]
public Side TitleSide {
	get { return mTitleSide; }
	set { 
		mTitleSide = value;
		OnChanged();
		PerformLayout();
	}
}

[Category("Appearance")]
[DefaultValue(typeof(HorizontalAlignment),"Center")]
public HorizontalAlignment TitleAlign {
	get { return mTitleAlign; }
	set { 
		mTitleAlign = value;
		OnChanged();
	}
}

#endregion

#region Framework Properties

/// <summary>
/// Insets the client rectangle by half the rounding for rounded frames, by 1 for other frames, and
/// by 1 more for Ctrl3D frames. A title band is reserved when a title is painted, and always for
/// Box and RoundedBox. The band sets the edge on the title side as an absolute coordinate, and
/// Padding is applied after that. For example, RoundedRect with rounding 5 and font height 13
/// shrinks by 2 and gets Y1 = 17 for a top title.
/// </summary>
public override Rectangle DisplayRectangle
{
get {
	NxRect r = ClientRectangle;
	if (IsRounded)
		r.Shrink(mFrameRounding >> 1);
	else if (mFrameType != NxPanelFrameType.None)
		r.Shrink(1);
	if (mFrameType == NxPanelFrameType.Ctrl3DIn || mFrameType == NxPanelFrameType.Ctrl3DOut)
		r.Shrink(1);
		
	int titleSpace = ShouldPaintTitle || 
		mFrameType == NxPanelFrameType.Box || mFrameType == NxPanelFrameType.RoundedBox ?
		TitleHeight : 0;
	if (titleSpace > 0)
	{
		if (IsRounded)
			titleSpace = Math.Max(titleSpace,mFrameRounding >> 1);
		switch (mTitleSide)
		{
			case Side.Top: r.Y1 = titleSpace; break;
			case Side.Left: r.X1 = titleSpace; break;
			case Side.Bottom: r.Y2 = ClientSize.Height - titleSpace; break;
			case Side.Right: r.X2 = ClientSize.Width - titleSpace; break;
			default: break;
		}
	}
	
	r.Pad(Padding);
	
	return r;
}}

public override Size MinimumSize
{
	get { return base.MinimumSize; }
	set { base.MinimumSize = value; }
}

#endregion

}// NxPanel


public class NxPanelDesigner : NxContainerControlDesigner
{
DesignerActionListCollection mActionLists;

protected override void OnPaintAdornments(PaintEventArgs pe)
{
	base.OnPaintAdornments(pe);
}

/// <summary>
/// On first access, the list is built from the base lists plus a panel action list and cached.
/// Later calls return the same collection.
/// </summary>
public override DesignerActionListCollection ActionLists
{
get {
	if (mActionLists == null)
	{
		mActionLists = base.ActionLists;
		if (mActionLists == null)
			mActionLists = new DesignerActionListCollection();
		mActionLists.Add(new NxPanelActionList(Control));
	}
	return mActionLists;
}
}

}// NxPanelDesigner


public class NxPanelActionList : DesignerActionList
{
NxPanel mPanel;
DesignerActionUIService mService;

/// <summary>
/// The property setters go through PropertyDescriptor instead of assigning directly, so the
/// designer host sees the change.
/// </summary>
public NxPanelActionList(IComponent component): base(component)
{
	mPanel = component as NxPanel;
	mService = GetService(typeof(DesignerActionUIService)) as DesignerActionUIService;
}

/// <summary>
/// Throws ArgumentException when the panel has no property with the given name.
/// </summary>
PropertyDescriptor GetPropertyByName(String propName)
{
	PropertyDescriptor prop = TypeDescriptor.GetProperties(mPanel)[propName];
	if (prop == null)
		throw new ArgumentException("Matching NxPanel property not found!",propName);
	return prop;
}

public String Title {
	get { return mPanel.Title; }
	set { GetPropertyByName("Title").SetValue(mPanel,value); }
}

public NxPanelFrameType FrameType {
	get { return mPanel.FrameType; }
	set { GetPropertyByName("FrameType").SetValue(mPanel,value); }
}

[TypeConverter(typeof(NxSkinTypeConverter))]
public String Skin {
	get { return mPanel._Skin; }
	set {
		// After setting the skin, the smart-tag panel is refreshed so it shows the new values.
		GetPropertyByName("_Skin").SetValue(mPanel,value);
		mService.Refresh(mPanel);
	}
}

public void ResetSkin()
{
	GetPropertyByName("_Skin").SetValue(mPanel,"(Current)");
	MessageBox.Show("Skin reset");
	mService.Refresh(mPanel);
}

/// <summary>
/// Location and Size are captured as text when the list is built, so they show the values from that
/// moment. ResetSkin also appears as a designer verb.
/// </summary>
public override DesignerActionItemCollection GetSortedActionItems()
{
	return new DesignerActionItemCollection() {
		new DesignerActionHeaderItem("Appearance"),
		new DesignerActionHeaderItem("Information"),
		new DesignerActionPropertyItem("Title","Title","Appearance","Set the title"),
		new DesignerActionPropertyItem("FrameType","Frame type","Appearance","Set the frame"),
		new DesignerActionPropertyItem("Skin","Skin","Appearance","Set the skin"),
		new DesignerActionMethodItem(this,"ResetSkin","Reset skin","Appearance","Resets the skin to the current skin",true),
		new DesignerActionTextItem("Location: " + mPanel.Location,"Information"),
		new DesignerActionTextItem("Size: " + mPanel.Size,"Information")
		};
}

}// NxPanelActionList

}// TelmeVex
