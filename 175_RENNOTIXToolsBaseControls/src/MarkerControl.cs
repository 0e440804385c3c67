/*
 * Draws a timeline strip with a top border, vertical ruler ticks spaced by a whole number of
 * frames, and markers as rounded bars, and shows a marker's tooltip while the mouse is over it.
 * Markers live in a MarkerCollection sorted by start second, and painting and hit testing both
 * convert between seconds and pixels through TimeLineBaseControl members. Changing either color
 * invalidates the control so the next paint uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelmeVex;

namespace RENNOTIX.ToolsBase.Controls
{
   public class MarkerControl : TimeLineBaseControl
   {
      [Category("Appearance")]
      [DefaultValue(typeof(System.Drawing.Color), "CornflowerBlue")]
      [System.ComponentModel.Description("The color used for painting the control.")]
      public System.Drawing.Color RulerColor
      {
         get { return _rulerColor; }
         set 
         { 
            _rulerColor = value;
            Invalidate();
         }
      }

      [Category("Markers")]
      [DefaultValue(typeof(System.Drawing.Color), "DarkOliveGreen")]
      [System.ComponentModel.Description("The color used for painting the marker.")]
      public System.Drawing.Color MarkerColor
      {
         get { return _markerColor; }
         set 
         { 
            _markerColor = value;
            Invalidate();
         }
      }

      public MarkerCollection Markers
      {
         get { return _markers; }
      }

      #region Constructor
      public MarkerControl()
         : base()
      {
         // Painting everything in WM_PAINT into a double buffer avoids a separate background erase
         // between frames.
         SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
         InitializeComponent();
      }
      #endregion

      #region drawings
      protected override void OnPaint(PaintEventArgs pe)
      {
         base.OnPaint(pe);
         
         var g = pe.Graphics;
         var oldClip = g.Clip;
         var clientRectangle = new Rectangle(0, 0, this.Width, this.Height);

         g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

         var rulerPen = new Pen(RulerColor);

         // Ruler border
         g.DrawLine(rulerPen, clientRectangle.Left, clientRectangle.Top, clientRectangle.Right, clientRectangle.Top);

         int minPixelsBetweenRulerMarkings = (int)(5f + GraphicsUtil.SafeMeasureString(g, "300000", this.Font).Width);

         rulerPen.Color = RulerColor;
         double pixelsPerSecond = PixelsPerSecond;
         int controlFrameNr;
         double controlTime;

         GetFirstVisibleSecond(out controlTime, out controlFrameNr);

         int n = 1;
         while (n * pixelsPerSecond < minPixelsBetweenRulerMarkings)
         {
            n++;
         }

         // Picks the smallest divisor of the whole frame rate whose spacing is at least 5 pixels.
         // For example, at 25 fps and 1.2 pixels per frame, 1 gives 1.2, so the step climbs to 5,
         // the next divisor, which gives 6 pixels.
         int stepInFrames = 1;
         while (stepInFrames * PixelsPerFrame < 5d)
         {
            while (stepInFrames < (int)FramesPerSecond)
            {
               stepInFrames++;
               if ((int)FramesPerSecond % stepInFrames == 0)
                  break;
            }

            // When no smaller divisor is wide enough, the step stops at one full second of frames.
            if (stepInFrames >= (int)FramesPerSecond)
            {
               stepInFrames = (int)FramesPerSecond;
               break;
            }
         }

         // Rounds the first visible frame down to a multiple of the step and moves one step on, so
         // frame 13 with step 5 becomes 15; the x position advances by the same step in pixels.
         controlFrameNr = controlFrameNr / stepInFrames * stepInFrames + stepInFrames;
         controlTime += PixelsPerFrame * stepInFrames;

         // Continues 20 pixels past the right edge so a tick at the edge is still drawn.
         while (controlTime < (clientRectangle.Right + 20))
         {
            g.DrawLine(rulerPen, (int)Math.Floor(controlTime), (int)clientRectangle.Top, (int)Math.Floor(controlTime), clientRectangle.Bottom);
            controlTime += PixelsPerFrame * stepInFrames;

            controlFrameNr += stepInFrames;
         }

         rulerPen.Dispose();

         // Draw the markers
         foreach (KeyValuePair<float, Marker> pair in _markers)
         {
            Rectangle r = clientRectangle;
            r.X = SecondsToControlPixels(pair.Key);
            // At least 1 pixel wide, so a marker whose end maps to its start pixel still shows.
            r.Width = Math.Max(1, SecondsToControlPixels(pair.Key + pair.Value.LengthInSeconds) - r.X);
            r.Y += 2;
            r.Height -= 4;
            // Markers outside the clip region are skipped without painting.
            if (g.Clip.IsVisible(r))
            {
               // The corner radius is at most half the width and at most 5, so a 4-pixel-wide bar
               // gets radius 2.
               int radius = Math.Min(r.Width / 2, 5);
               NxPaint.FillRoundedRect(g, r, radius, MarkerColor);
            }
         }

         g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
         g.Clip = oldClip;
      }
      #endregion

      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         Invalidate();
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
         
         double seconds = PixelsToControlSeconds(e.X);
         Marker marker = GetMarkerFromSeconds(seconds);
         // A zero length means no marker covers the point, since GetMarkerFromSeconds then returns
         // an empty Marker, so the tooltip is turned off.
         if (marker.LengthInSeconds > 0)
         {
            // For example, 3.456 seconds formats as "3.46", followed by a newline and the marker's
            // text.
            string tooltip = string.Format("{0:.##}\n {1}", seconds, marker.ToolTipText);
            // The tooltip is reset only when its text changes, so mouse moves within the same
            // marker leave it alone.
            if (toolTip1.GetToolTip(this) != tooltip)
            {
               toolTip1.SetToolTip(this, tooltip);
               toolTip1.AutoPopDelay = 50000000;
               toolTip1.Active = true;
            }
         }
         else
         {
             toolTip1.Active = false;
         }
      }

      /// <summary>
      /// Scans in ascending start order with an inclusive range, so where markers overlap the
      /// earliest start wins; no match returns a new Marker with length 0.
      /// </summary>
      protected Marker GetMarkerFromSeconds(double time)
      {
         foreach (KeyValuePair<float, Marker> pair in _markers)
         {
            if (time >= pair.Key && time <= pair.Key + pair.Value.LengthInSeconds)
            {
               return pair.Value;
            }
         }

         return new Marker();
      }

      protected override void Dispose(bool disposing)
      {
         // The container owns toolTip1 and disposes it here.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.SuspendLayout();
         // 
         // MarkerControl
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Name = "MarkerControl";
         this.Size = new System.Drawing.Size(200, 25);
         this.ResumeLayout(false);

      }
      #endregion

      #region Member Variables
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.ToolTip toolTip1;
      #endregion

      #region Member Variables
      private MarkerCollection _markers = new MarkerCollection();
      private System.Drawing.Color _rulerColor = System.Drawing.Color.CornflowerBlue;
      private System.Drawing.Color _markerColor = System.Drawing.Color.DarkOliveGreen;
      #endregion
   }

   public class Marker
   {
      public float MarkerTime = 0.0f;
      public float LengthInSeconds = 0.0f;
      public string ToolTipText = "";

      public Marker()
      {
      }
   }

   /// <summary>
   /// Keyed by start second, so iterating yields markers in ascending time order.
   /// </summary>
   public class MarkerCollection : SortedList<float, Marker>
   {
      public MarkerCollection()
      {
      }

      /// <summary>
      /// Replaces any marker already at the same time instead of throwing, as Add would on a
      /// duplicate key; adding twice at 2.0 keeps only the second.
      /// </summary>
      public Marker AddMarker(float markerTime, float markerLengthInSeconds, string toolTipText)
      {
         var newMarker = new Marker() { 
            MarkerTime = markerTime, 
            LengthInSeconds = markerLengthInSeconds,
            ToolTipText = toolTipText
         };

         if (this.Keys.Contains(markerTime))
         {
            this[markerTime] = newMarker;
         }
         else
         {
            this.Add(markerTime, newMarker);
         }

         return newMarker;
      }
   }

}
