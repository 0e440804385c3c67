/*
 * Represents one horizontal band of a multi-curve item editor. It holds a set of curves and a
 * displayed value range, converts between time, value and pixels, paints the grid, the curves, the
 * property-limit shading and a title bar, and answers hit tests and channel-box clicks. Its place
 * and size come from the owner's size split evenly by NumAreas and its own area index. AddCurve
 * resets the display range from all key values; ExpandValueRangeToFit widens it and SetZoom
 * replaces it, and every pixel conversion reads it. Curve DataChanged events are forwarded to this
 * area's own DataChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using TelmeVex;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    internal class CurveItemEditorArea
    {
        #region Constants
        /// <summary>
        /// Alpha 128 draws the title text as half-transparent white over the title bar colour.
        /// </summary>
        private readonly Color titleTextColor = Color.FromArgb(128, 255, 255, 255);
        private readonly Color titleBarColor = Color.FromArgb(255, 71, 112, 157);
        /// <summary>
        /// Height taken from the top of the area whenever the title bar is visible; WorkPos and
        /// WorkSize subtract it and GetTitleBarRectangle uses it.
        /// </summary>
        private const int TITLE_BAR_HEIGHT = 12;
        #endregion
        #region Members
        private List<CurveItemEditorCurve> editorCurves = new List<CurveItemEditorCurve>();
        /// <summary>
        /// Clip bounds recorded at the start of Paint and used by MakeChannelBoxRectangle, so until
        /// the first Paint it is an all-zero RectangleF with Right 0.
        /// </summary>
        private RectangleF lastClipRect;
        private string title;
        /// <summary>
        /// Backing delegate for the public DataChanged event, which adds and removes handlers
        /// through explicit accessors.
        /// </summary>
        private event SimpleDelegate dataChanged;
        private CurveItemEditor owner;
        /// <summary>
        /// Value range mapped onto the work area height, with max at the top row and min at the
        /// bottom row.
        /// </summary>
        private double minDisplayValue, maxDisplayValue;
        #endregion

        //--------------------------------------------------------------------------------
        // public
        //--------------------------------------------------------------------------------
        //
        #region Construction/destruction

        public CurveItemEditorArea(string areaTitle)
        {
            title = areaTitle;
        }
        #endregion

        #region Curves
        //
        public void AddCurve(CurveItemEditorCurve editorCurve)
        {
            editorCurves.Add(editorCurve);
            editorCurve.Owner = this;
            editorCurve.DataChanged += OnCurveDataChange;
            // The range is recomputed from every curve, so adding a curve discards any range set
            // earlier by SetZoom or ExpandValueRangeToFit.
            GetValueRange( out minDisplayValue, out maxDisplayValue );
        }

        #endregion

        #region Properties

        public CurveItemEditor Owner
        {
            get { return owner; }
            set { owner = value; }
        }
                
        #endregion

        #region Underlying data

        public CurveItemEditorCurve GetEditorCurve( int index )
        {
            return editorCurves[index];
        }

        public ReadOnlyCollection<CurveItemEditorCurve> EditorCurves
        {
            get { return editorCurves.AsReadOnly(); }
        }

        public void GetValueRange( out double minValue, out double maxValue )
        {
            // Seeds that any real key range replaces; with no curves both outputs end as
            // double.MaxValue, because adding 0.1 to double.MaxValue rounds back to it.
            minValue = double.MaxValue;
            maxValue = double.MinValue;

            foreach ( var editorCurve in editorCurves )
            {
                var range = editorCurve.Curve.GetKeyValueRange();
                // The Value access below throws if the range is null, so each curve must report a
                // key range.
                G2Debug.Assert( range != null );

                minValue = Math.Min( minValue, range.Value.Min );
                maxValue = Math.Max( maxValue, range.Value.Max );
            }

            // Keeps the span at least 0.1 so PixelsPerValue never divides by zero; a flat curve at
            // 5 gives min 5 and max 5.1.
            maxValue = Math.Max( maxValue, minValue + 0.1 );
        }

        #endregion

        #region Zooming

        /// <summary>
        /// Only ever widens the current range: a display of 0..10 with curves spanning -2..8
        /// becomes -2..10.
        /// </summary>
        public void ExpandValueRangeToFit()
        {
            double min, max;
            GetValueRange( out min, out max );

            minDisplayValue = Math.Min( min, this.minDisplayValue );
            maxDisplayValue = Math.Max( max, this.maxDisplayValue );
        }

        /// <summary>
        /// Values are stored as given; PixelsPerValue divides by their difference, and the
        /// horizontal grid is drawn only when max exceeds min.
        /// </summary>
        public void SetZoom( double newMinDisplayValue, double newMaxDisplayValue )
        {
            minDisplayValue = newMinDisplayValue;
            maxDisplayValue = newMaxDisplayValue;
        }

        #endregion

        #region Hit testing

        public ITrackItemHandle HitTest( Point itemSpacePos )
        {
            // Uses the title bar rectangle even when it is hidden, but the test below also
            // requires it to be visible.
            var titleBarRect = GetTitleBarRectangle();
            // Note if our y is within the title bar avoid letting hit tests pass through
            if ( IsTitleBarVisible && titleBarRect.Contains( itemSpacePos ) )
                return null;

            // Iterate backwards so we pick up curves in top-new order
            var reverseCurveOrdering = new List<CurveItemEditorCurve>(editorCurves);
            // Later-added curves are checked first, and ItemEditorUtils.GetClosestHandle chooses
            // between the running best handle and each curve's hit.
            reverseCurveOrdering.Reverse();
            ITrackItemHandle closestHandle = null;
            foreach ( var editorCurve in reverseCurveOrdering )
            {
                // Disabled curves cannot be hit, matching their channel box being drawn as
                // inactive.
                if ( editorCurve.Enabled )
                    closestHandle = ItemEditorUtils.GetClosestHandle( closestHandle,
                        editorCurve.HitTest( itemSpacePos ), itemSpacePos );
            }
            return closestHandle;
        }

        #endregion

        #region Selection

        public IEnumerable<ITrackItemHandle> Select( Rectangle selectionRect )
        {
            // Yields lazily and, unlike HitTest, does not skip disabled curves.
            foreach ( var editorCurve in editorCurves )
            {
                foreach ( var trackItemHandle in editorCurve.Select( selectionRect ) )
                    yield return trackItemHandle;
            }
        }
        #endregion

        #region Coordinates conversions
        //----------------------------
        // coordinates conversions
        //----------------------------
        //
        // whole item
        public Point Pos
        {
            get
            {
                // Integer division splits the owner height evenly: height 100 with 3 areas gives
                // bands of 33, so area 2 starts at 33*2+1 = 67.
                return new Point( 0, owner.Size.Height / owner.NumAreas * owner.GetAreaIndex( this ) + 1 );
            }
        }

        public Point WorkPos
        {
            get
            {
                // The work area begins below the title bar only when that bar is shown.
                Point result = Pos;
                if ( IsTitleBarVisible )
                    result.Y += TITLE_BAR_HEIGHT;
                return result;
            }
        }

        public Size Size
        {
            get
            {
                var editSize = owner.Size;
                // Any remainder of the division is left unused; height 100 over 3 areas gives 33
                // each and one spare pixel.
                return new Size( editSize.Width, owner.Size.Height / owner.NumAreas );
            }
        }

        public Size WorkSize
        {
            get
            {
                Size result = Size;
                if ( IsTitleBarVisible )
                    result.Height -= TITLE_BAR_HEIGHT;
                return result;
            }
        }

        /// <summary>
        /// Takes y relative to the top of the work area, since unlike ValueToPixelY it adds no
        /// WorkPos.Y offset.
        /// </summary>
        public double GetYValue( int y )
        {
            return maxDisplayValue - y * ValuePerPixel;
        }

        public Point GetPointFor( double relativeTime, double value )
        {
            // relativeTime runs 0..1 across the work width; width 201 and time 0.5 give x =
            // floor(100) + WorkPos.X.
            int t = (int)Math.Floor( relativeTime * ( WorkSize.Width - 1 ) ) + WorkPos.X;
            int v = ValueToPixelY( value );
            
            return new Point( t, v );
        }

        public int ValueToPixelY( double value )
        {
            // With display 0..10 and work height 101, PixelsPerValue is 10, so value 7.5 lands at
            // floor(25) + WorkPos.Y, 10 at the top row and 0 at row 100.
            return (int)Math.Floor((maxDisplayValue - value) * PixelsPerValue) + WorkPos.Y;
        }
        
        #endregion

        #region Drawing

        /// <summary>
        /// Inactive boxes use the curve colour at alpha 130; active ones are lightened 60% toward
        /// white and get a darker border.
        /// </summary>
        public void DrawChannelBox( Graphics g, Rectangle rect, Color color, bool active )
        {
            Color borderColor = Color.FromArgb( 80, 0, 0, 0 );
            if ( !active )
            {
                color = Color.FromArgb(130, color.R, color.G, color.B);
            }
            else
            {
                color = NxColors.ColorLerp( color, Color.White, 0.6f );
                borderColor = Color.FromArgb( 140, 0, 0, 0 );
            }

            using ( var brush = new SolidBrush( color ) )
            using ( var pen = new Pen( borderColor ) )
            {
                g.DrawRectangle( pen, rect );
                // The fill is inset one pixel so the border outline stays visible on the top and
                // left.
                g.FillRectangle( brush, new Rectangle( rect.X + 1, rect.Y + 1, rect.Width - 1, rect.Height - 1 ) );
            }
        }

        private Rectangle GetTitleBarRectangle()
        {
            return new Rectangle( Pos, new Size( Size.Width, TITLE_BAR_HEIGHT ) );
        }

        public void PaintTitleBar( Graphics g )
        {
            // Same visibility test as IsTitleBarVisible except for the height check, which Paint
            // makes before calling.
            bool titleVisible = !StringUtil.IsNullOrWhiteSpace( title );
            bool channelBoxesVisible = editorCurves.Count > 1;

            if ( !channelBoxesVisible && !titleVisible )
                return;

            var titleBarRect = GetTitleBarRectangle();

            using ( Brush brush = new SolidBrush( titleBarColor ) )
            {
                g.FillRectangle( brush, titleBarRect );
            }
            using ( Pen pen = new Pen(Color.FromArgb(64,0,0,0)))
            {
                // Rectangle.Bottom is Y plus Height, so this separator falls on the first row just
                // below the bar.
                g.DrawLine( pen, titleBarRect.Left, titleBarRect.Bottom, titleBarRect.Right, titleBarRect.Bottom );
            }

            if ( titleVisible )
            {
                // A 9-pixel font fits inside the 12-pixel bar, vertically centred by the format
                // below.
                using ( var font = new Font( "Tahoma", 9.0f, GraphicsUnit.Pixel ) )
                using ( Brush brush = new SolidBrush( titleTextColor ) )
                {
                    var format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;

                    g.DrawString( title, font, brush, titleBarRect, format );
                }
            }

            if ( channelBoxesVisible )
            {
                // channelNum follows list order, and MakeChannelBoxRectangle turns it into a
                // right-to-left slot.
                int channelNum = 0;
                foreach ( CurveItemEditorCurve editorCurve in editorCurves )
                {
                    Rectangle rect = MakeChannelBoxRectangle( channelNum );

                    DrawChannelBox( g, rect, editorCurve.Color, editorCurve.Enabled );
                    ++channelNum;
                }
            }
        }

        private Rectangle MakeChannelBoxRectangle( int channelIndex )
        {
            // The last curve gets slot 0 and sits rightmost; with 3 curves, width 500 and clip
            // right 800, curve 0 is at x 470 and curve 2 at 490, leaving 3 pixels between 7-pixel
            // boxes.
            int rtlIndex = editorCurves.Count - 1 - channelIndex;

            // Clamping to the clip's right edge keeps the boxes inside the visible part when only
            // part of the area is shown.
            int fromX = Math.Min( Size.Width, (int)lastClipRect.Right ) - ( 10 + rtlIndex * 10 );

            int boxSize = 7;

            int topMargin = 2;
            return new Rectangle( fromX, Pos.Y + topMargin, boxSize, boxSize );
        }

        public void Paint( Graphics g, bool loop )
        {
            // The caller's clip is saved here and restored at the end, so drawing outside this
            // band is left as it was.
            Region originalRegion = g.Clip;
            lastClipRect = originalRegion.GetBounds( g );

            // Builds a separate region from the clip data so the intersection does not alter
            // originalRegion, which is restored later.
            Region clipRegion = new Region( g.Clip.GetRegionData() );
            clipRegion.Intersect( new Rectangle( Pos, Size ) );

            g.Clip = clipRegion;

            // Order matters: grid first, curves over it, limit shading over the curves, title bar
            // on top.
            PaintGrid( g );

            foreach ( CurveItemEditorCurve editorCurve in editorCurves )
            {
                editorCurve.Paint( g, loop );
            }

            if (Owner.PropertyMaxValue != null)
            {
                var py = ValueToPixelY(Owner.PropertyMaxValue.Value);

                // Shades from the top of the work area down to the pixel row of the property's
                // maximum.
                Rectangle rect = new Rectangle(this.WorkPos.X, this.WorkPos.Y, this.WorkSize.Width, py - this.WorkPos.Y);
                using (Brush limitBrush = new SolidBrush(Color.FromArgb(96, 100, 100, 100)))
                    g.FillRectangle(limitBrush, rect);
            }
            if (Owner.PropertyMinValue != null)
            {
                var py = ValueToPixelY(Owner.PropertyMinValue.Value);

                // Shades from the property's minimum row down to the bottom of the work area.
                Rectangle rect = new Rectangle(this.WorkPos.X, py, this.WorkSize.Width, this.WorkPos.Y + this.WorkSize.Height - py);
                using (Brush limitBrush = new SolidBrush(Color.FromArgb(96, 100, 100, 100)))
                    g.FillRectangle(limitBrush, rect);
            }
            

            if ( IsTitleBarVisible )
                PaintTitleBar( g );

            g.Clip = originalRegion;
        }

        #endregion

        #region Properties
        public double MaximumDisplayValue
        {
            get { return maxDisplayValue; }
        }

        public double MinimumDisplayValue
        {
            get { return minDisplayValue; }
        }
        #endregion

        #region Events

        public event SimpleDelegate DataChanged
        {
            add    { dataChanged += value; }
            remove { dataChanged -= value; }
        }

        #endregion

        #region Handling input

        /// <summary>
        /// Swallows double-clicks on a channel box without changing state, so the HandleMouseDown
        /// toggle is the only effect there.
        /// </summary>
        internal bool HandleMouseDoubleClick( MouseEventArgs e, Point locationInItem )
        {
            if ( !IsTitleBarVisible )
                return false;

            for ( var c = 0; c < editorCurves.Count; ++c )
            {
                var channelBox = MakeChannelBoxRectangle( c );
                if ( channelBox.Contains( locationInItem ) )
                {
                    return true;
                }
            }
            return false;
        }

        internal bool HandleMouseDown( MouseEventArgs e, Point locationInItem )
        {
            // Channel boxes are painted only with the title bar, so clicks are checked only then.
            if ( !IsTitleBarVisible )
                return false;

            for ( int c = 0; c < editorCurves.Count; ++c )
            {
              var channelBox = MakeChannelBoxRectangle( c );
              if ( channelBox.Contains( locationInItem ) )
               {
                    // Toggle
                    editorCurves[ c ].Enabled = !editorCurves[ c ].Enabled;

                    // Redraw whole sequence editor, as the height of the
                    // item is affected by the curve visibility
                    owner.SeqEditor.Invalidate();

                    return true;
                }
            }
            // Clicks elsewhere on the bar are consumed too, matching HitTest returning null there.
            var titleBarRect = GetTitleBarRectangle();
            if ( titleBarRect.Contains( locationInItem ) )
                return true;
            return false;
        }
        #endregion

        #region Utility

        internal int TimeToLocalPixelX( double t )
        {
            // Both times are floored to client pixels before subtracting, so the item's start is
            // always local x 0.
            return owner.SeqEditor.Time.SecondsToClientPixelXFloor( t ) - owner.SeqEditor.Time.SecondsToClientPixelXFloor( owner.Item.Start );
        }

        internal double LocalPixelXToTime( int x )
        {
            int startPixelX = owner.SeqEditor.Time.SecondsToClientPixelXFloor( owner.Item.Start );
            // Inverse of TimeToLocalPixelX: adds back the item start's pixel before converting to
            // seconds.
            return owner.SeqEditor.Time.ClientPixelXToSeconds( x + startPixelX );
        }

        #endregion

        #region Private
        //--------------------------------------------------------------------------------
        // private
        //--------------------------------------------------------------------------------

        private bool IsTitleBarVisible
        {
            get
            {
                bool titleVisible = !StringUtil.IsNullOrWhiteSpace( title );
                bool channelBoxesVisible = editorCurves.Count > 1;

                // Bands 30 pixels high or less never show the bar; taller ones show it when there
                // is more than one curve, otherwise only when the title is non-blank.
                if ( Size.Height > 30 )
                {
                    if ( !channelBoxesVisible )
                        return titleVisible;
                    else
                        return true;
                }

                return false;
            }
        }
 
        private void PaintVerticalGridLines( Graphics g, Pen pen )
        {
            // Determine level of detail

            double stepSize = 1.0;
            // Doubles from 1 second until lines are at least 40 pixels apart; at 0.1 seconds per
            // pixel this gives 4 seconds, exactly 40 pixels.
            while ( stepSize < owner.SecondsPerPixel * 40 )
                stepSize *= 2.0;

            int steps = owner.SeqEditor.SnapStepsPerSecond;
            // Shrinks a step wider than 60 pixels by the factors of SnapStepsPerSecond, so lines
            // land on snap divisions; at 0.001 seconds per pixel with 30 steps, 1 becomes 0.5,
            // then 0.1, and stops at 3 steps.
            while ( ( stepSize > owner.SecondsPerPixel * 60 ) )
            {
                if ( ( steps % 2 ) == 0 )
                {
                    stepSize /= 2;
                    steps /= 2;
                }
                else if ( ( steps % 5 ) == 0 )
                {
                    stepSize /= 5;
                    steps /= 5;
                }
                else
                {
                    break;
                }
            }

            ITrackItem item = owner.Item;
            var clientRect = g.Clip.GetBounds( g );
            // Lines are drawn only over the part of the item that lies inside the current clip.
            double minTime = Math.Max( item.Start, LocalPixelXToTime( (int)clientRect.Left ) );
            double maxTime = Math.Min( item.Start + item.Length, LocalPixelXToTime( (int)clientRect.Right ) );

            double seconds = minTime;
            // Starts at the next multiple of stepSize after minTime; minTime 2.0 with step 0.5
            // starts at 2.5.
            seconds = Math.Floor( seconds / stepSize ) * stepSize + stepSize;

            while ( seconds < maxTime )
            {
                int x = TimeToLocalPixelX( seconds );

                g.DrawLine( pen, x, WorkPos.Y, x, WorkPos.Y + WorkSize.Height );

                seconds += stepSize;
            }
        }

        private void PaintHorizontalGridLinesAndLabels( Graphics g, Pen pen )
        {
            // Determine level of detail

            // An empty display range has no values to label.
            if ( maxDisplayValue <= minDisplayValue )
                return;

            // A power-of-two step between 20 and 50 pixels; at 0.1 value per pixel it grows to 2,
            // which is 20 pixels.
            double stepSize = 1;
            while ( stepSize < this.ValuePerPixel * 20 )
                stepSize *= 2.0;
            while ( stepSize > this.ValuePerPixel * 50 )
                stepSize /= 2.0;

            using ( Font font = new Font( "Tahoma", 6.75f, FontStyle.Bold ) )
            {
                int textH = font.Height;

                // Counting up from zero keeps the lines on multiples of stepSize; with max 10 and
                // step 2 it stops at 8.
                double value = 0;
                while ( value < maxDisplayValue - stepSize )
                    value += stepSize;

                var clientRect = g.Clip.GetBounds( g );
                int lineLeft = Math.Max( 0, (int)clientRect.Left );
                int lineRight = Math.Min( WorkSize.Width, (int)clientRect.Right );
                // Walks down one step at a time, drawing a line and a label until it passes the
                // minimum display value.
                while ( value >= minDisplayValue )
                {
                    int y = GetPointFor( 0, value ).Y;

                    g.DrawLine( pen, lineLeft, y, lineRight, y );

                    // Labels sit at x 3, centred on the line, with the width then replaced by the
                    // measured text width plus 2.
                    var textRect = new Rectangle( new Point( 3, y - textH / 2 ), new Size( 20, textH ) );
                    textRect.Inflate( 1, 1 );  
                    string t = value.ToString( "F2" );
                    textRect.Width = 2 + (int)Math.Ceiling(g.MeasureString(t, font).Width);
                    NxPaint.DrawString( g, textRect, t, font, NxColors.Gray( 80 ) );

                    value -= stepSize;
                }
            }
        }

        private void PaintGrid( Graphics g )
        {
            using ( Pen pen = new Pen( Color.FromArgb(32,0,0,0)) )
            {
                // Faint dotted pens for the grid; the SmoothingMode set on the Graphics stays in
                // effect for later drawing in Paint.
                pen.DashPattern = new float[] { 1, 1 };
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                PaintVerticalGridLines( g, pen );
                PaintHorizontalGridLinesAndLabels( g, pen );
            }
        }

        private double PixelsPerValue
        {
            get
            {
                // Uses Height - 1 so max and min map to the first and last work rows.
                return ( WorkSize.Height - 1 ) / ( maxDisplayValue - minDisplayValue );
            }
        }

        private double ValuePerPixel
        {
            get
            {
                return 1 / PixelsPerValue;
            }
        }

        private void OnCurveDataChange( object sender, EventArgs e )
        {
            RaiseDataChange();
        }

        private void RaiseDataChange()
        {
            // Raises the area's event with no arguments, whichever curve changed.
            if ( dataChanged != null )
                dataChanged();
        }

        #endregion
    }
}
