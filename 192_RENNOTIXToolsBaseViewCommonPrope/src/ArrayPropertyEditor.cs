/*
 * Edits an array-valued property. It shows an ArrayEditorControl with an item-count caption and an
 * add button, and creates an ArrayItemExtenderControl for each child that calls back into
 * RemoveItem, MoveItem and InsertNewItem. Each change goes through the EntityArrayPropertyWrapper
 * target and is followed by UpdateControlFromTarget, which also runs on the target's ValueChanged
 * event. After a move or insert, the item at the affected index gets focus through RefocusUtil.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using System.Linq;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  internal class ArrayPropertyEditor : IPropertyEditorControl, IDisposable, IChildPropertyExtender
  {
    public ArrayPropertyEditor()
    {
      fonts = new EPGFonts();
      control = new ArrayEditorControl();
      control.Font = fonts.Normal;
      control.AddButtonClicked += new EventHandler( control_AddButtonClicked );
    }

    public IPropertyWrapper Target
    {
      get
      {
        return target;
      }
      // The handler is detached from the old wrapper before the swap, so its later changes stop
      // refreshing this control. A null value only detaches and leaves the display as it was.
      set
      {
        G2Debug.Assert( value == null || value is EntityArrayPropertyWrapper );

        if( target != null )
        {
          target.ValueChanged -= target_ValueChanged;
        }
        target = (EntityArrayPropertyWrapper)value;
        if( target != null )
        {
          target.ValueChanged += target_ValueChanged;
          UpdateControlFromTarget();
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

    internal void RemoveItem( EntityPropertyWrapper item )
    {
      target.RemoveItem( item );
      UpdateControlFromTarget();
    }

    internal void MoveItem( EntityPropertyWrapper item, int newIndex )
    {
      target.MoveItem( item, newIndex );
      UpdateControlFromTarget();
      // ChildAt is read after the refresh, so focus goes to whichever wrapper now sits at
      // newIndex.
      RefocusUtil.FocusWrapper( control, target.ChildAt( newIndex ) );
    }

    public Control CreateChildExtenderControl( IPropertyWrapper child )
    {
      ArrayItemExtenderControl control = new ArrayItemExtenderControl();
      control.SetContext( this, (EntityPropertyWrapper)child );
      return control;
    }

    internal void InsertNewItem( int index )
    {
      target.InsertNewItem( index );
      UpdateControlFromTarget();
      RefocusUtil.FocusWrapper( control, target.ChildAt( index ) );
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    ~ArrayPropertyEditor()
    {
      Dispose( false );
    }

    private void Dispose( bool disposing )
    {
      if( disposing )
      {
        // Going through the property setter, rather than the field, also unsubscribes from
        // ValueChanged.
        if( Target != null )
        {
          Target = null;
        }
        DisposableUtil.DisposeAndNull( ref control );
        DisposableUtil.DisposeAndNull( ref fonts );
      }
    }

    /// <summary>
    /// For a single value, null shows "[None]" with no add button, and a list shows its count, for
    /// example "3 items", with the add button hidden when read-only. With several values and 2
    /// children, it shows "2 items [Multiple counts]"; with 0 children, only "[Multiple counts]"
    /// and no add button. The Changed font is used unless a single value equals the default.
    /// </summary>
    private void UpdateControlFromTarget()
    {
      bool defaultFont = false;

      if( target.SingleValue )
      {
        object value = target.Get();
        defaultFont = Util.IsDefaultValue( target.PropertyInfo, value );
        if( value == null )
        {
          control.Text = "[None]";
          control.AddButtonVisible = false;
        }
        else
        {
          // A non-null value is taken to implement IList.
          int count = ( (System.Collections.IList)value ).Count;
          control.Text = string.Format( "{0} items", count );
          control.AddButtonVisible = !target.ReadOnly;
        }
      }
      else
      {
        string text = "";

        int childCount = target.Children.Count();
        if( childCount > 0 )
        {
          text = string.Format( "{0} items ", childCount );
        }

        text += "[Multiple counts]";
        control.Text = text;
        control.AddButtonVisible = childCount > 0;
      }
      control.Font = defaultFont ? fonts.Normal : fonts.Changed;
    }

    private void target_ValueChanged( System.Collections.Generic.IEnumerable<Entity> entities )
    {
      UpdateControlFromTarget();
    }

    private void control_AddButtonClicked( object sender, EventArgs e )
    {
      target.AddItem();
      UpdateControlFromTarget();
    }

    EntityArrayPropertyWrapper target;
    EPGFonts fonts;
    ArrayEditorControl control;
  }
}
