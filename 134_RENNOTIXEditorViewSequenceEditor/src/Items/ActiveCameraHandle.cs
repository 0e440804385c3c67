/*
 * Adapts the active-camera editor into a track-item handle that only responds to clicks. It
 * reports the Clickable option, refuses every move, sits at point (0,0) with zero time and value,
 * and forwards each click to the handler given at construction.
 */
using RENNOTIX.Tools.SequenceEditorControl;
using System;
using System.Drawing;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
  internal sealed class ActiveCameraHandle : ITrackItemHandle, ISelectionItem
  {
    private ActiveCameraEditor mEditor;
    /// <summary>
    /// Invoked from Click; if it is null, that call throws.
    /// </summary>
    private EventHandler mClickHandler;


    internal ActiveCameraHandle(ActiveCameraEditor editor, EventHandler clickHandler)
    {
      mEditor = editor;
      mClickHandler = clickHandler;
    }


    ITrackItemEditor ITrackItemHandle.Editor
    {
      get
      {
        return mEditor;
      }
    }



    TrackItemHandleOptions ITrackItemHandle.Options
    {
      get
      {
        // Only the Clickable flag is set.
        TrackItemHandleOptions options = TrackItemHandleOptions.Clickable;
        return options;
      }
    }



    string ITrackItemHandle.Tooltip
    {
      get
      {
        return "";
      }
    }


    public string Name
    {
      get
      {
        return "Active Camera Handle";
      }
    }


    public double Time
    {
      get
      {
        return 0.0;
      }
      // Assignments are discarded, so Time always reads 0.0.
      set
      {
      }
    }


    public double Value
    {
      get
      {
        return 0.0;
      }
      // Assignments are discarded, so Value always reads 0.0.
      set
      {
      }
    }


    Point ITrackItemHandle.Location
    {
      get
      {
        return new Point(0, 0);
      }
    }


    /// <summary>
    /// Always refuses, and MoveTo does nothing, so the handle never leaves (0,0).
    /// </summary>
    bool ITrackItemHandle.CanMoveTo(Point location, MoveAxis onaxis)
    {
      return false;
    }


    void ITrackItemHandle.MoveTo(Point location, MoveAxis onaxis)
    {
    }


    void ITrackItemHandle.Click()
    {
      // Sends this handle as sender with null event arguments.
      mClickHandler(this, null);
    }


    void ITrackItemHandle.DoubleClick()
    {
    }


    void ITrackItemHandle.OnMouseEnter()
    {
    }


    void ITrackItemHandle.OnMouseLeave()
    {
    }


    void ITrackItemHandle.OnMouseMove(Point pos)
    {
    }
  }
}
