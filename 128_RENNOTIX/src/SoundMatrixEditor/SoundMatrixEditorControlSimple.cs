/*
 * Abstract panel that draws a matrix: a header row of X-axis enum item names, a header column of
 * Y-axis enum item names, and cells for child entities whose column and row enum properties match
 * a grid position. SetEntity triggers LoadEnumNames, which obtains the DOM service once, loads
 * both enum types' item names and fixes the control size through CalculateGridBounds. Mouse moves
 * and drags map pixels to a cursor cell that painting highlights. Subclasses supply the type IDs,
 * property names, cell drawing and mouse handlers. Document and hierarchy events clear the entity
 * when its scene is replaced or it is removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.EntityCommands;
using System.Linq;

namespace SoundMatrixEditor
{
	/// <summary>
	/// Grid index 0 on each axis is the header, so item i occupies pixel cell i + 1.
	/// </summary>
	public abstract class SoundMatrixEditorControlSimple : Panel
	{
		// Numbers of elements in both axis'
		protected int numXAxisItems;
		protected int numYAxisItems;
		// individual cell width /height
		protected int cellWidth;
		protected int cellHeight;

		/// <summary>
		/// -1 means the pointer is over a header or outside the item cells.
		/// </summary>
		protected int currentCursorRow; // clamped to -1 - numYAxisItems			
		protected int currentCursorCol; // clamped to -1 - numXAxisItems			

		// font for selected items
		protected Font currentSelectionFont;
		protected IDOMService dom;
		protected Entity entity;
		private Scene currentScene;

		protected string[] xAxisLabels;
		protected string[] yAxisLabels;

		protected EnumType xAxisEnumType;
		protected EnumType yAxisEnumType;

    private ResourceID cellTooltipID;
    private System.ComponentModel.Container components;
    private ToolTip cellTooltip;

    private System.Random random = new System.Random();

    // Override these function in child class
    public abstract ResourceID XAxisTypeID { get; }
    public abstract ResourceID YAxisTypeID {get;}
    public abstract ResourceID CellTypeID { get; }
    public abstract string[] CellParameterName { get; }
    public abstract string CellColPropertyName { get; }
    public abstract string CellRowPropertyName { get; }
    // provide implementation.
    protected abstract void DrawCells(Graphics g);
    protected abstract void HandleMouseDown(object sender, MouseEventArgs e);
    protected abstract void HandleMouseDoubleClick(object sender, MouseEventArgs e);
    
    // Override these override draw position and size of graphics
    protected virtual int MinCellWidth { get { return 110;} }
    /// <summary>
    /// Grows with the parameter count, e.g. two parameter names give 37 + 14 * 2 = 65.
    /// </summary>
    protected virtual int MinCellHeight { get { return 37 + ParameterLabelHeight*CellParameterName.Length; } }

    // Override these to change parameter drawing in columns. 
    protected virtual int ParameterLabelHeight { get { return 14; } }
    protected virtual int ParameterCellMarginX{get { return 4; }}
    protected virtual int ParameterCellMarginY { get { return 2; } }
    protected virtual int NumLeftColParams { get { return 0; } }
    protected virtual int NumTopRowParams { get { return 0; } }

    /// <summary>
    /// -1 means no drag is in progress; HandleMouseUp resets all three.
    /// </summary>
    protected int dragParameter = -1;
    protected int dragXAxisIndex = -1;
    protected int dragYAxisIndex = -1;
    protected int dragMouseX;
    protected int dragMouseY;
    public SoundMatrixEditorControlSimple()
		{
      components = new System.ComponentModel.Container();
      // The tooltip is registered with the components container.
      cellTooltip = new System.Windows.Forms.ToolTip(this.components);

      AllowDrop = true;
			DoubleBuffered = true;

			currentSelectionFont = new Font(Font, FontStyle.Bold);
      // Handlers are wired to abstract or virtual methods, so subclasses receive these events
      // without subscribing themselves.
      MouseDown               += new MouseEventHandler(HandleMouseDown);
      MouseDoubleClick += new MouseEventHandler(HandleMouseDoubleClick);
      MouseUp += new MouseEventHandler(HandleMouseUp);
		}

    #region ***** Initialisation *****
    /// <summary>
    /// A null entity sets the size to the current MinimumSize; loaded labels are kept for the next
    /// entity.
    /// </summary>
    public virtual void SetEntity(Entity ent)
    {
      entity = ent;
      if (entity != null)
      {
        LoadEnumNames();
      }
      else
        Size = MinimumSize;

      Invalidate();
    }

    /// <summary>
    /// Both counts stay zero until labels load, and this check guards painting, mouse handling and
    /// cell lookup.
    /// </summary>
    protected bool AreTypeEnumsLoaded()
    {
      return numXAxisItems > 0 && numYAxisItems > 0;
    }

    public void LoadEnumNames()
    {
      // dom is non-null after the first call, so the subscription happens once; the immediate call
      // hooks the current scene.
      if (!DesignMode && dom == null)
      {
        dom = ServiceManager.Instance.GetServiceInstance<IDOMService>();
        dom.CurrentDocumentChanged += OnCurrentDocumentChanged;
        OnCurrentDocumentChanged(dom.CurrentDocument);
      }
      
      // Labels are cached, and once both axes have items later calls return here without resizing.
      if (AreTypeEnumsLoaded())
        return;

      if(xAxisLabels == null)
        xAxisLabels = GetXAxisLabels();
      numXAxisItems = xAxisLabels == null ? 0 : xAxisLabels.Length;

      if(yAxisLabels == null)
        yAxisLabels = GetYAxisLabels();
      numYAxisItems = yAxisLabels == null ? 0 : yAxisLabels.Length;

      // we know all entries, so adjust the size
      AdjustSize();
      Invalidate();
    }
    /// <summary>
    /// In design mode it returns placeholders "ColParam0", "ColParam1" and so on, sized by the
    /// current numXAxisItems. Otherwise it loads the X-axis type through TypeInfoManager, keeps it
    /// in xAxisEnumType for later property lookups and returns its item names, or null when the map
    /// entry is null.
    /// </summary>
    public string[] GetXAxisLabels()
    {
      if (DesignMode)
      {
        var labels = new string[numXAxisItems];
        for (int i = 0; i < numXAxisItems; i++)
          labels[i] = "ColParam" + i;
        return labels;
      }

      Set<ResourceID> types = new Set<ResourceID>();
      types.Add(XAxisTypeID);
      var map = RENNOTIX.Tools.Editor.Model.TypeInfoManager.LoadTypes(types);

      DynamicType kind;
      kind = map[XAxisTypeID];
      if(kind != null)
      {
        xAxisEnumType = (kind as EnumType);
        List<string> labels = xAxisEnumType.ItemNames;
        return labels.ToArray();
      }
      return null;
    }
    
    /// <summary>
    /// Same as GetXAxisLabels for the Y axis, filling yAxisEnumType.
    /// </summary>
    public string[] GetYAxisLabels()
    {
      if (DesignMode)
      {
        var labels = new string[numYAxisItems];
        for (int i = 0; i < numYAxisItems; i++)
          labels[i] = "RowParam" + i;
        return labels;
      }

      Set<ResourceID> types = new Set<ResourceID>();
      types.Add(YAxisTypeID);
      var map = RENNOTIX.Tools.Editor.Model.TypeInfoManager.LoadTypes(types);

      DynamicType kind;
      kind = map[YAxisTypeID];
      if(kind != null)
      {
        yAxisEnumType = (kind as EnumType);
        List<string> labels = yAxisEnumType.ItemNames;
        return labels.ToArray();
      }
      return null;
    }
    #endregion

    private void AdjustSize()
    {
      RectangleF rct = CalculateGridBounds();
      // Equal minimum and maximum pin the control to exactly the grid size.
      MaximumSize = Rectangle.Round(rct).Size;
      MinimumSize = Rectangle.Round(rct).Size;
      Size        = MinimumSize;
    }
    #region ***** Mouse Interaction and Group Drag ******

    /// <summary>
    /// Integer division maps pixels to cells, e.g. with cellWidth 122, x = 300 gives 300 / 122 - 1
    /// = 1, the second X item, and x below 122 gives -1, the header. The comparison uses unclamped
    /// values, so positions past the last item can trigger a repaint even when the cursor is
    /// already -1.
    /// </summary>
    protected void FindCurrentCell(int x, int y)
		{
			int newCol = (x/cellWidth) - 1;
			int newRow = (y/ cellHeight) - 1;

			if(currentCursorRow != newRow || currentCursorCol != newCol) // only invalidate if its necessary
			{
        //Clamp to valid selection
        if (newCol < 0 || newCol >= numXAxisItems)
          newCol = -1;
        if (newRow < 0 || newRow >= numYAxisItems)
          newRow = -1;

        currentCursorRow = newRow;
        currentCursorCol = newCol;

        Invalidate();
      }
    }
    // for float precision errors
    private float RoundValue(float value)
    {
      // Rounds to one decimal, e.g. 2.349 * 10 = 23.49 rounds to 23, giving 2.3.
      return (float)(Math.Round(value * 10d) * 0.1);
    }

		protected override void OnMouseMove(MouseEventArgs e)
		{
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return;

      FindCurrentCell(e.X, e.Y);

      // Repaints on every move, even when FindCurrentCell left the cursor unchanged.
      Invalidate();
		}

	  protected override void OnMouseClick(MouseEventArgs e)
		{
		}
		
		#endregion

    /// <summary>
    /// Draw order matters: background, then headers, then grid lines and cursor highlights, then
    /// subclass cells on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (entity == null)
        e.Graphics.DrawString("No entity set", Font, Brushes.Black, ClientRectangle, new StringFormat { Alignment = StringAlignment.Center });
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return;

      DrawBackground(e.Graphics, this.Bounds);

      DrawLeftColumn(e.Graphics);
      DrawTopRow(e.Graphics);
      DrawCellGrid(e.Graphics);
      
      DrawCells(e.Graphics);
		}

    /// <summary>
    /// Converts a stored enum text value to its item index. It returns true with -1 when the text
    /// is not an item name; exceptions from a value that is not a SerializedValue are swallowed and
    /// give false with -1.
    /// </summary>
    protected bool GetEnumPropertyValue(Entity ent, string propertyName, EnumType enumType, out int outValue)
    {
      object value = null;
      if (ent.TryGetPropertyValue(propertyName, out value))
      {
        var val = value as SerializedValue;
        try
        {
          outValue = enumType.ItemNames.IndexOf(val.Content);
          return true;
        }
        catch (Exception) { }
      }
      outValue = -1;
      return false;
    }

    /// <summary>
    /// Linear scan of every direct child, returning the first whose column and row values both
    /// match.
    /// </summary>
    protected Entity GetCellFromGrid(int colIndex, int rowIndex)
    {
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return null;

      int col;
      int row;

      //go through entity and get all children of cell type and check if their props match grid
      foreach (Entity child in entity.Children)
      {

        col = -1;
        row = -1;
        if (GetEnumPropertyValue(child, CellColPropertyName, xAxisEnumType, out col) && 
            GetEnumPropertyValue(child, CellRowPropertyName, yAxisEnumType, out row) &&
            colIndex == col &&
             rowIndex == row)
        {
          return child;
        }
       
      }
      return null;
    }

    /// <summary>
    /// Deletes at most one child per call, the first match, then stops enumerating.
    /// </summary>
    protected void DeleteCellFromGrid(int colIndex, int rowIndex)
    {
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return;

      int col;
      int row;

      //go through entity and get all children of cell type and check if their props match grid
      foreach (Entity child in entity.Children)
      {

        col = -1;
        row = -1;
        if (GetEnumPropertyValue(child, CellColPropertyName, xAxisEnumType, out col) &&
            GetEnumPropertyValue(child, CellRowPropertyName, yAxisEnumType, out row) &&
            colIndex == col &&
             rowIndex == row)
        {
          CoreEntityCommands.DeleteEntity(child);
          Invalidate();
          break;
        }

      }
      return;
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribing from both events releases the DOM service's and scene's references to this
        // control.
        if (dom != null)
          dom.CurrentDocumentChanged -= OnCurrentDocumentChanged;
        if (currentScene != null)
        {
          currentScene.HierarchyChanged -= OnHierarchyChanged;
          currentScene = null;
        }
      }
      base.Dispose(disposing);
    }
    #region ***** Event Handling *****
    /// <summary>
    /// A null document yields a null scene. The entity is cleared only when a previous scene was
    /// hooked, since it belonged to that scene.
    /// </summary>
    private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
    {
      var newCurrentScene = newCurrentDocument?.SceneEntity;
      if (currentScene != null)
      {
        currentScene.HierarchyChanged -= OnHierarchyChanged;
        SetEntity(null);
      }
      currentScene = newCurrentScene;
      if (currentScene != null)
      {
        currentScene.HierarchyChanged += OnHierarchyChanged;
      }
    }
    /// <summary>
    /// Reacts only to removals, clearing the entity when it or one of its ancestors is among the
    /// removed entities.
    /// </summary>
    private void OnHierarchyChanged(
    EntitySceneData.HierarchyChangeType changeType,
    Entity oldParent,
    Entity newParent,
    IEnumerable<Entity> entities)
    {
      if (changeType == EntitySceneData.HierarchyChangeType.Remove && entity != null)
      {
        if (!entities.Contains(entity) && !entities.Any(en => entity.IsSelfOrDescendantOf(en)))
        {
          return;
        }
        //clear any instance
        SetEntity(null);
      }
    }
		#endregion

    protected void DrawCellGrid(Graphics g)
    {
      RectangleF rct;
      // highlight col
      if (currentCursorCol >= 0)
      {
        // Highlight bands start one cell in from the top and left to skip the headers, and run to
        // the panel edge.
        rct = new RectangleF((currentCursorCol+1) * cellWidth, cellHeight+1, cellWidth - 1, Height - cellHeight);
        g.FillRectangle(Brushes.LightYellow, rct);
      }
      // highlight row
      if (currentCursorRow >= 0)
      {
        rct = new RectangleF(cellWidth + 1, (currentCursorRow + 1) * cellHeight, Width - cellWidth, cellHeight);
        g.FillRectangle(Brushes.LightYellow, rct);
      }

			// Draws numXAxisItems + 1 vertical lines one pixel left of each cell boundary, e.g. 3
			// items at width 122 give lines at 121, 243, 365 and 487 in a 488-pixel-wide panel.
			int xPos = cellWidth;
			for(int x = 0; x <= numXAxisItems; x++)
			{
				g.DrawLine(Pens.DarkGray, xPos-1, 0, xPos-1, Height);
				xPos += cellWidth;
			}
		
			int yPos = cellHeight;
			for(int y = 0; y <= numYAxisItems; y++)
			{
				g.DrawLine(Pens.DarkGray, 0, yPos-1, Bounds.Width, yPos-1);
				yPos += cellHeight;
			}
		}
		
		/// <summary>
		/// Shows only the text after the first '_', e.g. "GROUP_Wood" becomes "Wood"; with no '_'
		/// IndexOf returns -1 and the whole name is shown.
		/// </summary>
		protected virtual void DrawTopRow(Graphics g)
		{
			StringFormat sf = new StringFormat
			{
				Alignment = StringAlignment.Center, 
				LineAlignment = StringAlignment.Center, 
				FormatFlags = StringFormatFlags.NoWrap
			};

			RectangleF labelRct = new RectangleF(0f, 3f, cellWidth, cellHeight);

			int xPos = cellWidth;
			int yPos = 0;

			g.FillRectangle(Brushes.LightGray, xPos, 0, Width - xPos, cellHeight);
            
			for(int x=0;x<numXAxisItems;x++)
			{
				if(currentCursorCol == x)
          g.FillRectangle(Brushes.Azure, xPos, yPos, cellWidth, cellHeight);

        labelRct.X = xPos;
        // Shrinks the label area to leave room for parameters drawn by DrawColumnParameters, e.g.
        // 65 - 2 * 14 = 37. It is restored afterwards because the rectangle is reused for every
        // column.
        labelRct.Height    -= NumTopRowParams * ParameterLabelHeight;           
        g.DrawString(xAxisLabels[x].Substring(xAxisLabels[x].IndexOf('_') + 1), 
          currentCursorCol == x ? currentSelectionFont : Font, Brushes.Black, 
          labelRct,sf);
        labelRct.Height    += NumTopRowParams * ParameterLabelHeight;
        ControlPaint.DrawBorder3D(g, xPos, yPos, cellWidth, cellHeight, Border3DStyle.RaisedOuter);
        DrawColumnParameters(g, x);
        xPos += cellWidth;
      }
		}
		
		/// <summary>
		/// Same label handling as DrawTopRow for the Y axis, with the label narrowed by
		/// ParameterCellMarginX and no 3D border.
		/// </summary>
		protected void DrawLeftColumn(Graphics g)
		{
			StringFormat sf = new StringFormat 
			{
				Alignment = StringAlignment.Center, 
				LineAlignment = StringAlignment.Center, 
				FormatFlags = StringFormatFlags.NoWrap
			};

			RectangleF labelRct = new RectangleF(0f, 3f, cellWidth - ParameterCellMarginX, cellHeight);
            
			int xPos = 0;
			int yPos = cellHeight;

			g.FillRectangle(Brushes.LightGray, xPos, yPos, cellWidth, Height - cellHeight);
            
			for(int y=0;y<numYAxisItems;y++)
			{
				if(currentCursorRow == y)
          g.FillRectangle(Brushes.Azure, xPos, yPos, cellWidth, cellHeight);

        labelRct.Y = yPos;
        labelRct.Height -= NumLeftColParams * ParameterLabelHeight;
        g.DrawString(yAxisLabels[y].Substring(yAxisLabels[y].IndexOf('_') + 1),
          currentCursorRow == y ? currentSelectionFont : Font, Brushes.Black, 
          labelRct, sf);
        labelRct.Height += NumLeftColParams * ParameterLabelHeight;
        DrawRowParameters(g, y);
        yPos += cellHeight;
			}
		}

    protected virtual void DrawColumnParameters(Graphics g, int colIndex) { }
    protected virtual void DrawRowParameters(Graphics g, int rowIndex) { }

    /// <summary>
    /// Also sets cellWidth and cellHeight, which FindCurrentCell divides by, so this must run
    /// through AdjustSize before any mouse handling. With defaults, width is 110 + 4 * 3 = 122 and
    /// height is the larger of Font.Height + 6 and MinCellHeight; e.g. 3 X items give (3 + 1) * 122
    /// = 488.
    /// </summary>
    protected RectangleF CalculateGridBounds()
    {
      RectangleF rct = new RectangleF();

      cellWidth = Math.Max(MinCellWidth + (ParameterCellMarginX*3), MinCellWidth);
      rct.Width = (numXAxisItems + 1) * cellWidth;

      cellHeight = Math.Max(Font.Height + (ParameterCellMarginY*3), MinCellHeight);
      rct.Height = (numYAxisItems + 1) * cellHeight;

      return rct;
    } 

    protected void DrawBackground(Graphics g, RectangleF bounds)
    {
      // Fills only the cell area to the right of and below the headers.
      g.FillRectangle(Brushes.Beige, cellWidth, cellHeight, bounds.Width - cellWidth, bounds.Height - cellHeight);
    }
    
    protected override void OnDragOver(DragEventArgs drgevent)
    {
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return;

      // Drag event coordinates are in screen space and must be converted to client coordinates
      // before cell lookup.
      Point p = new Point();
      p.X = drgevent.X;
      p.Y = drgevent.Y;
      p = PointToClient(p);

      FindCurrentCell(p.X, p.Y);
    }
    /// <summary>
    /// Ends any drag by clearing the drag indices and updates the cursor cell at the release point.
    /// </summary>
    protected virtual void HandleMouseUp(object sender, MouseEventArgs e)
    {
      if (this.DesignMode || entity == null || !AreTypeEnumsLoaded())
        return;
      // group move
      FindCurrentCell(e.X, e.Y);
      dragParameter = -1;
      dragXAxisIndex = -1;
      dragYAxisIndex = -1;
      this.Invalidate();
    }
    
    #region tooltip functions
    private void ShowCellTooltip(ResourceID id)
    {
      // Skips re-setting the same text while the pointer stays on one cell's ID.
      if (cellTooltipID == id)
        return;

      cellTooltipID = id;
      cellTooltip.SetToolTip(this, id.ToString());
    }

    private void HideCellTooltip()
    {
      // A null ID means no tooltip is currently shown.
      if (cellTooltipID == null)
        return;

      cellTooltipID = null;
      cellTooltip.SetToolTip(this, "");
    }
#endregion
  }
}
//SoundMatrixEditor
