/*
 * Double-buffered tree view that has the native control draw into its own paint buffer and reports
 * whether an update batch is open.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Editor.AnimationDebugger.Forms
{
  public class FlickerFreeTreeView : TreeView
  {
    /// <summary>
    /// These methods hide the base ones with new, so calls made through a TreeView reference do not
    /// change this flag.
    /// </summary>
    public bool Updating { get; private set; }

    public FlickerFreeTreeView()
    {
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    public new void BeginUpdate()
    {
      Updating = true;
      base.BeginUpdate();
    }

    public new void EndUpdate()
    {
      base.EndUpdate();
      Updating = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (GetStyle(ControlStyles.UserPaint))
      {
        // The native control draws into the buffered device context, which must be released before
        // base.OnPaint uses the Graphics again.
        Message m = new Message { HWnd = Handle, Msg = 792, WParam = e.Graphics.GetHdc(), LParam = (IntPtr)4 };
        DefWndProc(ref m);
        e.Graphics.ReleaseHdc(m.WParam);
      }
      base.OnPaint(e);
    }
  }
}
