/*
 * Provides an abstract grid editor for a sound matrix entity. Its child entities are cells, placed
 * by a column enum and a row enum property and pointing to a wavebank resource, while per-column
 * and per-row float lists live on the matrix entity itself. Drawing paints each cell and stacks
 * its parameter labels upward from the bottom of its grid square, and the mouse handlers reuse the
 * same stacking to find which label was hit. A left press records drag state; mouse moves then
 * either nudge the hit parameter or track a move/copy target; the release closes any open value
 * command, performs the move or copy, and resets the state. Dropped wavebank resources create or
 * update the cell under the pointer, right clicks delete it, double clicks open a numeric dialog
 * for one value, and subclasses supply the property names and display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace SoundMatrixEditor
{
    /// <summary>
    /// Adds value editing, drag and drop, move/copy and tooltips on top of the base grid; concrete
    /// subclasses supply the wavebank property name, the parameter name arrays and the text shown
    /// for each parameter value.
    /// </summary>
    public abstract class SoundMatrixEditorControl : SoundMatrixEditorControlSimple
    {
        /// <summary>
        /// Bold font for parameter labels of the edited matrix; its em size is half of
        /// ParameterLabelHeight, so a label height of 20 gives a 10-point font.
        /// </summary>
        private Font parameterCellFont;
        /// <summary>
        /// Italic variant of the label font, used when DrawCells is called with isNextMatrix set.
        /// </summary>
        private Font parentParameterCellFont;
        /// <summary>
        /// Italic copy of the control font for cell names drawn with isNextMatrix set.
        /// </summary>
        private Font parentCellFont;
        /// <summary>
        /// True from a left press on a grid square outside its parameter labels until the next
        /// mouse up; while set, moves only track the target square and DrawCells outlines it in
        /// red.
        /// </summary>
        private bool moveOrCopyCell = false;
        /// <summary>
        /// Resource ID whose text the tooltip currently shows, or null when the tooltip is empty;
        /// lets the show and hide helpers skip repeated calls during mouse moves.
        /// </summary>
        private ResourceID cellTooltipID = null;
        /// <summary>
        /// Owns the tooltip component created in the constructor.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private ToolTip cellTooltip;
        /// <summary>
        /// Set by the first value change of a drag so BeginCommand runs once per drag;
        /// HandleMouseUp ends that command and clears the flag, grouping every incremental
        /// SetProperty of one drag into a single "ChangeValue" command.
        /// </summary>
        private bool changePropertyCommandStarted = false;

        /// <summary>
        /// Name of the cell property holding the wavebank ResourceID; used for drawing, tooltips,
        /// drops and move/copy.
        /// </summary>
        public abstract string GetCellWavebankPropertyName();
        /// <summary>
        /// Text for cell parameter number index; row and column headers fall back to it unless a
        /// subclass overrides the two methods below.
        /// </summary>
        public abstract string GetCellParameterDisplay(int index, float value);
        public virtual string GetRowParameterDisplay(int index, float value)
        {
            return GetCellParameterDisplay(index, value);
        }
        public virtual string GetColParameterDisplay(int index, float value)
        {
            return GetCellParameterDisplay(index, value);
        }
        /// <summary>
        /// Names of matrix entity properties, each read as a List&lt;float&gt; holding one value
        /// per column; the array index is the parameter index used for drawing and hit testing.
        /// </summary>
        public abstract string[] EntityColParameterName { get; }
        /// <summary>
        /// Same as the column names but with one value per row.
        /// </summary>
        public abstract string[] EntityRowParameterName { get; }
        public abstract string[] EntityParameterName { get; }

        /// <summary>
        /// One left-column label per row parameter.
        /// </summary>
        protected override int NumLeftColParams
        {
            get
            {
                return EntityRowParameterName.Length;
            }
        }
        /// <summary>
        /// One top-row label per column parameter.
        /// </summary>
        protected override int NumTopRowParams
        {
            get
            {
                return EntityColParameterName.Length;
            }
        }   

        /// <summary>
        /// Creates the tooltip inside the component container, enables dropping and double
        /// buffering to reduce flicker on the frequent redraws during drags, and builds the label
        /// fonts from ParameterLabelHeight.
        /// </summary>
        public SoundMatrixEditorControl()
        {
            components = new System.ComponentModel.Container();
            cellTooltip = new ToolTip(components);

            AllowDrop = true;
            DoubleBuffered = true;

            parameterCellFont = new Font(FontFamily.GenericSansSerif, ParameterLabelHeight * 0.5f, FontStyle.Bold);
            parentParameterCellFont = new Font(FontFamily.GenericSansSerif, ParameterLabelHeight * 0.5f, FontStyle.Italic);
            parentCellFont = new Font(Font, FontStyle.Italic);
        }

        /// <summary>
        /// Pads the list in place with zeros until it has at least size entries and never shrinks
        /// it; a stored list of 3 values grown to 5 becomes [a, b, c, 0, 0]. Callers use it before
        /// indexing by a column or row the stored list does not yet cover, and the same list object
        /// is then written back.
        /// </summary>
        private void GrowFloatList(List<float> list, int size)
        {
            while (list.Count < size)
            {
                list.Add(0f);
            }
        }

        /// <summary>
        /// Rounds to one decimal place: 1.26 becomes 12.6, rounds to 13 and returns about 1.3.
        /// Math.Round here sends exact midpoints to the even neighbour, so 0.25 gives 2.5, then 2,
        /// then 0.2.
        /// </summary>
        private float RoundValue(float value)
        {
            return (float)(Math.Round(value * 10d) * 0.1);
        }

        Random random = new Random();
        /// <summary>
        /// Resource IDs gathered when a drag enters the control, cleared when it leaves and placed
        /// into the grid on drop.
        /// </summary>
        List<ResourceID> draggedIDs = new List<ResourceID>();

        /// <summary>
        /// Has two modes: while a drag set up by HandleMouseDown is active it edits the pressed
        /// parameter or tracks the move/copy target and returns early; otherwise it updates the
        /// hovered square and the tooltip.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            if (dragParameter != -1 || moveOrCopyCell)
            {
                // dragParameter is 0 or more only when the press landed on a parameter label; the
                // -1 axis index then tells a column header, a row header or a cell apart.
                if (dragParameter >= 0)
                {
                    // Column header: the value lives in the matrix entity's column list at the
                    // pressed column.
                    if (dragYAxisIndex == -1)
                    {
                        object value = null;
                        string paramName = EntityColParameterName[dragParameter];
                        if (entity.TryGetPropertyValue(paramName, out value) && value != null)
                        {
                            List<float> paramList = value as List<float>;
                            GrowFloatList(paramList, numXAxisItems);
                            float paramValue = paramList[dragXAxisIndex];
                            // Upward movement raises the value by 0.1 per pixel since the last
                            // move: going from y 100 to y 90 adds 1.0, and the sum is rounded to
                            // one decimal.
                            paramValue = RoundValue(paramValue + (dragMouseY - e.Y) * 0.1f);
                            paramList[dragXAxisIndex] = paramValue;

                            if (changePropertyCommandStarted == false)
                            {
                                CommandManager.BeginCommand("ChangeValue");
                                changePropertyCommandStarted = true;
                            }
                            // The list was changed in place above and is then handed to
                            // SetProperty as the property's new value.
                            CoreEntityCommands.SetProperty(entity, paramName, paramList);

                            Invalidate();
                        }
                    }
                    else if (dragXAxisIndex == -1)
                    {
                        object value = null;
                        string paramName = EntityRowParameterName[dragParameter];
                        if (entity.TryGetPropertyValue(paramName, out value) && value != null)
                        {
                            List<float> paramList = value as List<float>;
                            GrowFloatList(paramList, numYAxisItems);
                            float paramValue = paramList[dragYAxisIndex];
                            paramValue = RoundValue(paramValue + (dragMouseY - e.Y) * 0.1f);
                            paramList[dragYAxisIndex] = paramValue;

                            if (changePropertyCommandStarted == false)
                            {
                                CommandManager.BeginCommand("ChangeValue");
                                changePropertyCommandStarted = true;
                            }
                            CoreEntityCommands.SetProperty(entity, paramName, paramList);

                            Invalidate();
                        }
                    }
                    else
                    {
                        Entity cell = GetCellFromGrid(dragXAxisIndex, dragYAxisIndex);
                        if (cell != null)
                        {
                            object paramValue = null;
                            string paramName = CellParameterName[dragParameter];
                            if (cell.TryGetPropertyValue(paramName, out paramValue) && paramValue != null)
                            {
                                // The unboxing cast requires the stored value to be a boxed float.
                                float param = (float)paramValue;
                                param = RoundValue(param + (dragMouseY - e.Y) * 0.1f);

                                if (changePropertyCommandStarted == false)
                                {
                                    CommandManager.BeginCommand("ChangeValue");
                                    changePropertyCommandStarted = true;
                                }
                                CoreEntityCommands.SetProperty(cell, paramName, param);

                                Invalidate();
                            }
                        }
                    }
                }
                else
                {
                    FindCurrentCell(e.X, e.Y);

                    Invalidate();
                }

                // Saving the position makes the next move add only the new distance, so a long
                // drag accumulates in small rounded steps.
                dragMouseX = e.X;
                dragMouseY = e.Y;

                // The tooltip is left untouched while dragging.
                return;
            }

            FindCurrentCell(e.X, e.Y);

            Invalidate();

            // Hover: show the source resource of the cell under the cursor, and clear the tooltip
            // over empty squares or cells without a source.
            bool hasTooltip = false;
            Entity cell2 = GetCellFromGrid(currentCursorCol, currentCursorRow);
            if (cell2 != null)
            {
                object value = null;
                if (cell2.TryGetPropertyValue(GetCellWavebankPropertyName(), out value))
                {
                    ResourceID id = value as ResourceID;
                    // Like drawing, the tooltip passes over a reference without a source.
                    if (id != null && id.SourceResourceID != null)
                    {
                        hasTooltip = true;
                        ShowCellTooltip(id.SourceResourceID);
                    }
                }
            }
            if (!hasTooltip)
            {
                HideCellTooltip();
            }
        }

        /// <summary>
        /// A right click deletes the cell under the cursor once the hit test has updated it.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            FindCurrentCell(e.X, e.Y);

            if (e.Button == MouseButtons.Right)
            {
                DeleteCellFromGrid(currentCursorCol, currentCursorRow);
            }
            else
            {
                Entity cell = GetCellFromGrid(dragXAxisIndex, dragYAxisIndex);
                if (cell != null)
                {
                    object value = null;
                    if (cell.TryGetPropertyValue(GetCellWavebankPropertyName(), out value))
                    {
                        ResourceID id = (ResourceID)value;
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// Draws the current matrix entity in normal colours.
        /// </summary>
        protected override void DrawCells(System.Drawing.Graphics g)
        {
            DrawCells(g, entity, false);
        }

        /// <summary>
        /// Paints each child entity whose column and row enum values both resolve to indexes and
        /// whose wavebank reference has a source; other children are not drawn. Grid indexes are
        /// offset by one square because the first column and row hold headers: with cellWidth 80 a
        /// cell at column 2 starts at x 240. isNextMatrix switches to darker fills and italic
        /// fonts.
        /// </summary>
        protected void DrawCells(Graphics g, Entity entity, bool isNextMatrix)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = System.Drawing.StringAlignment.Center;
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

            foreach (Entity child in entity.Children)
            {
                int xAxisIndex = -1;
                int yAxisIndex = -1;
                if (GetEnumPropertyValue(child, CellColPropertyName, xAxisEnumType, out xAxisIndex) == true
                    && GetEnumPropertyValue(child, CellRowPropertyName, yAxisEnumType, out yAxisIndex) == true)
                {
                    object value = null;
                    if (child.TryGetPropertyValue(GetCellWavebankPropertyName(), out value))
                    {
                        ResourceID resourceID = (ResourceID)value;
                        if (resourceID != null)
                        {
                            resourceID = resourceID.SourceResourceID;
                            if (resourceID != null)
                            {
                                // Width and height one pixel short leave a gap that shows as grid
                                // lines between squares.
                                RectangleF cellRect = new RectangleF((xAxisIndex + 1) * cellWidth, (yAxisIndex + 1) * cellHeight, cellWidth - 1, cellHeight - 1);
                                g.FillRectangle(isNextMatrix == true ? Brushes.DarkGreen : Brushes.LightGreen, cellRect);
                                // Falls back to the text after the first colon of the ID; with no
                                // colon IndexOf gives -1 and the whole text is shown.
                                string text = (resourceID.CharacteristicName != null) ? resourceID.CharacteristicName : resourceID.ToString().Substring(resourceID.ToString().IndexOf(':') + 1);
                                g.DrawString(text, isNextMatrix == true ? parentCellFont : Font, Brushes.Black, cellRect);

                                string[] cellParameters = CellParameterName;
                                for (int i = 0; i < cellParameters.Length; i++)
                                {
                                    value = null;
                                    if (child.TryGetPropertyValue(cellParameters[i], out value))
                                    {
                                        // The labels get the bottom edge of the cell square, which
                                        // is the top of the next row, and DrawParameterCell stacks
                                        // them upward from there.
                                        DrawParameterCell(g, (xAxisIndex + 1) * cellWidth, (yAxisIndex + 2) * cellHeight, GetCellParameterDisplay(i, (float)value), i, isNextMatrix, cellParameters.Length);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The outline uses the full cell size at the current cursor square, so it follows the
            // pointer during a move/copy.
            if (moveOrCopyCell)
            {
                g.DrawRectangle(System.Drawing.Pens.Red, (currentCursorCol + 1) * cellWidth, (currentCursorRow + 1) * cellHeight, cellWidth, cellHeight);
            }
        }

        /// <summary>
        /// Draws each column parameter above the bottom edge of the header row; a column beyond the
        /// stored list shows 0 without growing the list.
        /// </summary>
        protected override void DrawColumnParameters(System.Drawing.Graphics g, int colIndex)
        {
            if (entity != null)
            {
                object value = null;
                string[] paramNamesList = EntityColParameterName;
                for (int i = 0; i < paramNamesList.Length; i++)
                {
                    if (entity.TryGetPropertyValue(paramNamesList[i], out value))
                    {
                        List<float> paramsList = (List<float>)(value as List<float>);
                        float param = colIndex < paramsList.Count ? paramsList[colIndex] : 0.0f;
                        DrawParameterCell(g, (colIndex + 1) * cellWidth, cellHeight, GetColParameterDisplay(i, param), i, false, paramNamesList.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Draws each row parameter in the left header column, above the bottom edge of that row's
        /// square; missing entries show 0 as for columns.
        /// </summary>
        protected override void DrawRowParameters(System.Drawing.Graphics g, int rowIndex)
        {
            if (entity != null)
            {
                object value = null;
                string[] paramNamesList = EntityRowParameterName;
                for (int i = 0; i < paramNamesList.Length; i++)
                {
                    if (entity.TryGetPropertyValue(paramNamesList[i], out value))
                    {
                        List<float> paramsList = (List<float>)(value as List<float>);
                        float param = rowIndex < paramsList.Count ? paramsList[rowIndex] : 0.0f;
                        DrawParameterCell(g, 0, (rowIndex + 2) * cellHeight, GetRowParameterDisplay(i, param), i, false, paramNamesList.Length);
                    }
                }
            }
        }

        /// <summary>
        /// y is the bottom edge of the square; the label for index sits (numParameters - index)
        /// label heights above it, so index 0 is on top and the last index directly above the edge.
        /// With 3 parameters, label height 12 and y 100, index 0 spans 63 to 75 and index 2 spans
        /// 87 to 99.
        /// </summary>
        private void DrawParameterCell(Graphics g, int x, int y, string str, int index, bool isNextMatrix, int numParameters)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = System.Drawing.StringAlignment.Center;
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap;

            Rectangle cellRect = new System.Drawing.Rectangle(x - 1, y - 1 - (numParameters - index) * ParameterLabelHeight, cellWidth, ParameterLabelHeight);
            g.FillRectangle(isNextMatrix == true ? Brushes.DarkGray : Brushes.LightGray, cellRect);
            g.DrawRectangle(System.Drawing.Pens.DarkGray, cellRect);
            g.DrawString(str, isNextMatrix == true ? parentParameterCellFont : parameterCellFont, Brushes.Black, cellRect, stringFormat);
        }

        /// <summary>
        /// Accepts a copy only when the helper reports wavebank resource IDs, which it leaves in
        /// draggedIDs for the drop.
        /// </summary>
        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs drgevent)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            if (DragAndDropTools.TryGetResourceIDsFromDragOperation(drgevent, draggedIDs, new string[] { "wavebank" }) == true)
            {
                drgevent.Effect = DragDropEffects.Copy;
            }
        }

        protected override void OnDragLeave(System.EventArgs e)
        {
            draggedIDs.Clear();
        }

        /// <summary>
        /// Drag coordinates are in screen space, so they are converted to client space before the
        /// hit test that picks the drop square.
        /// </summary>
        protected override void OnDragOver(System.Windows.Forms.DragEventArgs drgevent)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;
            Point pt = new Point();
            pt.X = drgevent.X;
            pt.Y = drgevent.Y;
            pt = PointToClient(pt);
            FindCurrentCell(pt.X, pt.Y);
        }

        /// <summary>
        /// Drops onto the square last found during drag over.
        /// </summary>
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
        {
            AddDraggedIDs(draggedIDs);
        }

        /// <summary>
        /// Places each ID, turned into a derived "wavebank" ID, at the cursor square; nothing
        /// happens when the cursor is outside the grid, and every ID targets the same square. An
        /// existing cell just gets its wavebank property set; otherwise a new cell is created with
        /// the column and row enum items at the cursor indexes and every cell parameter set to 0.
        /// </summary>
        internal void AddDraggedIDs(List<ResourceID> draggingIDs)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            if (currentCursorCol == -1 || currentCursorRow == -1)
                return;

            foreach (ResourceID resourceID in draggingIDs)
            {
                Entity cell = GetCellFromGrid(currentCursorCol, currentCursorRow);

                ResourceID derivedResourceID = resourceID.CreateDerivedResourceID("wavebank");

                if (cell == null)
                {
                    Entity foundCellEntity = null;
                    // Scans children for one already sitting at the cursor indexes even though
                    // GetCellFromGrid returned none, so that it is replaced by the new cell.
                    foreach (Entity child in entity.Children)
                    {
                        int xAxisIndex = -1;
                        int yAxisIndex = -1;
                        if (GetEnumPropertyValue(child, CellColPropertyName, xAxisEnumType, out xAxisIndex) == true
                            && GetEnumPropertyValue(child, CellRowPropertyName, yAxisEnumType, out yAxisIndex) == true)
                        {
                            if (xAxisIndex == currentCursorCol && yAxisIndex == currentCursorRow)
                            {
                                foundCellEntity = child;
                            }
                        }
                    }

                    // create a new cell if needed
                    Entity parentEntity = entity;
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties.Add(GetCellWavebankPropertyName(), derivedResourceID);
                    // ElementAtOrDefault yields the default value instead of throwing when the
                    // index is past the enum items.
                    properties.Add(CellColPropertyName, xAxisEnumType.Items.ElementAtOrDefault(currentCursorCol));
                    properties.Add(CellRowPropertyName, yAxisEnumType.Items.ElementAtOrDefault(currentCursorRow));
                    string[] cellParameters = CellParameterName;
                    for (int i = 0; i < cellParameters.Length; i++)
                    {
                        properties.Add(cellParameters[i], 0.0f);
                    }
                    cell = CoreEntityCommands.CreateEntity(parentEntity, CellTypeID, "Cell", properties, true, null);
                    G2Debug.Assert(cell != null);

                    // delete found cell
                    if (foundCellEntity != null)
                    {
                        CoreEntityCommands.DeleteEntity(foundCellEntity);
                    }
                }
                else
                {
                    cell.SetPropertyValue(GetCellWavebankPropertyName(), derivedResourceID);
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Runs on every release: first closes a value command opened by OnMouseMove so one drag
        /// becomes one command, then finishes a move/copy, and last clears the drag state and
        /// moveOrCopyCell whether or not anything changed.
        /// </summary>
        protected override void HandleMouseUp(object sender, MouseEventArgs e)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            if (changePropertyCommandStarted == true)
            {
                CommandManager.EndCommand();
                changePropertyCommandStarted = false;
            }

            FindCurrentCell(e.X, e.Y);

            if (moveOrCopyCell == true)
            {
                // The move/copy happens only when released on a grid square other than the one
                // pressed.
                if (currentCursorCol >= 0 && currentCursorRow >= 0
                    && (currentCursorCol != dragXAxisIndex || currentCursorRow != dragYAxisIndex)
                    )
                {
                    Entity cell = GetCellFromGrid(dragXAxisIndex, dragYAxisIndex);
                    if (cell != null)
                    {
                        CommandManager.BeginCommand("Move/copy cells");
                        // Cells at the target are collected before the copy is created, so the new
                        // cell itself never lands in the delete list.
                        List<Entity> foundCellEntities = new List<Entity>();
                        foreach (Entity child in entity.Children)
                        {
                            int xAxisIndex = -1;
                            int yAxisIndex = -1;
                            if (GetEnumPropertyValue(child, CellColPropertyName, xAxisEnumType, out xAxisIndex) == true
                                && GetEnumPropertyValue(child, CellRowPropertyName, yAxisEnumType, out yAxisIndex) == true)
                            {
                                if (xAxisIndex == currentCursorCol && yAxisIndex == currentCursorRow)
                                {
                                    foundCellEntities.Add(child);
                                }
                            }
                        }

                        // create a new cell at the target position
                        Entity parentEntity = entity;
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        // The copy takes the source cell's wavebank reference and every cell
                        // parameter value, with the target's column and row items.
                        properties.Add(GetCellWavebankPropertyName(), cell.GetPropertyValue(GetCellWavebankPropertyName()));
                        properties.Add(CellColPropertyName, xAxisEnumType.Items.ElementAtOrDefault(currentCursorCol));
                        properties.Add(CellRowPropertyName, yAxisEnumType.Items.ElementAtOrDefault(currentCursorRow));
                        string[] cellParameters = CellParameterName;
                        for (int i = 0; i < cellParameters.Length; i++)
                        {
                            properties.Add(cellParameters[i], cell.GetPropertyValue(cellParameters[i]));
                        }
                        Entity newCell = CoreEntityCommands.CreateEntity(parentEntity, CellTypeID, "Cell", properties, true, null);
                        G2Debug.Assert(newCell != null);

                        // delete orignial cell if no shift key is pressed
                        if ((Control.ModifierKeys & Keys.Shift) == 0x0)
                        {
                            foundCellEntities.Add(cell);
                        }

                        // deleted found entities
                        if (foundCellEntities.Count > 0)
                        {
                            // The deletes go through the DOM service's current scene, all inside
                            // the "Move/copy cells" command begun above.
                            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                            CoreEntityCommands.DeleteEntities(domService.CurrentScene, foundCellEntities);
                        }

                        CommandManager.EndCommand();
                    }


                }
            }

            dragParameter = -1;
            dragXAxisIndex = -1;
            dragYAxisIndex = -1;
            moveOrCopyCell = false;
            Invalidate();
        }

        /// <summary>
        /// Skips SetToolTip when the same ID is already shown, since this runs on every mouse move.
        /// </summary>
        private void ShowCellTooltip(ResourceID id)
        {
            if (cellTooltipID == id)
            {
                return;
            }
            cellTooltipID = id;

            cellTooltip.SetToolTip(this, id.ToString());
        }

        /// <summary>
        /// Clearing the text hides the tooltip; calls while nothing is shown do nothing.
        /// </summary>
        private void HideCellTooltip()
        {
            if (cellTooltipID == null)
            {
                return;
            }
            cellTooltipID = null;
            cellTooltip.SetToolTip(this, "");
        }

        /// <summary>
        /// Left press only: records the pressed square and pointer position and decides between
        /// editing a parameter and moving or copying a cell. The corner square, where both indexes
        /// are -1, starts nothing.
        /// </summary>
        protected override void HandleMouseDown(object sender, MouseEventArgs e)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            FindCurrentCell(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                dragParameter = -1;
                dragXAxisIndex = -1;
                dragYAxisIndex = -1;

                // Distance from the bottom edge of the pressed square, counted upward: with
                // cellHeight 60 and y 115, 115 % 60 is 55 and the result is 4.
                int revModY = (cellHeight - 1) - (e.Y % cellHeight);

                if (currentCursorRow != -1 || currentCursorCol != -1)
                {
                    dragXAxisIndex = currentCursorCol == -1 ? -1 : currentCursorCol;
                    dragYAxisIndex = currentCursorRow == -1 ? -1 : currentCursorRow;
                    dragMouseX = e.X;
                    dragMouseY = e.Y;

                    // Stays 0 on an empty cell square, so a press there only sets moveOrCopyCell.
                    int numParams = 0;

                    // check if it is a cell header, row or cell
                    if (currentCursorCol == -1)
                    {
                        // it is a row
                        numParams = EntityRowParameterName.Length;
                    }
                    else if (currentCursorRow == -1)
                    {
                        // it is a column
                        numParams = EntityColParameterName.Length;
                    }
                    else if (GetCellFromGrid(currentCursorCol, currentCursorRow) != null)
                    {
                        numParams = CellParameterName.Length;
                    }

                    moveOrCopyCell = true;
                    if (numParams > 0)
                    {
                        // Labels stack upward from the bottom, so the count from the bottom is
                        // turned back into a parameter index: with label height 12 and revModY 4,
                        // cellIndex is 0 and the bottom label, index numParams - 1, is chosen. A
                        // press above the labels keeps moveOrCopyCell set.
                        int cellIndex = revModY / ParameterLabelHeight;
                        if (cellIndex < numParams)
                        {
                            dragParameter = numParams - 1 - cellIndex;
                            moveOrCopyCell = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A left double click without Ctrl opens a numeric dialog for the parameter label under
        /// the pointer, using the same bottom-up hit test as HandleMouseDown.
        /// </summary>
        protected override void HandleMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (DesignMode || entity == null || AreTypeEnumsLoaded() == false)
                return;

            FindCurrentCell(e.X, e.Y);

            if (currentCursorCol == -1 && currentCursorRow == -1)
                return;

            if (e.Button == MouseButtons.Left && (Control.ModifierKeys & Keys.Control) == 0x0)
            {
                int revModY = (cellHeight - 1) - (e.Y % cellHeight);

                // find number of parameters
                int numParams = 0;

                // check if it is a cell header, row or cell
                if (currentCursorCol == -1)
                {
                    // it is a row
                    numParams = EntityRowParameterName.Length;
                }
                else if (currentCursorRow == -1)
                {
                    // it is a column
                    numParams = EntityColParameterName.Length;
                }
                else if (GetCellFromGrid(currentCursorCol, currentCursorRow) != null)
                {
                    numParams = CellParameterName.Length;
                }

                if (numParams > 0)
                {
                    int cellIndex = revModY / ParameterLabelHeight;
                    if (cellIndex >= 0 && cellIndex < numParams)
                    {
                        cellIndex = numParams - 1 - cellIndex;

                        List<float> paramsList = null;
                        string editText = null;

                        // The cell is checked first; header lists are grown so the indexed entry
                        // exists, and the same list object is written back after the edit.
                        Entity cellEntity = GetCellFromGrid(currentCursorCol, currentCursorRow);
                        if (cellEntity != null)
                        {
                            object paramValue = null;
                            if (cellEntity.TryGetPropertyValue(CellParameterName[cellIndex], out paramValue) && paramValue != null)
                            {
                                float param = (float)paramValue;
                                editText = param.ToString();
                            }
                        }
                        else if (currentCursorCol == -1)
                        {
                            object value = null;
                            if (cellIndex < EntityRowParameterName.Length && entity.TryGetPropertyValue(EntityRowParameterName[cellIndex], out value) && value != null)
                            {
                                paramsList = (List<float>)(value as List<float>);
                                GrowFloatList(paramsList, numYAxisItems);
                                float param = paramsList[currentCursorRow];
                                editText = param.ToString();
                            }
                        }
                        else if (currentCursorRow == -1)
                        {
                            object value = null;
                            if (cellIndex < EntityColParameterName.Length && entity.TryGetPropertyValue(EntityColParameterName[cellIndex], out value) && value != null)
                            {
                                paramsList = (List<float>)(value as List<float>);
                                GrowFloatList(paramsList, numXAxisItems);
                                float param = paramsList[currentCursorCol];
                                editText = param.ToString();
                            }
                        }

                        if (editText != null)
                        {
                            NumericInputDialog dialog = new NumericInputDialog();
                            dialog.EditText = editText;
                            float param = 0.0f;
                            bool validParam = false;
                            // Reopens the dialog after each unparsable entry until parsing
                            // succeeds or the dialog closes with a result other than OK;
                            // float.TryParse uses the current culture.
                            while (validParam == false)
                            {
                                DialogResult result = dialog.ShowDialog(this);
                                if (result != System.Windows.Forms.DialogResult.OK)
                                    break;
                                validParam = float.TryParse(dialog.EditText, out param);
                                if (validParam == false)
                                {
                                    MessageBox.Show("Invalid input format!");
                                }
                            }

                            if (validParam == true)
                            {
                                // A cell takes the float directly; for headers the edited entry is
                                // stored and the whole list is set on the matrix entity.
                                if (cellEntity != null)
                                {
                                    cellEntity.SetPropertyValue(CellParameterName[cellIndex], param);
                                }
                                else
                                {
                                    if (currentCursorCol == -1)
                                    {
                                        paramsList[currentCursorRow] = param;
                                        entity.SetPropertyValue(EntityRowParameterName[cellIndex], paramsList);
                                    }
                                    else if (currentCursorRow == -1)
                                    {
                                        paramsList[currentCursorCol] = param;
                                        entity.SetPropertyValue(EntityColParameterName[cellIndex], paramsList);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
