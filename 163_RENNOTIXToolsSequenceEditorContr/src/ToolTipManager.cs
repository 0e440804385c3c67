/*
 * Keeps one WinForms ToolTip on the sequence editor control showing the tooltip text of the node
 * or item under the latest hit test. UpdateTooltip rebuilds the ToolTip only when that owner
 * changes. Dispose must be called to release it; the finalizer only reports a debug failure.
 */
using RENNOTIX.Tools.Base;
using System;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  internal class ToolTipManager : IDisposable
  {
    private readonly SequenceEditorControl sequenceEditor;
    private ToolTip toolTip;
    private IHasToolTip toolTipOwner;

    public ToolTipManager(SequenceEditorControl sequenceEditor)
    {
      this.sequenceEditor = sequenceEditor;
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing && toolTip != null)
      {
        toolTip.Dispose();
        // Clearing the field makes a second Dispose call skip the ToolTip.
        toolTip = null;
      }
    }

    #region IDisposable
    /// <summary>
    /// Destructor
    /// </summary>
    ~ToolTipManager()
    {
      // If this fails, a call to the Dispose() method is missing.
      G2Debug.Fail("Dispose() was not called on this object");
    }

    /// <summary>
    /// Implementation of <see cref="System.IDisposable.Dispose"/>
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    public void UpdateTooltip(HitTestInfo hitTestInfo)
    {
      IHasToolTip newToolTipOwner = GetToolTipOwner(hitTestInfo);

      // A reference comparison, so moving within the same owner leaves the shown tooltip
      // untouched.
      if (newToolTipOwner != toolTipOwner)
      {
        if (toolTip != null)
        {
          // The old ToolTip is removed first, so hitting nothing leaves no tooltip.
          toolTip.Dispose();
          toolTip = null;
        }

        toolTipOwner = newToolTipOwner;

        if (toolTipOwner != null)
        {
          toolTip = new ToolTip();
          toolTip.InitialDelay = 1000;
          toolTip.ShowAlways = true;
          toolTip.SetToolTip(sequenceEditor, toolTipOwner.Tooltip);
        }
      }
    }

    private IHasToolTip GetToolTipOwner(HitTestInfo hitTestInfo)
    {
      // A node wins over an item when the hit test reports both.
      if (hitTestInfo.Node != null)
        return hitTestInfo.Node;

      if (hitTestInfo.Item != null)
        return hitTestInfo.Item;

      return null;
    }
  }
}
