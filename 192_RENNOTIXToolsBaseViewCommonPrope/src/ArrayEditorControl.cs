/*
 * Shows a caption label with an add button docked to its right, and re-raises that button's clicks
 * as AddButtonClicked with this control as sender. Text reads and writes the label directly, so
 * the owner sets the item-count caption through it.
 */
using System;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  public partial class ArrayEditorControl : UserControl
  {
    public ArrayEditorControl()
    {
      InitializeComponent();
    }

    public override string Text
    {
      get
      {
        return label1.Text;
      }
      set
      {
        label1.Text = value;
      }
    }

    public bool AddButtonVisible
    {
      get
      {
        return addButton.Visible;
      }
      set
      {
        addButton.Visible = value;
      }
    }

    public event EventHandler AddButtonClicked;

    private void addButton_Click( object sender, EventArgs e )
    {
      if( AddButtonClicked != null )
      {
        AddButtonClicked( this, EventArgs.Empty );
      }
    }
  }
}
