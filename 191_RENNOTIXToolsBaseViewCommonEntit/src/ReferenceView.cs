/*
 * Holds entity-reference tree nodes and two node controls that paint them in a tree view. A
 * ReferenceNode carries an entity and its reference, and asks BrickFileConstraints whether that
 * entity lies in, or can be reached from, the active brick. The background control reads that
 * answer through each tree node's Tag to pick a fill. The text control draws the node's text and
 * greys it when the owning ReferenceView refuses to add the node. Both controls expect every
 * TreeNodeAdv's Tag to be a ReferenceNode.
 */
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  internal sealed class ReferenceNode : Node
  {
    public ReferenceNode( string name )
      : base( name )
    {
    }

    /// <summary>
    /// Asks the owning model to report this node as changed, so a changed property can show up on
    /// screen.
    /// </summary>
    public void Update()
    {
      NotifyModel();
    }

    public bool IsValid
    {
      get;
      set;
    }

    public Entity Entity
    {
      get;
      set;
    }

    public EntityReference EntityReference
    {
      get;
      set;
    }

    /// <summary>
    /// Computed on every read, so the answer follows whichever brick is active at the time.
    /// </summary>
    public bool IsContainedInActiveBrick
    {
      get { return BrickFileConstraints.IsContainedInActiveBrick( Entity ); }
    }

    public bool IsReachableFromActiveBrick
    {
      get { return BrickFileConstraints.IsReachableFromActiveBrick( Entity ); }
    }
  }

  internal sealed class ReferenceNodeBackgroundControl : NodeTextBox
  {
    public ReferenceNodeBackgroundControl() : base()
    {
      // This control only paints a background, so in-place editing is turned off.
      base.EditEnabled = false;

      ReachableBrickBackgroundBrush = new SolidBrush( Color.FromArgb( 230, 230, 230 ) );
      UnreachableBrickBackgroundBrush = new SolidBrush( Color.FromArgb( 205, 205, 205 ) );
    }

    override protected void Dispose( bool disposing )
    {
      // The base class is disposed first, then the brushes this control created, and only on an
      // explicit dispose.
      base.Dispose( disposing );

      if ( disposing )
      {
        if ( ActiveBrickBackgroundBrush != null )
          ActiveBrickBackgroundBrush.Dispose();
        if ( ReachableBrickBackgroundBrush != null )
          ReachableBrickBackgroundBrush.Dispose();
        if ( UnreachableBrickBackgroundBrush != null )
          UnreachableBrickBackgroundBrush.Dispose();
      }
    }

    /// <summary>
    /// Draws no text, only the fill. When the chosen brush is null, nothing is painted.
    /// </summary>
    public override void Draw( TreeNodeAdv treeNode, DrawContext context )
    {
      Brush backgroundBrush = GetBackgroundBrush( treeNode );

      if ( backgroundBrush != null )
      {
        context.Graphics.FillRectangle( backgroundBrush, context.Bounds );
      }
    }

    /// <summary>
    /// The checks run in order: contained, then reachable, then neither. A node both contained and
    /// reachable therefore gets the active-brick brush. The direct cast throws if the Tag is not a
    /// ReferenceNode.
    /// </summary>
    private Brush GetBackgroundBrush( TreeNodeAdv treeNode )
    {
      ReferenceNode referenceNode = ( ReferenceNode )treeNode.Tag;

      if ( referenceNode.IsContainedInActiveBrick )
        return ActiveBrickBackgroundBrush;

      if ( referenceNode.IsReachableFromActiveBrick )
        return ReachableBrickBackgroundBrush;

      return UnreachableBrickBackgroundBrush;
    }

    private Brush ActiveBrickBackgroundBrush
    {
      get;
      set;
    }

    private Brush ReachableBrickBackgroundBrush
    {
      get;
      set;
    }

    private Brush UnreachableBrickBackgroundBrush
    {
      get;
      set;
    }
  }

  internal sealed class ReferenceNodeControl : BindableControl
  {
    /// <summary>
    /// Keeps the tree's clipping and scroll offset when TextRenderer draws, so text lands in the
    /// node's place.
    /// </summary>
    private const TextFormatFlags FORMAT_FLAGS =
      TextFormatFlags.PreserveGraphicsClipping |
      TextFormatFlags.PreserveGraphicsTranslateTransform;

    private readonly ReferenceView view;
    private readonly Font font;

    public ReferenceNodeControl( ReferenceView view, Font font )
    {
      this.font = font;
      this.view = view;
    }

    public override Size MeasureSize( TreeNodeAdv treeNode, DrawContext context )
    {
      ReferenceNode node = ExtractNode( treeNode );
      SizeF size = context.Graphics.MeasureString( node.Text, this.font );
      // Rounds up so the text is never cut off. For example, 40.2 by 13.1 becomes 41 by 14.
      Size intSize = new Size( ( int )Math.Ceiling( size.Width ), ( int )Math.Ceiling( size.Height ) );
      return intSize;
    }

    public override void Draw( TreeNodeAdv treeNode, DrawContext context )
    {
      ReferenceNode node = ExtractNode( treeNode );

      Rectangle bounds = context.Bounds;
      Point location = bounds.Location;

      Color color = Color.Black;
      if ( context.DrawSelection == DrawSelectionMode.Active || context.DrawSelection == DrawSelectionMode.Inactive )
      {
        context.Graphics.FillRectangle( SystemBrushes.Highlight, bounds );
        color = SystemColors.HighlightText;
      }
      // When the node is not selected, grey wins over the default black even if a selection mode
      // is set.
      if ( !view.CanBeAdded( node ) && !treeNode.IsSelected )
        color = Color.DarkGray;
      if ( context.DrawFocus )
      {
        // DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps the dotted
        // focus border inside the node's bounds.
        bounds.Height -= 1;
        bounds.Width -= 1;
        using ( Pen pen = new Pen( Color.Black ) )
        {
          pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
          context.Graphics.DrawRectangle( pen, bounds );
        }
      }

      TextRenderer.DrawText( context.Graphics, node.Text, this.font, location, color, FORMAT_FLAGS );
    }

    private static ReferenceNode ExtractNode( TreeNodeAdv treeNode )
    {
      // Returns null when the Tag is missing or of another type, which the assert reports.
      ReferenceNode node = treeNode.Tag as ReferenceNode;
      G2Debug.Assert( node != null, "treeNode.Tag is either null or not of the correct type" );
      return node;
    }
  }
}
