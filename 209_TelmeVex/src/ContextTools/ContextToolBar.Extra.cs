/*
 * Two context-toolbar items: a button that either runs a ContextCommand or toggles a bool
 * property, and a color chooser bound to a Color property. In Update, each item reads its property
 * from a single handler object or from every target. A handler may also expose a public bool
 * "Get<Name>Mixed" method that reports a mixed value, and differing target values also collapse to
 * a mixed state. Mouse callbacks only set hover, press or dialog flags and call Invalidate, and
 * Paint draws from those flags. A click or a chosen color writes the new value back to the handler
 * or to each object in mTargets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using System.Collections;
using TelmeVex.Values;

namespace TelmeVex.ContextTools
{
    /// <summary>
    /// Acts in command mode when built from a ContextCommand (mCommand set) and in property mode
    /// otherwise (mProperty set). In property mode, values go through mHandler when one was given
    /// and through the targets when it was not.
    /// </summary>
    internal class ContextToolbarButton : ContextToolbarItem
    {
        private ContextCommand mCommand;
        private PropertyInfo   mProperty;
        private MethodInfo mCheckMixedFunc;
        /// <summary>
        /// Stays Indeterminate until a property-mode Update reads a value.
        /// </summary>
        private CheckState mCheckState = CheckState.Indeterminate;

        /// <summary>
        /// Only meaningful in property mode, where Update sets it; command mode asks the command
        /// instead.
        /// </summary>
        private bool mEnabled;

        private string mText  = "";
        private string mTooltip = "";
        private Image  mImage;
        /// <summary>
        /// Set by CalculateWidth and used by Paint for layout, so CalculateWidth must run before
        /// Paint lays out the image or check box.
        /// </summary>
        private Size   mImageSize = Size.Empty;
        
        private object mHandler;
        
        private bool   mPressing;
        private bool   mHover;

        public ContextToolbarButton(ContextCommand command)
        {
            mCommand = command;
            mImage   = command.Image;
            // The caption is shown only when the command asks for it, but the tooltip is always
            // taken.
            mText    = command.ShowCaptionOnToolbar ? command.Caption : "";
            mTooltip = command.Tooltip;
        }

        /// <summary>
        /// Passes a null handler, so no mixed-check method is looked up and Update reads the
        /// targets.
        /// </summary>
        public ContextToolbarButton(PropertyInfo prop)
            :this(null, prop)
        {}

        public ContextToolbarButton(object handler, PropertyInfo prop)
        {
            mHandler  = handler;
            mProperty = prop;
            mImage    = null ;
            // Falls back to the property name and is replaced only by a non-empty attribute
            // caption.
            mText     = mProperty.Name;

            var attr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if( attr != null )
            {
                if( !string.IsNullOrEmpty(attr.Caption) )
                {
                    mText = attr.Caption;
                }
                mTooltip = attr.Tooltip;
            } 

            if(mHandler != null )
            {
                // For a property named Bold, this looks for GetBoldMixed on the handler's runtime
                // type. The method is kept only if it is public, non-abstract and returns bool,
                // and Update later invokes it with no arguments.
                string funcName = "Get" + mProperty.Name + "Mixed"; // "GetIconMixed"
                MethodInfo info = mHandler.GetType().GetMethod(funcName);

                // メソッドチェック
                if(   info != null 
                   && info.IsPublic 
                   && !info.IsAbstract 
                   && info.ReturnType == typeof (bool)
                    )
                {
                    mCheckMixedFunc = info;
                }
            }
        }

        // コマンド か、プロパティか、それ以外かによって異なる
        protected bool Enabled {
            // A button with neither a command nor a property is never enabled.
            get {
                return 
                    (mCommand  != null && this.mCommand.Enabled) ||
                    (mProperty != null && this.mEnabled);
            }
        }

        public override bool HandlesMouse {
            get {
                // Mouse input is wanted only while the button is enabled.
                return Enabled;
            }
        }

        /// <summary>
        /// Sums a 6px border, the image width, a 2px gap when there is an image, and 1px plus the
        /// measured text. For example, in property mode with RowHeight 24 the check box is 16px, so
        /// 6+16+2 = 24, and text measuring 27.4px adds 1+27, giving 52.
        /// </summary>
        public override int CalculateWidth(Graphics g)
	    {
            int width = 6; // border
            if(mProperty != null )
            {
                // Property mode reserves a square check box 8px smaller than the row.
                mImageSize = new Size(mToolbar.RowHeight - 8, mToolbar.RowHeight - 8);
            }
            else
            {   
                // 画像サイズの取得
                Rectangle r = new Rectangle(Point.Empty, new Size(mToolbar.RowHeight - 6, mToolbar.RowHeight - 6));
                // Command mode uses the image size as fitted by GetBtnImageRect into a square 6px
                // smaller than the row.
                mImageSize = NxCommon.GetBtnImageRect(r, mImage).Size;
            }

            width += mImageSize.Width;
            
            if(mImageSize.Width > 0)
            {
                width += 2; 
            }
            
            if(!string.IsNullOrEmpty(mText))
            {
                width += 1 + (int)g.MeasureString(mText, mToolbar.Font).Width; 
            }

            // Keeps the button at least as wide as the row is high, so an icon-only button stays
            // square.
            return Math.Max(width, mToolbar.RowHeight);
	    }

        // 更新
        public override void Update(System.Collections.IEnumerable targets)
	    {
            // Runs first so the base class records the targets that Click later iterates.
            base.Update(targets); // 代入

            if( mCommand != null )
            {
                // Command mode hands the targets to the command and leaves mEnabled and
                // mCheckState untouched.
                mCommand.Targets = targets;
                return;
            }

            mCheckState = CheckState.Indeterminate;

            if(mHandler != null)
            {
                // With a handler the button is always enabled. A true result from the mixed method
                // keeps Indeterminate; otherwise the property is cast to bool.
                mEnabled = true;
                if(mCheckMixedFunc != null && (bool)mCheckMixedFunc.Invoke(mHandler, null))
                {
                    mCheckState = CheckState.Indeterminate;
                }
                else
                {
                    mCheckState = (bool)mProperty.GetValue(mHandler, null) ? CheckState.Checked : CheckState.Unchecked;
                }

                return;
            }

            if( targets == null )
            {
                // With no targets at all, the property button is disabled.
                mEnabled = false;
                return;
            }

            // The first target sets the state, and any later target that differs makes it
            // Indeterminate; it then stays Indeterminate because Checked or Unchecked never equals
            // it. For example, true, true, false gives Checked, Checked, Indeterminate.
            bool first = true;
            foreach( var target in targets )
            {
                bool propValue = (bool)mProperty.GetValue(target, null);
                CheckState state = propValue ? CheckState.Checked : CheckState.Unchecked;
                if(first)
                {
                    mCheckState = state;
                }
                else if(state != mCheckState)
                {
                    mCheckState = CheckState.Indeterminate;
                }

                first = false;
            }
            // An empty target list leaves first true, so the button ends disabled and
            // Indeterminate.
            mEnabled = !first;
	    }

        public override void Paint(Graphics g)
	    {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            
            GraphicsPath borderPath = NxPaint.RoundedRectPath(mBounds, 2);
            GraphicsPath framePath  = NxPaint.RoundedRectPath(Rectangle.Inflate(mBounds, -1, -1), 1);

            // Only Checked is drawn as checked, so an Indeterminate button gets the normal frame
            // and its mixed state shows only in the check box.
            bool showAsChecked = mCheckState == CheckState.Checked;
            Color showColor = showAsChecked ? mToolbar.CheckColor : mToolbar.BaseColor;

            // Uses 0.5 when hovered, pressed or checked, and 0.7 otherwise.
            Color frameColor = NxColors.LightenColor(showColor, mHover || mPressing || showAsChecked ? 0.5f : 0.7f);
            
            if( !Enabled )
            {
                frameColor = Color.FromArgb(100, frameColor);
            }
            
            Color textColor = mToolbar.ForeColor;
            if( !Enabled )
            {
                textColor = Color.FromArgb(100, textColor);
            }
            
            // Pressed with the pointer inside gives -1 and pressed with the pointer outside gives
            // 1. Hover alone gives 1, checked gives -1, and idle gives 0. The sign picks the top
            // gradient color: white for 1, a lightened base for -1, and none for 0.
            int frameSign = 0;
            if(mPressing)
            {
                frameSign = mHover ? -1 : 1;
            }
            else if (mHover)
            {
                frameSign = 1;
            }
            else if( showAsChecked )
            {
                frameSign = -1;
            }
            Color top    = frameSign == 1  ? Color.White : frameSign == -1 ? NxColors.LightenColor(showColor, 0.6f) : Color.Empty;
            // Bottom is empty in exactly the idle, unchecked case where top is empty, so the
            // gradient is skipped there and only the border is drawn.
            Color bottom = mPressing || mHover || showAsChecked? NxColors.LightenColor(showColor, 0.9f) : Color.Empty;

            Pen p0 = new Pen(frameColor);
            Pen p1 = new Pen(Color.FromArgb(128, Color.White));

            using(var b = new LinearGradientBrush(mBounds, top, bottom, LinearGradientMode.Vertical))
            {
                if(!top.IsEmpty && !bottom.IsEmpty)
                {
                    g.FillPath(b, borderPath);
                    if(mHover || mPressing )
                    {
                        // A half-transparent white inner frame is added only while hovered or
                        // pressed.
                        g.DrawPath(p1, framePath);
                    }
                }
            } 

            g.DrawPath(p0, borderPath);

            Rectangle rest = mBounds;
            // Content is laid out inside a 3px inset, matching the border counted in
            // CalculateWidth.
            rest.Inflate(-3, -3);

            if( mImage != null )
            {
                var target = Rectangle.Empty;
                // An image without text is centered; with text it sits at the left.
                if(string.IsNullOrEmpty(mText))
                {
                    target = NxCommon.GetCenterRect(rest, mImageSize);
                }
                else
                {
                    target = NxCommon.GetRectangleAt(rest, Side.Left, mImageSize);
                }

                if(Enabled)
                {
                    g.DrawImage(mImage, target);
                }
                else
                {
                    // 明るい色で着色する
                    using(var b = NxImages.CreateColorizedBitmap(mImage, mToolbar.BaseColor, 0.4f))
                    {
                        // The colorized copy is disposed as soon as it is drawn.
                        g.DrawImage(b, target);
                    } 
                }
            }
            else if(mProperty != null )
            {
                // A property button without an image draws its check box where the image would be.
                var iconRect = NxCommon.GetRectangleAt(rest, Side.Left, mImageSize);
                PaintCheck(g, iconRect, p0);
            }

            if(!mImageSize.IsEmpty)
            {
                // Shifts the text past the image or check box by the same 2px gap that
                // CalculateWidth counts.
                rest.X     += mImageSize.Width + 2;
                rest.Width -= mImageSize.Width + 2;
            }

            if(!string.IsNullOrEmpty(mText))
            {
                NxPaint.DrawString(g, rest, ContentAlignment.MiddleLeft, mText, mToolbar.Font, textColor);    
            }
 
            // release
            p1.Dispose();
            p0.Dispose();
            framePath.Dispose();
            borderPath.Dispose();
	    }
       
        /// <summary>
        /// Draws a box filled with EditBackColor and framed with the button's border pen, then
        /// marks its inside 2px inset. Checked draws a tick, Indeterminate draws a filled inner
        /// square, and Unchecked leaves the box empty.
        /// </summary>
        private void PaintCheck(Graphics g, Rectangle r, Pen framepen)
        {
            var path = NxPaint.RoundedRectPath(r, 2);
            var b = new SolidBrush(mToolbar.EditBackColor);
            g.FillPath(b, path);
            g.DrawPath(framepen, path);
            path.Dispose();
            
            r.Inflate(-2, -2);

            if (mCheckState == CheckState.Checked)
            {
                // checked
                using(var p = new Pen(mToolbar.CheckIconColor))
                {
                    // Draws the same two-segment tick three times, each 1px higher, to give it a
                    // 3px stroke.
                    for (int i = 0; i < 3; ++i)
                    {
                        g.DrawLine(p, r.Left, r.Bottom - 4 - i, r.Left + 3, r.Bottom - 1 - i);
                        g.DrawLine(p, r.Left + 3, r.Bottom - 1 - i, r.Right - 1, r.Top + 2 - i);
                    }
                } 
            }
            else if (mCheckState == CheckState.Indeterminate)
            {
                // Mixed
                path = NxPaint.RoundedRectPath(r, 1);
                // The single brush is reused for the mixed fill and disposed at the end of the
                // method.
                b.Color = Enabled ? 
                    NxColors.ColorLerp(mToolbar.EditBackColor, framepen.Color, 0.5f) :
                    NxColors.LightenColor(mToolbar.EditBackColor, 0.8f);
                g.FillPath(b, path);
                path.Dispose();
            }
            
            b.Dispose(); 
        }

        public override void OnMouseEnter()
        {
            mHover = true;
            Invalidate();
        }

        public override void OnMouseLeave()
        {
            mHover = false;
            Invalidate();
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // While pressed, this tracks whether the pointer is still over the button so that a
            // release outside cancels the click; outside a press, hover comes from enter and
            // leave.
            if(mPressing) // 押されている
            {
                bool prev = mHover;
                mHover = ClientRect.Contains(e.Location);
                if(prev != mHover)
                {
                    Invalidate();
                }
            }
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Left)
            {
                mPressing = true;
                // Capturing the mouse lets the matching mouse-up arrive even when the pointer has
                // left the button.
                CaptureMouse();
                Invalidate();
            }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // A mouse-up without a preceding left press is ignored.
            if(e.Button == MouseButtons.Left && mPressing)
            {
                mPressing = false;
                ReleaseMouse();
                if(mHover)
                {
                    // The click fires only when the button is released while the pointer is over
                    // it.
                    Click();
                }
                Invalidate();
            } 
        }

        public override void OnMouseCaptureLost()
        {
            // Losing capture cancels the press without a click.
            mPressing = false;
            Invalidate();   
        }

        public override string Tooltip {
            get { return mTooltip; }
        }

        private void Click()
        {
            if(mCommand != null)
            {
                mCommand.Invoke();
                return;
            }

            // The new value is true unless the button is currently Checked, so both Unchecked and
            // Indeterminate become true. For example, mixed targets are all set to true.
            bool checkState = mCheckState == CheckState.Checked ? false : true;
            
            if(mHandler != null)
            {
                mProperty.SetValue(mHandler, checkState, null);
            }
            else
            {
                foreach( var target in mTargets )
                {
                    mProperty.SetValue(target, checkState, null);
                }
            }

            // The shown state is updated at once instead of waiting for the next Update.
            mCheckState = checkState ? CheckState.Checked : CheckState.Unchecked;

            Invalidate();
        }
    }

    // 色選択用
    internal class ContextToolbarColorChooser : ContextToolbarItem
    {
        const int mButtonWidth = 13;

        private object mHandler;
        private PropertyInfo mProperty;
        private MethodInfo   mCheckMixedFunc;

        private Color mValue    = Color.Empty;
        private string mTooltip = "";

        private bool mMouseOver;
        private bool mDialogOpen;

        private Rectangle mButtonRect = Rectangle.Empty;

        public ContextToolbarColorChooser(PropertyInfo prop)
        {
            mProperty = prop;

            if(mProperty.PropertyType != typeof (Color) )
            {
                // Only Color properties are accepted; anything else throws ArgumentException
                // during construction.
                throw new ArgumentException("Property type must be System.Drawing.Color for ContextToolbarColorChooser"); 
            }

            var propAttr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if(propAttr != null)
            {
                mTooltip = propAttr.Tooltip;
            } 
        }

        public ContextToolbarColorChooser(object handler, PropertyInfo prop)
        {
            mHandler  = handler; 
            mProperty = prop;

            if(mProperty.PropertyType != typeof (Color) )
            {
                throw new ArgumentException("Property type must be System.Drawing.Color for ContextToolbarColorChooser"); 
            }

            var propAttr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if(propAttr != null)
            {
                mTooltip = propAttr.Tooltip;
            } 

            // GetType is called on the handler here without a null check, so this constructor
            // needs a non-null handler.
            string funcName = "Get" + mProperty.Name + "Mixed"; // "GetIconMixed"
            MethodInfo info = mHandler.GetType().GetMethod(funcName);

            // メソッドチェック
            if(   info != null 
               && info.IsPublic 
               && !info.IsAbstract 
               && info.ReturnType == typeof (bool)
                )
            {
                mCheckMixedFunc = info;
            }
        }

        public override void Initialize(ContextToolbar toolbar)
        {
            base.Initialize(toolbar);
        }

        public override int CalculateWidth(Graphics g)
        {
            // For example, RowHeight 24 gives 16+3+36 = 55px.
            return 16 + 3 + (int)(mToolbar.RowHeight * 1.5f);
        }

        public override void SetBounds(Rectangle bounds)
        {
            base.SetBounds(bounds);

            // Button部分
            mButtonRect = mBounds;
            // The button strip takes the rightmost 13px at the full height of the item.
            mButtonRect.X     = mBounds.Right - mButtonWidth;
            mButtonRect.Width = mButtonWidth;
        }

        public override void Update(System.Collections.IEnumerable targets)
        {
            base.Update(targets); // 代入

            // A null value means mixed or unknown, and it becomes Color.Empty at the end.
            object value = null;
            if(mHandler != null)
            {
                // ハンドルが設定してある

                if(mCheckMixedFunc != null && (bool)mCheckMixedFunc.Invoke(mHandler, null))
                {
                    value = null;
                }
                else
                {
                    value = mProperty.GetValue(mHandler, null);
                }
            }
            else
            {
                foreach( var target in mTargets )
                {
                    // The first target's value is kept, and the first unequal value clears it and
                    // stops the loop. An empty target list also ends with null.
                    object v = mProperty.GetValue(target, null);
                    if(value == null)
                    {
                        value = v;
                    }
                    else if(!value.Equals(v) )
                    {
                        value = null;
                        break;
                    }
                }
            }

            // Color.Empty marks the mixed or unknown case, which Paint draws as silver with a "?".
            mValue = value == null ? Color.Empty : (Color)value;
        }

        public override bool HandlesMouse {
            get { return true; }
        }

        public override void OnMouseEnter()
        {
            mMouseOver = true;
            Invalidate();
        }

        public override void OnMouseLeave()
        {
            mMouseOver = false;
            Invalidate();
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Left)
            {
               // A left press anywhere on the item opens the chooser, not only a press on the
               // "..." strip.
               OpenDialog();             
            }
        }

        private void OpenDialog()
        {
            // mDialogOpen is true from before the ChooseColor call until after it, so Paint draws
            // the open look between those points.
            mDialogOpen = true;
            Invalidate();

            var col = ContextToolbar.ChooseColor(mValue, this.mBounds);
            // An empty result or an unchanged color writes nothing back.
            if(col != mValue && !col.IsEmpty)
            {
                // 値が変更された
                mValue = col;
                SetProperties();
            }

            mDialogOpen = false;
            Invalidate();
        }

        private void SetProperties()
        {
            if(mHandler != null)
            {
                // The same color is written to the handler, or to every target when there is no
                // handler.
                mProperty.SetValue(mHandler, mValue, null);
            }
            else
            {
                foreach( var target in mTargets )
                {
                    mProperty.SetValue(target, mValue, null);
                }
            }
        }

        private bool IsActive {
            get { return mMouseOver || mDialogOpen; }
        }

        private Color BackColor {
            get {
                // When idle, the background is blended 30% toward BaseColor; while hovered or open
                // it uses plain EditBackColor.
                return !IsActive ? NxColors.ColorLerp(mToolbar.EditBackColor, mToolbar.BaseColor, 0.3f) : mToolbar.EditBackColor;
            }
        }

        public override void Paint(Graphics g)
        {
            // Draws in this order: background fill, button gradient, "...", swatch and its
            // outline, "?", separator line, and the outer border last so it lies on top of the
            // fills.
            var borderPath = NxPaint.RoundedRectPath(mBounds, 2);
            Color frameColor = NxColors.LightenColor(mToolbar.BaseColor, IsActive? 0.5f : 0.7f);

            Pen   p0 = new Pen(frameColor);
            using(var b = new SolidBrush(BackColor))
            {
              g.FillPath(b, borderPath);
            }

            // button ボタン
            Color top    = mToolbar.BaseColor;
            Color accent = mDialogOpen ? NxColors.LightenColor(top, 0.7f) : 
                mMouseOver ? Color.White : NxColors.LightenColor(top, 1.3f);

            Color bottom = mDialogOpen ? top : mMouseOver ? NxColors.LightenColor(top, 0.7f) : top;

            using(LinearGradientBrush b = new LinearGradientBrush(mButtonRect, accent, bottom, LinearGradientMode.Vertical))
            {
                // The gradient is clipped to the rounded border so the strip keeps the item's
                // rounded right corners.
                Region r = new Region(borderPath);
                r.Intersect(mButtonRect);
                g.FillRegion(b, r);
                r.Dispose();
	        } 

            // "..."ボタンパス
            g.SmoothingMode = SmoothingMode.None;

            using(var f = new Font("Arial", 8f))
            {
                NxPaint.DrawString(g, mButtonRect, "...", f, mDialogOpen ? Color.White : p0.Color);
            }

            // 色を表示する
            RectangleF r2 = mBounds;
            r2.Width -= mButtonWidth;
            r2.Inflate(-3, -3);

            var roundPath = NxPaint.RoundedRectPath(r2, 2f);
            // Alpha is forced to 255 so a translucent color is shown fully opaque.
            using(var b = new SolidBrush(Color.FromArgb(255, mValue.IsEmpty ? Color.Silver : mValue)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillPath(b, roundPath); 
            }

            // The same pen is reused, black for the swatch outline and then the frame color for
            // the separator and border.
            p0.Color = Color.Black;
            g.DrawPath(p0, roundPath);

            roundPath.Dispose();

            if(mValue.IsEmpty)
            {
                NxPaint.DrawString(g, r2, "?", mToolbar.Font, FontStyle.Bold, Color.Black);
            }

            p0.Color = frameColor;
            // Draws a vertical separator on the left edge of the button strip.
            g.DrawLine(p0, mButtonRect.Left, mButtonRect.Top, mButtonRect.Left, mButtonRect.Bottom - 1); 

            // 枠
            g.SmoothingMode = SmoothingMode.AntiAlias; 
            g.DrawPath(p0, borderPath);

            p0.Dispose();
            borderPath.Dispose();
        }

        public override string Tooltip {
            get { return mTooltip; }
        }
    }
}
