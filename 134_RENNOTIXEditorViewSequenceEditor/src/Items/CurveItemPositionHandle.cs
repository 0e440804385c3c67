namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
  using RENNOTIX.Tools.G2Utility;
  using RENNOTIX.Tools.G2Utility.CurveModel;
  using RENNOTIX.Tools.SequenceEditorControl;
  using System;
  using System.Drawing;

  /// <summary>
  /// Defines a position handle.
  /// </summary>
  internal sealed class CurveItemPositionHandle : ItemHandleBase
  {
    #region Fields

    private Curve curve;
    private CurveItemEditorCurve editorCurve;

    #endregion Fields

    /// <summary>
    /// Initializes a new instance of the CurveItemPositionHandle class.
    /// </summary>
    /// <param name="editor">The editor the handle resides rely in.</param>
    /// <param name="editorCurve">The curve the handle resides rely in.</param>
    /// <param name="index">The control point index the handle represent.</param>
    public CurveItemPositionHandle(CurveItemEditor editor, CurveItemEditorCurve editorCurve, int index, Curve curve)
      : base(editor, index)
    {
      this.curve = curve;
      this.editorCurve = editorCurve;
    }

    /// <summary>
    /// Gets the name of the handle.
    /// </summary>
    public override string Name { get { return "Curve Key-frame Handle"; } }

    /// <summary>
    /// Gets the time of the handle (is always the same as the key-frame time).
    /// </summary>
    /// <value>The time in seconds.</value>
    public override double Time
    {
      get
      {
        // Converts the key's relative 0..1 time into absolute item time.
        return this.curve[this.controlPointIndex].Time * this.trackItemEditor.Item.Length + this.trackItemEditor.Item.Start;
      }

      set
      {
        // Linked keys in other curves are moved before this one, so every curve shares the same
        // time.
        MoveLinkedControlPoints(value);
        MoveTo(value, this.Value);
      }
    }

    /// <summary>
    /// Gets or sets the y value of the handle.
    /// </summary>
    /// <value>A value appropriate for the curve.</value>
    public override double Value
    {
      get
      {
        return this.curve[this.controlPointIndex].Value;
      }

      set
      {
        this.MoveTo(this.Time, value);
        // Widens the displayed value range so the new value stays visible.
        editorCurve.Owner.ExpandValueRangeToFit();
      }
    }

    /// <summary>
    /// Gets the options for the handle.
    /// </summary>
    public override TrackItemHandleOptions Options
    {
      get
      {
        var options = TrackItemHandleOptions.Selectable |
          TrackItemHandleOptions.HorizontallyMovable | TrackItemHandleOptions.VerticallyMovable |
          TrackItemHandleOptions.ShowTipWhileDragging | TrackItemHandleOptions.HandlesMouseOver;

        // Only inner keys may be deleted; the first and last keys fix the curve to 0 and 1.
        if (controlPointIndex > 0 && (controlPointIndex + 1) < curve.Count)
        {
          options |= TrackItemHandleOptions.Deletable;
        }

        return options;
      }
    }

    /// <summary>
    /// Gets the tooltip of the handle.
    /// </summary>
    public override string Tooltip
    {
      get
      {
        var time = this.Time;
        var timeString = this.Editor.SeqEditor.Time.GetTimeString(time);
        return string.Format("Index: {0}\nTime: {1}\nValue: {2}", this.controlPointIndex, timeString, this.curve[controlPointIndex].Value);
      }
    }

    /// <summary>
    /// Gets the position of the handle in pixels relative to the top-left corner of the item area.
    /// </summary>
    /// <value>The location relative to the top left corner of the item in pixels.</value>
    public override Point Location
    {
      get
      {
        return this.editorCurve.GetControlPointPosition(this.controlPointIndex);
      }
    }

    //----------------------------------------------------------------------
    // ITrackItemHandle
    //----------------------------------------------------------------------

    /// <summary>
    /// Determines whether the handle can be moved to a specific position in the item space.
    /// </summary>
    /// <param name="location">The move-to-position in the item space.</param>
    /// <param name="onaxis">The axis to move on.</param>
    public override bool CanMoveTo(Point location, MoveAxis onaxis)
    {
      if ((onaxis & MoveAxis.X) != 0)
      {
        // Convert X position to a display time	like TimeCodeFormat.Frames.
        var newTime = this.LocalPixelXToNearestFrameTime(location.X);

        // Check index is not first and not last in the array of key frames.
        if (this.controlPointIndex == 0 || this.controlPointIndex == curve.Count - 1)
        {
          return false;
        }

        // Check that time position does not overlap with the closest key frames
        var left = this.ConvertRelativeItemTimeToTime(curve[this.controlPointIndex - 1].Time);
        // A key may not land on or inside the frame of a neighbour; that keeps keys in strict time
        // order.
        if (newTime <= left || this.Editor.IsInSameFrame(newTime, left))
        {
          return false;
        }

        var right = this.ConvertRelativeItemTimeToTime(curve[this.controlPointIndex + 1].Time);
        if (newTime >= right || this.Editor.IsInSameFrame(newTime, right))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Move the handle to a specific position in the item space.
    /// </summary>
    /// <param name="location">The move-to-position in the item space.</param>
    /// <param name="onaxis">The axis to move on.</param>
    public override void MoveTo(Point location, MoveAxis onaxis)
    {
      var newTime = this.Time;
      var newValue = this.Value;

      if ((onaxis & MoveAxis.X) != 0)
      {
        newTime = LocalPixelXToNearestFrameTime(location.X);
        this.MoveLinkedControlPoints(newTime);
      }

      // Values of disabled curves never change through dragging; only their time can move.
      if ((onaxis & MoveAxis.Y) != 0 && editorCurve.Enabled == true)
      {
        newValue = this.editorCurve.Owner.GetYValue(location.Y - this.editorCurve.Owner.Pos.Y);
        // Keeps the dragged value inside the range shown on screen.
        newValue = G2Math.Clamp<double>(newValue, this.editorCurve.Owner.MinimumDisplayValue, this.editorCurve.Owner.MaximumDisplayValue);
      }

      this.MoveTo(newTime, newValue);
    }

    /// <summary>
    /// Moves the position handle to a new position (item space).
    /// </summary>
    /// <param name="time">The new time.</param>
    /// <param name="value">The new value.</param>
    public void MoveTo(double time, double value)
    {
      time = this.ConvertTimeToRelativeItemTime(time);
      // Every position move is converted back to relative time and clamped by the editor,
      // whichever overload was called.
      value = this.Editor.ClampValue(value);
      this.curve.MoveKey(this.controlPointIndex, new CurvePosition(time, value));
      this.editorCurve.HandleMoved();
    }

    /// <summary>
    /// Signals that the mouse has entered the handle.
    /// </summary>
    public override void OnMouseEnter()
    {
      this.editorCurve.SetMouseOverPositionHandle(this);
    }

    /// <summary>
    /// Signals that the mouse has left the handle.
    /// </summary>
    public override void OnMouseLeave()
    {
      this.editorCurve.SetMouseOverPositionHandle(null);
    }

    public CurveItemEditorCurve CurveItemEditorCurve
    {
      get { return this.editorCurve; }
    }

    public int ControlPointIndex
    {
      get { return controlPointIndex; }
    }

    private CurveItemEditor Editor
    {
      get { return (CurveItemEditor)this.trackItemEditor; }
    }

    /// <summary>  
    /// Moves the control point in all the other curves affected by linked control points.
    /// </summary>
    private void MoveLinkedControlPoints(double newTime)
    {
      // Linked keys are found by index, which assumes every curve in every section has its keys at
      // the same indices.
      if (this.editorCurve.Owner.Owner.IsControlPointsLinked == true)
      {
        double time = ConvertTimeToRelativeItemTime(newTime);
        foreach (var area in this.editorCurve.Owner.Owner.Sections)
        {
          foreach (var curve in area.EditorCurves)
          {
            if (curve != this.editorCurve)
            {
              curve.Curve.MoveKey(this.controlPointIndex,
                  new CurvePosition(time, curve.Curve[this.controlPointIndex].Value));
            }
          }
        }
      }
    }
  }
}
