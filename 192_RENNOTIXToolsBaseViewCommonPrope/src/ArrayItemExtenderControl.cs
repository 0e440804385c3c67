/*
 * Gives one array item a delete button and an actions menu, and routes each command to the parent
 * ArrayPropertyEditor, which changes the array wrapper and refreshes the display. SetContext must
 * run before any click, because every handler uses the stored editor, array wrapper and item
 * wrapper. Positions are looked up through IndexOfItem at click time, so they reflect any earlier
 * moves.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  internal partial class ArrayItemExtenderControl : UserControl
  {
    private ArrayPropertyEditor arrayEditor;
    private EntityArrayPropertyWrapper arrayWrapper;
    private EntityPropertyWrapper itemWrapper;

    public ArrayItemExtenderControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// parentEditor.Target must already be an EntityArrayPropertyWrapper, or the cast throws.
    /// </summary>
    public void SetContext( ArrayPropertyEditor parentEditor, EntityPropertyWrapper target )
    {
      arrayEditor = parentEditor;
      arrayWrapper = (EntityArrayPropertyWrapper)parentEditor.Target;
      itemWrapper = target;
    }

    /// <summary>
    /// Keeps both buttons square and sizes the control to two buttons plus 3 pixels; for example, a
    /// height of 18 gives a width of 39, matching the designer size. Setting Width raises this
    /// handler again, but the equality checks make that second pass change nothing.
    /// </summary>
    protected override void OnSizeChanged( EventArgs e )
    {
      if( actionsButton.Width != Height )
      {
        actionsButton.Width = Height;
      }
      if( deleteButton.Width != Height )
      {
        deleteButton.Width = Height;
      }
      int desiredWidth = Height * 2 + 3;
      if( Width != desiredWidth )
      {
        Width = desiredWidth;
      }

      base.OnSizeChanged( e );
    }

    private void deleteButton_Click( object sender, EventArgs e )
    {
      arrayEditor.RemoveItem( itemWrapper );
    }

    private void actionsButton_Click( object sender, EventArgs e )
    {
      actionsMenu.Show( actionsButton, new System.Drawing.Point( 0, actionsButton.Height ) );
    }

    private void moveToTopMenuItem_Click( object sender, EventArgs e )
    {
      arrayEditor.MoveItem( itemWrapper, 0 );
    }

    /// <summary>
    /// The Opening handler disables this item for the first element, so index is at least 1 when
    /// this runs from the menu.
    /// </summary>
    private void moveUpMenuItem_Click( object sender, EventArgs e )
    {
      int index = arrayWrapper.IndexOfItem( itemWrapper );
      arrayEditor.MoveItem( itemWrapper, index - 1 );
    }

    private void moveDownMenuItem_Click( object sender, EventArgs e )
    {
      int index = arrayWrapper.IndexOfItem( itemWrapper );
      arrayEditor.MoveItem( itemWrapper, index + 1 );
    }

    private void moveToBottomMenuItem_Click( object sender, EventArgs e )
    {
      int count = arrayWrapper.ItemCount;
      arrayEditor.MoveItem( itemWrapper, count - 1 );
    }

    /// <summary>
    /// Inserting at this item's own index puts the new item in its slot and pushes this item down
    /// by one.
    /// </summary>
    private void insertBeforeMenuItem_Click( object sender, EventArgs e )
    {
      int index = arrayWrapper.IndexOfItem( itemWrapper );
      arrayEditor.InsertNewItem( index );
    }

    private void insertAfterMenuItem_Click( object sender, EventArgs e )
    {
      int index = arrayWrapper.IndexOfItem( itemWrapper );
      arrayEditor.InsertNewItem( index + 1 );
    }

    /// <summary>
    /// Enables move commands by position. With count 3, index 0 disables top and up but enables
    /// down and bottom; index 2 fails 3 &lt; 3, so down and bottom are disabled.
    /// </summary>
    private void actionsMenu_Opening( object sender, System.ComponentModel.CancelEventArgs e )
    {
      int index = arrayWrapper.IndexOfItem( itemWrapper );
      int count = arrayWrapper.ItemCount;

      moveToTopMenuItem.Enabled = moveUpMenuItem.Enabled = ( index > 0 );
      moveToBottomMenuItem.Enabled = moveDownMenuItem.Enabled = ( ( index + 1 ) < count );
    }
  }
}
