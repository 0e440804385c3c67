namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
  using RENNOTIX.Tools.Base;
  using RENNOTIX.Tools.G2Utility;
  using RENNOTIX.Tools.G2Utility.CurveModel;
  using RENNOTIX.Tools.SequenceEditorControl;
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Linq;

  /// <summary>
  ///  A curve embedded in a section
  /// </summary>
  internal sealed class CurveItemEditorCurve
  {
    #region Private

    /// <summary>
    /// Edge length in pixels of every handle square; half of it (integer 2) centres a square on its
    /// point.
    /// </summary>
    private const int HandleSize = 5;

    #endregion // Private

    #region Fields

    /// <summary>
    /// Key times are relative to the item, running from 0 at the item start to 1 at its end.
    /// </summary>
    private Curve curve;

    private CurveItemEditorArea owner;

    /// <summary>
    /// Position handle i stands for curve key i, so this list must be rebuilt whenever keys are
    /// added, removed or reordered.
    /// </summary>
    private List<CurveItemPositionHandle> positionHandles = new List<CurveItemPositionHandle>();
    private List<CurveItemVelocityHandle> velocityHandles = new List<CurveItemVelocityHandle>();

    /// <summary>
    /// Selections hold handle objects, so they lose meaning once CreateHandles replaces the handles
    /// and are cleared there.
    /// </summary>
    private Set<CurveItemPositionHandle> positionHandleSelection = new Set<CurveItemPositionHandle>();
    private Set<CurveItemVelocityHandle> velocityHandleSelection = new Set<CurveItemVelocityHandle>();
    private CurveItemPositionHandle mouseOverPositionHandle;
    private CurveItemVelocityHandle mouseOverVelocityHandle;

    #endregion // Fields

    /// <summary>
    /// Initializes a new instance of the CurveItemEditorCurve class.
    /// </summary>
    /// <remarks>
    /// <para>When curve is set the curve must fit the item starting at zero and ending at one.</para>
    /// </remarks>
    public CurveItemEditorCurve(Curve curve, Color color)
    {
      // Setting the curve rebuilds handles; while owner is still null this leaves both handle
      // lists empty.
      this.Curve = curve;
      this.Color = color;
      this.Enabled = true;
    }

    /// <summary>
    /// Gets or sets the owner of the item editor curve.
    /// </summary>
    public CurveItemEditorArea Owner
    {
      get
      {
        return this.owner;
      }
      set
      {
        this.owner = value;
        // Handles need the owner's editor, so they can only be built once an owner is set.
        CreateHandles();
      }
    }

    /// <summary>
    /// Gets or sets the curve associated with the editor curve.
    /// </summary>
    public Curve Curve
    {
      get
      {
        return this.curve;
      }
      set
      {
        this.curve = value;
        G2Debug.Assert(this.curve.StartTime == 0.0);
        G2Debug.Assert(this.curve.Length == 1.0);
        CreateHandles();
      }
    }

    #region ITrackItemHandleProvider

    /// <summary>
    /// Select control points that intersects with a rectangle.
    /// </summary>
    /// <param name="selectionRect">The rectangle used when testing for intersection.</param>
    public IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect)
    {
      // Iterates keys rather than handles, so it relies on positionHandles having one entry per
      // key.
      for (int index = 0; index < this.curve.Count; index++)
      {
        var handleRect = this.GetPositionHandleRect(index);

        if (handleRect.IntersectsWith(selectionRect))
        {
          var handle = this.positionHandles[index];
          yield return handle;
        }
      }

    }

    /// <summary>
    /// Select a handle
    /// </summary>
    /// <param name="handle">The handle to select.</param>
    public void Select(ITrackItemHandle handle)
    {
      if (handle is CurveItemPositionHandle)
      {
        var curveHandle = handle as CurveItemPositionHandle;
        if (this.positionHandles.Contains(curveHandle) == true &&
          this.positionHandleSelection.Contains(curveHandle) == false)
        {
          this.positionHandleSelection.Add(curveHandle);
        }
      }
      else if (handle is CurveItemVelocityHandle)
      {
        var curveHandle = handle as CurveItemVelocityHandle;
        if (this.velocityHandles.Contains(curveHandle) == true &&
          this.velocityHandleSelection.Contains(curveHandle) == false)
        {
          this.velocityHandleSelection.Add(curveHandle);
        }
      }
    }

    /// <summary>
    /// Unselect a handle
    /// </summary>
    /// <param name="handle">The handle to unselect.</param>
    public void Unselect(ITrackItemHandle handle)
    {
      if (handle is CurveItemPositionHandle)
      {
        var curveHandle = handle as CurveItemPositionHandle;
        if (this.positionHandleSelection.Contains(curveHandle))
        {
          this.positionHandleSelection.Remove(curveHandle);
          // Nothing else is checked once the handle is found and removed.
          return;
        }
      }
      else if (handle is CurveItemVelocityHandle)
      {
        var curveHandle = handle as CurveItemVelocityHandle;
        if (this.velocityHandleSelection.Contains(curveHandle))
        {
          this.velocityHandleSelection.Remove(curveHandle);
        }
      }
    }

    #endregion // ITrackItemHandleProvider

    /// <summary>
    /// Add control point to the curve.
    /// </summary>
    /// <param name="relativeTime">The time for the new control point.</param>
    public ITrackItemHandle AddControlPoint(double relativeTime)
    {
      var index = this.curve.AddKey(relativeTime);
      this.CreateHandles();
      // AddKey returns the new key's index; handles are rebuilt first so that index points at the
      // new handle.
      return this.positionHandles[index];
    }

    /// <summary>
    /// Add control point to the curve.
    /// </summary>
    /// <param name="relativeTime">The time for the new control point.</param>
    /// <param name="value">The value for the new control point.</param>
    public ITrackItemHandle AddControlPoint(double relativeTime, double value)
    {
      var index = this.curve.AddKey(relativeTime, value);
      // Places the two slope points 0.05 of the item length either side of the key at the same
      // value, giving a flat tangent. With the key at 0.5 and value 3 they land at (0.45, 3) and
      // (0.55, 3).
      this.curve[index].MoveControlPoint(0, new CurvePosition(relativeTime - 0.05, value));
      this.curve[index].MoveControlPoint(1, new CurvePosition(relativeTime + 0.05, value));
      this.CreateHandles();
      return this.positionHandles[index];
    }

    /// <summary>
    /// Return control point index for a handle
    /// </summary>
    /// <param name="handle">The position handle.</param>
    /// <returns>The index of the handle or -1 if not of this curve.</returns>
    public int GetPositionHandleIndex(ITrackItemHandle handle)
    {
      if (handle is CurveItemPositionHandle)
      {
        return this.positionHandles.IndexOf(handle as CurveItemPositionHandle);
      }

      return -1;
    }

    /// <summary>
    /// Gets position handle by index positions.
    /// </summary>
    /// <param name="index">The index position to get the handle for.</param>
    /// <returns>The handle at the index position.</returns>
    public CurveItemPositionHandle GetPositionHandle(int index)
    {
      return this.positionHandles[index];
    }

    /// <summary>
    /// Gets a enumerator for enumerate over all position handles.
    /// </summary>
    /// <returns>An IEnumerator.</returns>
    public IEnumerable<ITrackItemHandle> GetPositionHandles()
    {
      foreach (var handle in this.positionHandles)
      {
        yield return handle;
      }
    }

    /// <summary>
    /// Delete position handles.
    /// </summary>
    /// <param name="handles">An enumerator with all handles to delete.</param>
    public void DeletePositionHandles(IEnumerable<ITrackItemHandle> handles)
    {
      // Keys are collected before any removal, because removing a key shifts the indices of the
      // keys after it.
      var keys = new List<CurveKey>();
      foreach (var handle in handles)
      {
        var index = this.GetPositionHandleIndex(handle);
        if (index > -1)
        {
          keys.Add(curve[index]);
        }
      }

      // With no matching handles the curve, the handles, the selection and listeners are all left
      // untouched.
      if (keys.Count > 0)
      {
        foreach (var key in keys)
        {
          curve.RemoveKey(key);
        }

        CreateHandles();
        this.RaiseDataChanged();
      }
    }

    /// <summary>
    /// Tests if the item space position intersecs with this.Item.
    /// </summary>
    /// <param name="itemSpacePos">An item space position in milliseconds.</param>
    /// <returns>An intersection point.</returns>
    public ITrackItemHandle HitTest(Point itemSpacePos)
    {
      ITrackItemHandle result = null;

      // Velocity handles are tested first; position handles are tested afterwards, and
      // GetClosestHandle picks the nearer of the previous result and each new hit.
      foreach (var velocityHandle in this.velocityHandles)
      {
        var rect = this.GetVelocityHandleRect(velocityHandle.Location);
        // Grows the 5 pixel square by 7 on each side to a 19 pixel target, so a handle is easy to
        // hit.
        rect.Inflate(7, 7);
        if (rect.Contains(itemSpacePos))
        {
          result = ItemEditorUtils.GetClosestHandle(result, velocityHandle, itemSpacePos);
        }
      }

      for (int i = 0; i < this.curve.Count; i++)
      {
        var rect = this.GetPositionHandleRect(i);
        rect.Inflate(7, 7);
        if (rect.Contains(itemSpacePos))
        {
          result = ItemEditorUtils.GetClosestHandle(result, this.positionHandles[i], itemSpacePos);
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the position for a control point.
    /// </summary>
    /// <param name="index">The control point index to look for.</param>
    /// <returns>A point position.</returns>
    public Point GetControlPointPosition(int index)
    {
      var keyframe = this.curve[index];
      return this.owner.GetPointFor(keyframe.Time, keyframe.Value);
    }

    /// <summary>
    /// Occurs when the data has been updated.
    /// </summary>
    public event System.EventHandler DataChanged
    {
      add
      {
        this.dataChanged += value;
      }
      remove
      {
        this.dataChanged -= value;
      }
    }

    /// <summary>
    /// Sets the mouse over velocity handle.
    /// </summary>
    /// <param name="handle">The velocity handle to set as current.</param>
    public void SetMouseOverVelocityHandle(CurveItemVelocityHandle handle)
    {
      if (this.mouseOverVelocityHandle != handle)
      {
        this.mouseOverVelocityHandle = handle;
        // Only one handle, of either kind, is highlighted at a time.
        this.mouseOverPositionHandle = null;
        this.owner.Owner.Invalidate();
      }
    }

    /// <summary>
    /// Sets the mouse over position handle.
    /// </summary>
    /// <param name="handle">The position handle to set as current.</param>
    public void SetMouseOverPositionHandle(CurveItemPositionHandle handle)
    {
      if (this.mouseOverPositionHandle != handle)
      {
        this.mouseOverVelocityHandle = null;
        this.mouseOverPositionHandle = handle;
        this.owner.Owner.Invalidate();
      }
    }

    /// <summary>
    /// Draws the curve.
    /// </summary>
    /// <param name="g">The Graphics to paint with.</param>
    /// <param name="loop">True if looping control points should be drawn, else false.</param>
    public void Paint(Graphics g, bool loop)
    {
      this.PaintCurve(g, loop);

      if (this.Enabled)
      {
        // Slope handles are only drawn on the main, non-looped copy while the mouse is over the
        // editor.
        if (loop == false && this.owner.Owner.MouseHovering == true)
        {
          this.PaintVelocityHandles(g);
        }

        this.PaintPositionHandles(g, loop);
      }
    }

    /// <summary>
    /// Occurs when a handle has been moved.
    /// </summary>
    public void HandleMoved()
    {
      this.RaiseDataChanged();
      this.Owner.Owner.Invalidate();
    }

    /// <summary>
    /// Sets the evaluator type and the continuity mode for a control point.
    /// </summary>
    /// <param name="controlPointIndex">The control point to set the evaluator type and the continuity mode for.</param>
    /// <param name="evaluatorType">The evaluator type to set.</param>
    /// <param name="continuity">The continuity mode to set.</param>
    public void SetEvaluatorAndContinuity(int controlPointIndex, Type evaluatorType, CurveContinuityKind continuity)
    {
      this.curve[controlPointIndex].Continuity = continuity;
      this.curve[controlPointIndex].EvaluatorType = evaluatorType;
      this.CreateHandles();
      this.RaiseDataChanged();
      this.Owner.Owner.Invalidate();
    }

    /// <summary>
    /// Gets or sets a value indicating whether the curve should be considered enabled or not.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the color of the curve.
    /// </summary>
    public System.Drawing.Color Color { get; set; }

    #region Private

    /// <summary>
    /// Defines events.
    /// </summary>
    private event System.EventHandler dataChanged;

    /// <summary>
    /// Creates handles for all key frames.
    /// </summary>
    private void CreateHandles()
    {
      // Rebuilding replaces every handle, so the selection and the hover state are reset as well;
      // callers lose their selection after any structural change.
      this.positionHandles.Clear();
      this.velocityHandles.Clear();
      this.positionHandleSelection.Clear();
      this.velocityHandleSelection.Clear();
      this.mouseOverVelocityHandle = null;
      this.mouseOverPositionHandle = null;

      if (this.owner != null)
      {
        for (int index = 0; index < this.curve.Count; index++)
        {
          this.positionHandles.Add(new CurveItemPositionHandle(this.owner.Owner, this, index, this.curve));

          // Adds one velocity handle for each slope point of each key.
          for (int velIndex = 0; velIndex < this.curve[index].ControlPoints.Length; velIndex++)
          {
            this.velocityHandles.Add(new CurveItemVelocityHandle(this.owner.Owner, this, this.curve, index, velIndex));
          }
        }
      }
    }

    /// <summary>
    /// Gets the pixel space rectangle for a handle.
    /// </summary>
    /// <param name="index">The control point index to generate the rectangle for.</param>
    /// <returns>The pixel rectangle.</returns>
    private Rectangle GetPositionHandleRect(int index)
    {
      var p = this.GetControlPointPosition(index);
      int s = HandleSize / 2;

      // The first key's square sits entirely to the right of the point and the last key's entirely
      // to the left, so both stay inside the item bounds. With HandleSize 5, the last key's square
      // starts 4 pixels left of the point.
      if (index == 0)
      {
        p.Offset(0, -s);
      }
      else if (index == this.curve.Count - 1)
      {
        p.Offset(-(HandleSize - 1), -s);
      }
      else
      {
        p.Offset(-s, -s);
      }

      return new Rectangle(p, new Size(HandleSize, HandleSize));
    }

    /// <summary>
    /// Gets the pixel space rectangle for a handle.
    /// </summary>
    /// <param name="pos">The control point position.</param>
    /// <returns>The pixel rectangle.</returns>
    private Rectangle GetVelocityHandleRect(Point pos)
    {
      int s = HandleSize / 2;
      pos.Offset(-s, -s);
      return new Rectangle(pos, new Size(HandleSize, HandleSize));
    }

    /// <summary>
    /// Raise the event DataChanged.
    /// </summary>
    private void RaiseDataChanged()
    {
      if (this.dataChanged != null)
      {
        this.dataChanged(this, null);
      }
    }

    /// <summary>
    /// Draw the curve.
    /// </summary>
    /// <param name="g">The Graphics to paint with.</param>
    /// <param name="loop">True if looping control points should be drawn, else false.</param>
    private void PaintCurve(Graphics g, bool loop)
    {
      var color = this.Color;
      if (this.Enabled == false)
      {
        // Disabled curves are drawn in translucent black instead of their own colour.
        color = Color.FromArgb(64, 0, 0, 0);
      }

      // Sampling is limited to the clip bounds so that off-screen parts are not evaluated.
      var view = g.Clip.GetBounds(g);

      using (var curvePen = new Pen(color, 1.0f))
      {
        g.SmoothingMode = SmoothingMode.AntiAlias;

        double startTime = this.LocalPixelXToCurveTime(0);
        // Curve time covered by 2 pixels, matching the 2 pixel step along x below.
        double dt = this.LocalPixelXToCurveTime(2) - startTime;

        for (int controlPointIndex = 0; controlPointIndex + 1 < this.curve.Count; controlPointIndex++)
        {
          var cp0 = this.GetControlPointPosition(controlPointIndex);
          int xMin = Math.Max(cp0.X, (int)view.Left);

          var cp1 = this.GetControlPointPosition(controlPointIndex + 1);
          int xMax = Math.Min(cp1.X + 1, (int)view.Right);
          // Samples one point every 2 pixels. Between x 10 and 31 that gives 10 points.
          int numSegments = (xMax - xMin) / 2;

          // A line needs at least two points, so a span of 3 pixels or less is not drawn.
          if (numSegments > 1)
          {
            double time = this.LocalPixelXToCurveTime(xMin);

            Point[] points = new Point[numSegments];

            double t = time;
            int x = xMin;
            for (int i = 0; i < numSegments; i++)
            {
              var value = this.curve.EvaluateAt(t);

              // Stops at the first value that cannot be mapped to a pixel. Entries after it stay
              // at Point(0,0), and these points are still drawn.
              if (double.IsNaN(value) || double.IsInfinity(value))
              {
                break;
              }
              else
              {
                if (this.DisplayAsIntegerValues == true)
                {
                  value = Math.Floor(value);
                }

                int y = this.owner.ValueToPixelY(value);
                points[i] = new Point(x, y);

                t += dt;
                x += 2;
              }
            }

            try
            {
              // Very large pixel values can make GDI+ throw OverflowException; that segment is
              // then left out and painting carries on.
              g.DrawLines(curvePen, points);
            }
            catch (System.OverflowException)
            { }
          }
        }

        g.SmoothingMode = SmoothingMode.None;
      }
    }

    /// <summary>
    /// Returns a value indicating whether to display input values as integers or not.
    /// </summary>
    public bool DisplayAsIntegerValues { get; set; }

    /// <summary>
    /// Converts a value into a local (i.e. relative to an effect) time.
    /// </summary>
    /// <param name="x">An x coordinate.</param>
    /// <returns>A time value.</returns>
    private double LocalPixelXToCurveTime(int x)
    {
      var result = this.owner.LocalPixelXToTime(x);
      // Maps absolute time to 0..1 across the item. With Start 2 and Length 4, time 3 gives 0.25.
      result = (result - this.owner.Owner.Item.Start) / this.owner.Owner.Item.Length;
      return result;
    }

    /// <summary>
    /// Draws velocity handles.
    /// </summary>
    /// <param name="g">The surface to draw on.</param>
    private void PaintVelocityHandles(Graphics g)
    {
      using (var hp = new Pen(Color.White))
      {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        Rectangle r = new Rectangle(0, 0, HandleSize, HandleSize);

        foreach (var velocityHandle in this.velocityHandles)
        {
          var cp = velocityHandle.Location;
          r = GetVelocityHandleRect(cp);
          // Selected handles are drawn orange, the hovered one white, all others sky blue;
          // selection takes priority over hover.
          var flag = this.velocityHandleSelection.Contains(velocityHandle);
          if (flag == true)
          {
            hp.Color = Color.DarkOrange;
            g.DrawLine(hp, cp, this.GetControlPointPosition(velocityHandle.controlPointIndex));
            g.FillRectangle(Brushes.DarkOrange, r);
          }
          else
          {
            if (velocityHandle == this.mouseOverVelocityHandle)
            {
              hp.Color = Color.White;
              g.DrawLine(hp, cp, this.GetControlPointPosition(velocityHandle.controlPointIndex));
              g.FillRectangle(Brushes.White, r);
            }
            else
            {
              hp.Color = Color.DeepSkyBlue;
              g.DrawLine(hp, cp, this.GetControlPointPosition(velocityHandle.controlPointIndex));
              g.FillRectangle(Brushes.DeepSkyBlue, r);
            }
          }
        }

        g.SmoothingMode = SmoothingMode.None;
      }
    }

    /// <summary>
    /// Draws control point handles.
    /// </summary>
    /// <param name="g">The surface to draw on.</param>
    /// <param name="loop">True if looping control points should be drawn, else false.</param>
    private void PaintPositionHandles(Graphics g, bool loop)
    {
      for (int i = 0; i < this.curve.Count; i++)
      {
        var r = this.GetPositionHandleRect(i);
        var flag = this.positionHandleSelection.Contains(this.positionHandles[i]);

        // Looped copies are always drawn unselected and unhovered.
        if (flag == true && loop == false)
        {
          g.FillRectangle(Brushes.Orange, r);
        }
        else
        {
          g.FillRectangle(Brushes.White, r);
        }

        // DrawRectangle paints one pixel wider and taller than its size, so the outline is shrunk
        // to match the filled square.
        r.Width -= 1;
        r.Height -= 1;

        if ((this.positionHandles[i] == this.mouseOverPositionHandle) && (loop == false))
        {
          g.DrawRectangle(Pens.Yellow, r);
        }
        else
        {
          g.DrawRectangle(flag ? Pens.Maroon : Pens.Black, r);
        }
      }
    }
    #endregion // Private
  }
}
