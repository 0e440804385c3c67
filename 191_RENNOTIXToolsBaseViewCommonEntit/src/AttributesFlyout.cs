/*
 * Mirrors a property wrapper's attribute multi-map into grid rows and writes the rows back.
 * Setting Target loads the rows and subscribes to its ValueChanged. Cell edits and row deletions
 * set the dirty flag, and EndEdit turns the rows back into a MultiMap and passes it to the
 * target's Set. The updating flag covers both directions: grid events raised while rows are loaded
 * do not mark the editor dirty, and ValueChanged raised during Set does not reload the grid.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  /// <summary>
  /// Fly-out editor of the Attributes property: one row per attribute (name and value; an empty
  /// value stands for an attribute written without one). Changed rows are written on EndEdit.
  /// </summary>
  internal sealed class AttributesFlyout : DisposableUtil.ManagedStrictDisposable, IFlyOutPropertyEditorControl
  {
    private IPropertyWrapper target;
    private DataGridView grid;
    /// <summary>
    /// Set while UpdateControlFromTarget fills the grid and while EndEdit calls Set; MarkDirty and
    /// target_ValueChanged both ignore events raised in that time.
    /// </summary>
    private bool updating;
    private bool dirty;

    public AttributesFlyout()
    {
      grid = new DataGridView { AllowUserToAddRows = true, AllowUserToDeleteRows = true, RowHeadersVisible = false };
      grid.Columns.Add("Attribute", "Attribute");
      grid.Columns.Add("Value", "Value");
      grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      grid.CellValueChanged += (sender, e) => MarkDirty();
      grid.UserDeletedRow += (sender, e) => MarkDirty();
    }

    /// <summary>
    /// The accessors store nothing, so no subscriber is ever called. Values reach the target only
    /// when EndEdit is called.
    /// </summary>
    public event EditEndedHandler EditEnded
    {
      add { }
      remove { }
    }

    public IPropertyWrapper Target
    {
      get { return target; }
      set
      {
        // The old target is detached first so it can no longer reload this grid. Assigning null
        // only detaches, which is what disposal relies on.
        if (target != null)
        {
          target.ValueChanged -= target_ValueChanged;
        }
        target = value;
        if (target != null)
        {
          UpdateControlFromTarget();
          target.ValueChanged += target_ValueChanged;
        }
      }
    }

    public Control Control
    {
      get { return grid; }
    }

    public void EndEdit()
    {
      // Nothing is written when no edit happened, there is no target, or the target is read-only.
      if (!dirty || target == null || target.ReadOnly)
      {
        return;
      }
      // Commits the cell still being edited, so its text is in Cells before the rows are read.
      grid.EndEdit();
      var attributes = new MultiMap<string, string>();
      foreach (DataGridViewRow row in grid.Rows)
      {
        string name = row.Cells[0].Value as string;
        // The placeholder row at the bottom and rows without a name are left out.
        if (row.IsNewRow || string.IsNullOrEmpty(name))
        {
          continue;
        }
        string value = row.Cells[1].Value as string;
        // Row (" size ", "3") becomes ("size", "3"), and row ("flag", "") becomes ("flag", null).
        attributes.Add(name.Trim(), string.IsNullOrEmpty(value) ? null : value);
      }
      dirty = false;
      updating = true;
      try
      {
        // Any ValueChanged that Set raises is ignored because updating is true.
        target.Set(attributes);
      }
      finally
      {
        updating = false;
      }
    }

    protected override void DisposeManagedResources()
    {
      // Detaches the ValueChanged handler before the grid is disposed.
      Target = null;
      DisposableUtil.DisposeAndNull(ref grid);
    }

    private void target_ValueChanged(IEnumerable<Entity> entities)
    {
      if (!updating)
      {
        UpdateControlFromTarget();
      }
    }

    private void MarkDirty()
    {
      if (!updating)
      {
        dirty = true;
      }
    }

    /// <summary>
    /// Shows the attributes when all targets agree on them; otherwise the grid starts empty.
    /// </summary>
    private void UpdateControlFromTarget()
    {
      updating = true;
      try
      {
        grid.Rows.Clear();
        if (target.SingleValue)
        {
          // The cast assumes the target's value is a MultiMap whenever the targets agree.
          var attributes = (MultiMap<string, string>)target.Get();
          foreach (KeyValuePair<string, string> attribute in attributes)
          {
            grid.Rows.Add(attribute.Key, attribute.Value);
          }
        }
        grid.ReadOnly = target.ReadOnly;
        // Reloading drops any unwritten edits.
        dirty = false;
      }
      finally
      {
        updating = false;
      }
    }
  }
}
