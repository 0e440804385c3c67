/*
 * Edits a boolean property through a CheckBox. A user toggle writes to the target with Set, and
 * the target's ValueChanged event refreshes the box. The updating ScopeFlag is held during each
 * direction, so the write does not echo back as a refresh and a programmatic Checked change does
 * not write back. The font switches between Normal and Changed depending on whether the value
 * equals the property default, and Dispose clears Target so the event handler is detached.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  public class CheckBoxPropertyEditor : IPropertyEditorControl, IDisposable
  {
    public CheckBoxPropertyEditor()
    {
      fonts = new EPGFonts();

      control = new System.Windows.Forms.CheckBox();
      control.AutoSize = false;
      control.CheckedChanged += new System.EventHandler( control_CheckedChanged );
      control.Font = fonts.Normal;
    }

    public IPropertyWrapper Target
    {
      get
      {
        return target;
      }
      // The control is filled from the new target before subscribing, and the refresh runs under
      // updating, so setting Checked here does not write back.
      set
      {
        if( target != null )
        {
          target.ValueChanged -= target_ValueChanged;
        }
        target = value;
        if( target != null )
        {
          UpdateControlFromTarget();
          target.ValueChanged += target_ValueChanged;
        }
      }
    }

    public Control Control
    {
      get
      {
        return control;
      }
    }

    public void EndEdit()
    {
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    ~CheckBoxPropertyEditor()
    {
      Dispose( false );
    }

    private void Dispose( bool disposing )
    {
      if( disposing )
      {
        Target = null;
        if( control != null )
        {
          control.Dispose();
          control = null;
        }
        DisposableUtil.DisposeAndNull( ref fonts );
      }
    }

    private void target_ValueChanged( System.Collections.Generic.IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities )
    {
      if( !updating )
      {
        UpdateControlFromTarget();
      }
    }

    /// <summary>
    /// Skipped while UpdateControlFromTarget is assigning Checked. Otherwise it shows a wait cursor
    /// and the new text first, and Application.DoEvents lets that repaint before the Set call.
    /// </summary>
    private void control_CheckedChanged( object sender, System.EventArgs e )
    {
      if( !updating )
      {
        using( updating.Set() )
        {
          Cursor oldCursor = Cursor.Current;
          Cursor.Current = Cursors.WaitCursor;
          control.Text = GetValueText( control.Checked );
          // Pending messages are processed here while updating is still held, so a CheckedChanged
          // raised during this call is ignored.
          Application.DoEvents();

          target.Set( control.Checked );

          UpdateFont();

          Cursor.Current = oldCursor;
        }
      }
    }

    /// <summary>
    /// Only a single value can count as default. With multiple targets, defaultFont stays false and
    /// the Changed font is used. A null value matches only a null default.
    /// </summary>
    private void UpdateFont()
    {
      bool defaultFont = false;

      if( target.SingleValue )
      {
        object value = target.Get();

        if( value == null )
        {
          defaultFont = ( PropertyWrapperUtil.GetDefaultValue( target ) == null );
        }
        else
        {
          defaultFont = value.Equals( PropertyWrapperUtil.GetDefaultValue( target ) );
        }
      }

      control.Font = defaultFont ? fonts.Normal : fonts.Changed;
    }

    /// <summary>
    /// A bool value sets Checked and the "True" or "False" text. Any other single value makes the
    /// box Indeterminate, showing "[null]" or "[invalid]". Multiple values show "[Multiple
    /// values]". Enabled follows ReadOnly in every case.
    /// </summary>
    private void UpdateControlFromTarget()
    {
      using( updating.Set() )
      {
        bool defaultFont = false;

        if( target.SingleValue )
        {
          object value = target.Get();

          defaultFont = ObjectUtil.SafeEquals( value, PropertyWrapperUtil.GetDefaultValue( target ) );

          if( value is bool )
          {
            control.Checked = (bool)value;
            control.Text = GetValueText( control.Checked );
          }
          else
          {
            control.CheckState = CheckState.Indeterminate;
            control.Text = ( value == null ) ? "[null]" : "[invalid]";
          }
        }
        else
        {
          control.CheckState = CheckState.Indeterminate;
          control.Text = "[Multiple values]";
        }
        control.Enabled = !target.ReadOnly;
        control.Font = defaultFont ? fonts.Normal : fonts.Changed;
      }
    }

    private static string GetValueText( bool value )
    {
      return value ? "True" : "False";
    }

    private System.Windows.Forms.CheckBox control;
    private IPropertyWrapper target;
    private EPGFonts fonts;
    /// <summary>
    /// A single flag instance is shared by both update directions for this editor's lifetime.
    /// </summary>
    private readonly ScopeFlag updating = new ScopeFlag();
  }
}
