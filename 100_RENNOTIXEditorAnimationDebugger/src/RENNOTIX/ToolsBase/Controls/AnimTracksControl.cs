/*
 * Draws a vertically scrolling set of timeline rows, where each row holds consecutive sessions of
 * one animation node with per-frame weight, time fraction and events. Callers feed samples through
 * AddAnimNodeData. It extends the active session for the same packed parent/node key and resource,
 * or it starts a session on a free or new row. FreeUnusedTracks and ClipToPlayRange release rows
 * and trim old data. Tracks and ActiveSessions are shared between these data methods, painting and
 * tooltip hit testing. Millisecond frame times become pixels through the base class's seconds
 * mapping, a middle-button drag scrolls, and hovering lists the events of the frame under the
 * pointer.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
  public class AnimTracksControl : TimeLineBaseControl
  {
    /// <summary>
    /// Rows repeat every 22 pixels (20 tall plus 2 spacing); painting, tooltip hit testing and
    /// scroll clamping all rely on this pitch.
    /// </summary>
    private const int TrackHeight     = 20;
    private const int TrackSpacing    = 2;
    private const int TextMargin      = 5;

    /// <summary>
    /// Scroll offset in pixels from the top of the first row, kept by ClampVerticalPosition between
    /// 0 and total row height minus control height.
    /// </summary>
    private int VerticalPosition;
    /// <summary>
    /// Set while the middle button is held; DragPoint stores the last pointer position so each move
    /// scrolls by the delta since the previous one.
    /// </summary>
    private bool Drag;
    private Point DragPoint;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolTip toolTip1;

    #region Time conversion
    /// <summary>
    /// Converts a time in milliseconds into the horizontal pixel position in the control.
    /// </summary>
    private int MilliSecToControlPixels(uint timeInMilliSec)
    {
      // Dividing by 1000.0 keeps the fraction, e.g. 1500 ms becomes 1.5 s before the base class
      // maps it to pixels.
      return SecondsToControlPixels(timeInMilliSec / 1000.0);
    }

    /// <summary>
    /// Converts a horizontal pixel position in the control into a time in milliseconds.
    /// </summary>
    private uint PixelsToMilliSec(int timeInPixels)
    {
      // The cast truncates toward zero, e.g. 1.2349 s gives 1234 ms.
      return (uint)(PixelsToControlSeconds(timeInPixels) * 1000.0);
    }
    #endregion

    #region Public properties
    private bool _showResourceNames;
    /// <summary>
    /// Like the other display switches, the setter repaints only when the value actually changes.
    /// </summary>
    public bool ShowResourceNames
    {
      get { return _showResourceNames; }
      set
      {
        if (_showResourceNames != value)
        {
          _showResourceNames = value;
          Invalidate();
        }
      }
    }

    private bool _showTimeFraction;
    public bool ShowTimeFraction
    {
      get { return _showTimeFraction; }
      set
      {
        if (_showTimeFraction != value)
        {
          _showTimeFraction = value;
          Invalidate();
        }
      }
    }

    private bool _showEvents;
    public bool ShowEvents
    {
      get { return _showEvents; }
      set
      {
        if (_showEvents != value)
        {
          _showEvents = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Defaults to true, so sessions whose every frame has weight zero are drawn and hoverable
    /// until this is turned off.
    /// </summary>
    private bool _showZeroWeightSessions = true;
    public bool ShowZeroWeightSessions
    {
      get { return _showZeroWeightSessions; }
      set
      {
        if (_showZeroWeightSessions != value)
        {
          _showZeroWeightSessions = value;
          Invalidate();
        }
      }
    }

    private bool _showCursor;
    public bool ShowCursor
    {
      get { return _showCursor; }
      set
      {
        if (_showCursor != value)
        {
          _showCursor = value;
          Invalidate();
        }
      }
    }

    private double _cursorPosition;
    /// <summary>
    /// Cursor time in seconds; painting multiplies it by 1000 to look up sessions in milliseconds.
    /// </summary>
    public double CursorPosition
    {
      get { return _cursorPosition; }
      set
      {
        if (_cursorPosition != value)
        {
          _cursorPosition = value;
          Invalidate();
        }
      }
    }
    #endregion

    #region Data
    /// <summary>
    /// Row index equals list index; a row marked Free is reused for a new node but keeps its older
    /// sessions. ActiveSessions maps the CreateSessionID key to the session still being extended.
    /// </summary>
    private List<Track> Tracks = new List<Track>();
    private Dictionary<ulong, AnimNodeSession> ActiveSessions = new Dictionary<ulong, AnimNodeSession>();
    #endregion

    #region Colors
    private Color rulerColor    = Color.FromArgb(  8, Color.DarkOliveGreen);
    private Color cursorColor   = Color.FromArgb(128, Color.Orange);
    private Color trackColor    = Color.FromArgb(160, 196, 196, 196);
    private Color sessionColor  = Color.FromArgb(255, 196, 196, 196);
    private Color frameColor    = Color.FromArgb( 64,  64, 255);
    private Color fractionColor = Color.FromArgb(160, 128, 64, 0);
    private Color fontColor     = Color.FromArgb(196, Color.Black);
    private Color infoColor     = Color.FromArgb(220, Color.White);
    private Color eventColor    = Color.FromArgb(180, 128, 255, 255);
    #endregion

    public AnimTracksControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Does not call Invalidate, so the caller must trigger a repaint.
    /// </summary>
    public void Clear()
    {
      Tracks.Clear();
      ActiveSessions.Clear();
      VerticalPosition = 0;
    }

    #region Handle color blending

    private static Color MultiplyColor(Color c, float m)
    {
      // Scales RGB with a 255 cap and keeps alpha, e.g. 196 * 1.05 = 205.8 truncates to 205.
      return Color.FromArgb(c.A, Math.Min((int)(c.R * m), 255), Math.Min((int)(c.G * m), 255), Math.Min((int)(c.B * m), 255));
    }

    /// <summary>
    /// Builds a top-to-bottom gradient over a 1-pixel-wide band at y of height h; prc and mul must
    /// have equal length, with each stop being col scaled by the matching factor. The caller owns
    /// and disposes the brush.
    /// </summary>
    private static LinearGradientBrush GradientBrush(Color col, float[] prc, float[] mul, int y, int h)
    {
      LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, y, 1, h), Color.Black, Color.White, 90f, false);
      ColorBlend cb = new ColorBlend(prc.Length);
      cb.Positions = prc;
      cb.Colors = new Color[prc.Length];
      for (int i = 0; i < prc.Length; i++)
      {
        cb.Colors[i] = MultiplyColor(col, mul[i]);
      }
      brush.InterpolationColors = cb;
      return brush;
    }

    public static Color BlendColor(Color c1, Color c2, double amount)
    {
      // Linear interpolation per channel: amount 0 gives c1, 1 gives c2, and 0.5 between 196 and
      // 64 gives 130. Painting passes a frame's NodeWeight as amount.
      byte a = (byte)((double)c1.A * (1.0 - amount) + (double)c2.A * amount);
      byte r = (byte)((double)c1.R * (1.0 - amount) + (double)c2.R * amount);
      byte g = (byte)((double)c1.G * (1.0 - amount) + (double)c2.G * amount);
      byte b = (byte)((double)c1.B * (1.0 - amount) + (double)c2.B * amount);
      return Color.FromArgb((int)a, (int)r, (int)g, (int)b);
    }
    #endregion

    protected override void OnPaint(PaintEventArgs pe)
    {
      base.OnPaint(pe);

      Graphics g = pe.Graphics;
      g.SmoothingMode = SmoothingMode.None;
      Rectangle r = new Rectangle(0, 0, Width, Height);

      // Draw vertical lines
      int timeFactorMS = 1;
      // Chooses the spacing between ruler lines in frames: the smallest divisor of FramesPerSecond
      // that puts lines at least 5 pixels apart, capped at FramesPerSecond. At 30 fps and 1.5
      // pixels per frame, steps 1, 2 and 3 give 1.5, 3 and 4.5 pixels; 4 is skipped as a
      // non-divisor; 5 gives 7.5, so the step is 5.
      while ((timeFactorMS * PixelsPerFrame) < 5)
      {
        do
        {
          if (timeFactorMS >= (int)FramesPerSecond)
            break;
          timeFactorMS++;
        }
        while (((int)FramesPerSecond % timeFactorMS) != 0);

        if (timeFactorMS >= (int)FramesPerSecond)
        {
          timeFactorMS = (int)FramesPerSecond;
          break;
        }
      }

      double posX;
      int framesPerSec;

      // The first line is drawn one step after the base class's starting position. framesPerSec is
      // rounded down to a multiple of the step and advanced by one step, e.g. 12 with step 5
      // becomes 15.
      GetFirstVisibleSecond(out posX, out framesPerSec);
      framesPerSec = (framesPerSec / timeFactorMS) * timeFactorMS + timeFactorMS;
      posX += PixelsPerFrame * timeFactorMS;

      using (Pen pen = new Pen(rulerColor))
      {
        g.DrawLine(pen, r.Left, r.Top, r.Right, r.Top);

        // Lines continue TrackHeight pixels past the right edge.
        while (posX < r.Right + TrackHeight)
        {
          g.DrawLine(pen, (int)Math.Floor(posX), r.Top, (int)Math.Floor(posX), r.Bottom);
          posX      += (PixelsPerFrame * timeFactorMS);
          framesPerSec += timeFactorMS;
        }
      }

      int h = Height;

      // Only rows overlapping the view are painted. With VerticalPosition 30, drawing starts at
      // row 1 with yPos -8, so that row is partly above the top; lastTrack is capped at the last
      // existing row.
      int scanLineHeight  = TrackHeight + TrackSpacing;
      int currentTrack    = VerticalPosition / scanLineHeight;
      int yPos            = currentTrack * scanLineHeight - VerticalPosition;
      int lastTrack       = Math.Min((VerticalPosition + h) / scanLineHeight, Tracks.Count - 1);

      // These drawing objects are created once per paint and shared by every row; the stacked
      // using statements all scope the row loop. The scaled font is used only for its height in
      // the cursor label.
      using (Brush cursorBrush = new SolidBrush(infoColor))
      using (Pen cursorPen = new Pen(MultiplyColor(infoColor, 0.8f)))
      using (Pen eventPen = new Pen(eventColor))
      using (Brush fontBrush = new SolidBrush(fontColor))
      using (Font font = new Font(this.Font.FontFamily, this.Font.Size * 0.7f))
      using (Pen fractionPen = new Pen(fractionColor))
      while (currentTrack <= lastTrack)
      {
        int top = yPos + 1;
        int bottom = top + TrackHeight;

        using (LinearGradientBrush brush = GradientBrush(trackColor, new float[] { 0.0f, 0.2f, 0.8f, 1.0f }, new float[] { 1.0f, 1.05f, 1.05f, 1.0f }, yPos + 1, TrackHeight))
        {
          g.FillRectangle(brush, 0, top, Width, TrackHeight);
        }

        // Relies on sessions being stored in ascending time: sessions ending left of the view are
        // skipped, and the first one starting past the right edge ends the loop.
        foreach (AnimNodeSession session in Tracks[currentTrack].AnimNodeSessions)
        {
          int sessionEnd = MilliSecToControlPixels(session.End);
          if (sessionEnd < 0)
            continue;
          // FrameData[0] exists because every new session receives a frame in the same
          // AddAnimNodeData call.
          int sessionStart = MilliSecToControlPixels(session.FrameData[0].FrameTime);
          if (sessionStart > Width)
            break;
          if (!ShowZeroWeightSessions && session.IsZeroWeight)
            continue;

          using (LinearGradientBrush brush = GradientBrush(sessionColor, new float[] { 0.0f, 0.5f, 1.0f }, new float[] { 0.9f, 1.2f, 0.9f }, yPos + 1, TrackHeight))
          {
            g.FillRectangle(brush, sessionStart, top, sessionEnd - sessionStart, TrackHeight);
          }

          // Each frame spans to the next frame's time, and the last spans to session.End. Its tint
          // moves from the session color at weight 0 to the frame color at weight 1.
          for (int i = 0; i < session.FrameData.Count; i++)
          {
            int frameTime = MilliSecToControlPixels(session.FrameData[i].FrameTime);
            int frameEnd;
            if (i < session.FrameData.Count - 1)
              frameEnd = MilliSecToControlPixels(session.FrameData[i + 1].FrameTime);
            else
              frameEnd = MilliSecToControlPixels(session.End);
            using (Brush brush = new SolidBrush(Color.FromArgb(128, BlendColor(sessionColor, frameColor, session.FrameData[i].NodeWeight))))
            {
              g.FillRectangle(brush, frameTime, top, frameEnd - frameTime, TrackHeight);
            }
            if (ShowEvents && session.FrameData[i].Events.Count > 0)
            {
              // The event marker is a vertical line at the middle of the frame's span.
              int w2 = frameTime + ((frameEnd - frameTime) / 2);
              g.DrawLine(eventPen, w2, top, w2, bottom);
            }
            if (ShowTimeFraction)
            {
              // Fraction 0 sits at the row bottom and 1 at its top, e.g. 0.25 draws at top + 15.
              int y = top + (int)((1.0 - session.FrameData[i].NodeTimeFraction) * (double)TrackHeight);
              g.DrawLine(fractionPen, frameTime, y, frameEnd, y);
            }
          }

          // Labels only sessions wider than 10 pixels. x starts 5 pixels inside the visible start
          // but is pulled left so the text ends 5 pixels before the session end or control edge.
          // The temporary clip keeps the text inside the session, and the previous clip is
          // restored afterwards.
          if (sessionEnd - sessionStart > 10)
          {
            string str = ShowResourceNames ? session.AnimStr : session.NodeStr;
            SizeF size = g.MeasureString(str, this.Font);
            int x = Math.Max(0, sessionStart) + TextMargin;
            x = Math.Min(x, Math.Min(sessionEnd, Width) - (int)size.Width - TextMargin);
            int y = top + (TrackHeight - (int)size.Height) / 2;
            Region tmpClip = g.Clip;
            g.Clip = new Region(new Rectangle(sessionStart + TextMargin, y, sessionEnd - sessionStart - TextMargin*2, (int)size.Height));
            g.DrawString(str, this.Font, fontBrush, x, y);
            g.Clip = tmpClip;
          }
        }

        // Shows a value box at the row's right edge for the frame at the cursor: the last frame at
        // or before the cursor time within the session that covers it. The box is 95 pixels wide
        // with the fraction shown and 55 without.
        if (ShowCursor)
        {
          uint time = (uint)(CursorPosition * 1000);
          AnimNodeSession session = Tracks[currentTrack].FindSession(time);
          if (session != null)
          {
            if (ShowZeroWeightSessions || !session.IsZeroWeight)
            {
              AnimNodeFrameData data = session.FindFrame(time);
              if (data != null)
              {
                int width  = ShowTimeFraction ? 95 : 55;
                string str = ShowTimeFraction ? string.Format("W:{0:F3}  F:{1:F3}", data.NodeWeight, data.NodeTimeFraction)
                                              : string.Format("W:{0:F3}", data.NodeWeight);
                g.FillRectangle(cursorBrush, Width - width, top, width, TrackHeight);
                g.DrawRectangle(cursorPen, Width - width, top, width, TrackHeight);
                int x = Width - width + TextMargin;
                int y = yPos + (22 - font.Height) / 2;
                g.DrawString(str, this.Font, fontBrush, x, y);
              }
            }
          }
        }
        
        currentTrack++;
        yPos += scanLineHeight;
      }

      // Drawn after all rows so the cursor line sits on top of them.
      if (ShowCursor)
      {
        using (Pen pen = new Pen(cursorColor, 2.0f))
        {
          int x = SecondsToControlPixels(CursorPosition);
          g.DrawLine(pen, x, 0, x, Height);
        }
      }

      g.SmoothingMode = SmoothingMode.None;
    }

    #region Event overrides

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // Moving the pointer down lowers VerticalPosition, so the content follows the pointer;
      // clamping stops scrolling past either end.
      if (Drag)
      {
        int yMove = e.Location.Y - DragPoint.Y;
        VerticalPosition -= yMove;
        ClampVerticalPosition();
        DragPoint = e.Location;
        Invalidate();
        return;
      }

      // The tooltip is reset only when its text changes, and it is emptied and deactivated when
      // nothing with events is under the pointer.
      string str = GetToolTipText(e.X, e.Y);
      if (str != null)
      {
        if (toolTip1.GetToolTip(this) != str)
        {
          toolTip1.SetToolTip(this, str);
          toolTip1.Active = true;
        }
      }
      else if (toolTip1.GetToolTip(this) != "")
      {
        toolTip1.SetToolTip(this, "");
        toolTip1.Active = false;
      }
    }

    /// <summary>
    /// Maps the pointer to a row in content coordinates and rejects the spacing gap. Content y 43
    /// lands in row 1, which spans 23 to 43, and is accepted; y 44 maps to row 2, whose top is 45,
    /// so it is rejected. Events are listed one per line as "text (id)".
    /// </summary>
    private string GetToolTipText(int x, int y)
    {
      if (!ShowEvents)
        return null;

      int yPix = VerticalPosition + y;

      int scanLineHeight = TrackHeight + TrackSpacing;
      int track = yPix / scanLineHeight;
      if (track >= Tracks.Count)
        return null;

      int yPos = track * scanLineHeight + 1;

      if (yPos > yPix || yPos + TrackHeight < yPix)
        return null;

      uint ms = PixelsToMilliSec(x);

      AnimNodeSession session = Tracks[track].FindSession(ms);
      if (session == null)
        return null;

      if (!ShowZeroWeightSessions && session.IsZeroWeight)
        return null;

      AnimNodeFrameData frameData = session.FindFrame(ms);

      StringBuilder sb = new StringBuilder();
      foreach (var e in frameData.Events)
      {
        sb.Append(string.Format("{0} ({1})\n", e.Item2, e.Item1));
      }

      if (sb.Length > 0)
        return sb.ToString();
      return null;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // Only the middle button starts a scroll drag.
      if (e.Button == MouseButtons.Middle)
      {
        Drag = true;
        DragPoint = e.Location;
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button == MouseButtons.Middle)
        Drag = false;
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      ClampVerticalPosition();
      Invalidate();
    }

    private void ClampVerticalPosition()
    {
      int TrackHeightWithSpacing = TrackHeight + TrackSpacing;
      // The upper bound is applied first, so when all rows fit, the negative bound is lifted to 0:
      // three rows (66 px) in a 200 px control give min(v, -134), then 0.
      VerticalPosition = Math.Min(VerticalPosition, TrackHeightWithSpacing * Tracks.Count - Height);
      VerticalPosition = Math.Max(VerticalPosition, 0);
    }

    #endregion

    /// <summary>
    /// Every in-use row whose newest session ended before frameTime is marked free. That session's
    /// key is also dropped, so later data for the same node starts a new session, possibly on a
    /// reused row.
    /// </summary>
    public void FreeUnusedTracks(uint frameTime)
    {
      // Free tracks whose last session ended before frameTime
      foreach (var track in Tracks)
      {
        if (!track.Free)
        {
          AnimNodeSession session = track.AnimNodeSessions[track.AnimNodeSessions.Count - 1];

          if (session.End < frameTime)
          {
            track.Free = true;
            ActiveSessions.Remove(session.ID);
          }
        }
      }
    }

    public void AddAnimNodeData(uint frameTime, uint frameTimeEnd, int parentChildNetworkNodeID, int nodeID, string nodeName, RuntimeResourceID resID, double nodeTimeFraction, double nodeWeight, List<Tuple<ushort, string>> events)
    {
      AnimNodeSession session;
      // A new session starts when the key has no active session or when the node now plays a
      // different resource.
      if (!ActiveSessions.TryGetValue(CreateSessionID(parentChildNetworkNodeID, nodeID), out session) || session.AnimResID != resID)
      {
        Track track = null;
        // With no active session, the first free row is taken or a row is appended. When only the
        // resource changed, the session continues on the row whose newest session is the old one,
        // and the old key entry is removed.
        if (session == null)
        {
          track = Tracks.FirstOrDefault(t => t.Free);
          if (track == null)
          {
            track = new Track();
            Tracks.Add(track);
          }
          track.Free = false;
        }
        else
        {
          track = Tracks.First(t => !t.Free && t.AnimNodeSessions.Last() == session);
          ActiveSessions.Remove(session.ID);
        }

        // The label is the resource's source ID text with each listed prefix stripped in order,
        // ignoring case; a later prefix is removed only if it follows the earlier ones.
        var resource = Singleton<RENNOTIX.Editor.AnimationDebugger.Model.AnimationResourceDictionary>.Instance[resID];
        var str = resource.SourceResourceID.ToString();
        var prefixes = new string[] { @"Assembly:/", @"Animations/", @"Hitman01/" };
        foreach (var prefix in prefixes)
          if (str.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            str = str.Substring(prefix.Length);
        
        session = new AnimNodeSession();
        session.ParentChildNetworkNodeID  = parentChildNetworkNodeID;
        session.NodeID                    = nodeID;
        session.NodeStr                   = nodeName;
        session.AnimStr                   = str;
        session.AnimResID                 = resID;
        track.AnimNodeSessions.Add(session);

        // The key is absent at this point in both branches, so Add does not meet a duplicate.
        ActiveSessions.Add(session.ID, session);
      }

      // Each call appends one frame and moves session End to frameTimeEnd, so sessions grow as
      // samples arrive.
      AnimNodeFrameData frameData   = new AnimNodeFrameData();
      frameData.FrameTime           = frameTime;
      frameData.NodeTimeFraction    = nodeTimeFraction;
      frameData.NodeWeight          = nodeWeight;
      frameData.Events              = events;

      session.FrameData.Add(frameData);
      session.End = frameTimeEnd;
    }

    /// <summary>
    /// On each row, sessions ending before playRangeLeft are removed from the oldest on. The first
    /// session that reaches it loses leading frames whose successor still starts before
    /// playRangeLeft, so the frame covering playRangeLeft becomes first. Frames at 100, 200 and 300
    /// with a left edge of 250 keep 200 and 300.
    /// </summary>
    public void ClipToPlayRange(uint playRangeLeft)
    {
      // Clip all remaining tracks to playRangeLeft
      foreach (var track in Tracks)
      {
        while (track.AnimNodeSessions.Count > 0)
        {
          AnimNodeSession session = track.AnimNodeSessions[0];
          if (session.End >= playRangeLeft)
          {
            while (session.FrameData.Count > 1)
            {
              // Remove frames, except the last
              if (session.FrameData[1].FrameTime >= playRangeLeft)
                break;
              session.FrameData.RemoveAt(0);
            }
            break;
          }

          // Remove session, and if there are no remaining sessions, free track
          track.AnimNodeSessions.RemoveAt(0);
          // A row that loses its last session is freed and its key dropped.
          if (track.AnimNodeSessions.Count == 0 && !track.Free)
          {
            ActiveSessions.Remove(session.ID);
            track.Free = true;
          }
        }
      }
    }

    /// <summary>
    /// One display row; Free means it can take a new node, and sessions are kept in append order.
    /// </summary>
    private class Track
    {
      public bool Free = true;
      public List<AnimNodeSession> AnimNodeSessions = new List<AnimNodeSession>();

      /// <summary>
      /// Returns the first session with Start &lt;= time &lt; End, with End treated as exclusive,
      /// and stops at the first session starting after time.
      /// </summary>
      public AnimNodeSession FindSession(uint time)
      {
        foreach (var session in AnimNodeSessions)
        {
          if (session.Start > time)
            break;
          if (session.End > time)
            return session;
        }
        return null;
      }

      public AnimNodeFrameData FindFrame(uint time)
      {
        AnimNodeSession session = FindSession(time);
        if (session != null)
          return session.FindFrame(time);
        return null;
      }
    }

    private class AnimNodeSession
    {
      public int            NodeID;
      public int            ParentChildNetworkNodeID;
      public string         NodeStr;
      public string         AnimStr;
      public RuntimeResourceID AnimResID;
      public List<AnimNodeFrameData> FrameData = new List<AnimNodeFrameData>();
      public uint           End;

      /// <summary>
      /// Same packed key that ActiveSessions uses.
      /// </summary>
      public ulong ID { get { return CreateSessionID(ParentChildNetworkNodeID, NodeID); } }

      /// <summary>
      /// Requires at least one frame.
      /// </summary>
      public uint Start { get { return FrameData[0].FrameTime; } }

      /// <summary>
      /// True when no frame has a weight above zero, which includes an empty frame list.
      /// </summary>
      public bool IsZeroWeight
      {
        get
        {
          foreach (var frameData in FrameData)
          {
            if (frameData.NodeWeight > 0.0)
              return false;
          }
          return true;
        }
      }

      /// <summary>
      /// Returns the last frame with FrameTime &lt;= time, or null when time precedes the first
      /// frame.
      /// </summary>
      public AnimNodeFrameData FindFrame(uint time)
      {
        AnimNodeFrameData data = null;
        foreach (AnimNodeFrameData d in FrameData)
        {
          if (d.FrameTime > time)
            break;
          data = d;
        }
        return data;
      }

    }

    private class AnimNodeFrameData
    {
      public uint FrameTime;
      public double NodeTimeFraction;
      public double NodeWeight;
      /// <summary>
      /// Item1 is shown in parentheses after the Item2 text in tooltips.
      /// </summary>
      public List<Tuple<ushort, string>> Events = new List<Tuple<ushort, string>>();
    }

    private static ulong CreateSessionID(int parentChildNetworkNodeID, int nodeID)
    {
      // The parent goes in the high 32 bits and the node in the low 32, e.g. (1, 2) gives
      // 0x0000000100000002; casting nodeID through uint keeps negative IDs in the low half.
      return ((ulong)parentChildNetworkNodeID << 32) | (uint)nodeID;
    }

    /// <summary>
    /// InitialDelay 0 shows the tooltip immediately, and the large AutoPopDelay keeps it visible
    /// while the pointer stays still.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.toolTip1.AutoPopDelay = 50000000;
      this.toolTip1.InitialDelay = 0;
      this.SuspendLayout();
      this.Name = "AnimTracksControl";
      this.ResumeLayout(false);

    }
  }
}
