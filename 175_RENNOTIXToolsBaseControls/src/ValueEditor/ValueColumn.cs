/*
 * Describes one column of a value editor and keeps the owning editor control informed of changes
 * to it. Each setter stores its value and, only while the column is attached, reports the change.
 * Text, alignment, width, visibility and property name go through OnColumnChanged with a
 * ChangeType. Colors and bevel only invalidate the control. ValueColumnCollection owns attachment:
 * inserting a column sets its editorControl to the collection's control, and removing, clearing or
 * replacing one sets it back to null. Every structural change calls OnColumnsCollectionChanged.
 * The collection also looks columns up by property name, enumerates visible columns and sums
 * visible widths and minimum widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    [DesignTimeVisible(false)]
    public class ValueColumn : Component
    {
        /// <summary>
        /// Set and cleared only by ValueColumnCollection; while it is null the column is detached
        /// and every notification and invalidation is skipped.
        /// </summary>
        internal ValueEditorControl editorControl;
        /// <summary>
        /// Lower bound of the Width clamp; the upper bound is fixed at 2000.
        /// </summary>
        private int minWidth              = 4;
        private int width                 = 100;
        private String propertyName       = "";
        private String text               = "";
        private bool visible              = true;
        /// <summary>
        /// Transparent here and in foreColor means "inherit": the getters then resolve the color
        /// from the editor control, and ShouldSerialize reports no custom value.
        /// </summary>
        private Color backColor           = Color.Transparent;
        private Color foreColor           = Color.Transparent;
        private bool drawBevel;
        private ColumnAlignment alignment;
        private bool showInfoTips;
        ////////////////////////////////////////////////////////////////////////

        public ValueColumn() : this("", "New Column")
        {
        }

        /// <summary>
        /// The parameterless constructor passes an empty property name and "New Column" as header
        /// text.
        /// </summary>
        public ValueColumn(String propertyName, String displayName)
        {
            this.propertyName = propertyName;
            text              = displayName;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ValueEditorControl EditorControl
        {
            get
            {
                return editorControl;
            }
        }

        public String PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                propertyName = value;
                // Header text falls back to the property name only while it is still empty, so a
                // text set earlier survives later property name changes.
                if (text == "")
                {
                    text = propertyName;
                }

                // Content is reported even when the name is unchanged, because the setter has no
                // equality check.
                NotifyEditorControl(ChangeType.Content);
            }
        }

        public String Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                NotifyEditorControl(ChangeType.Display);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Index
        {
            get
            {
                // Returns -1 when detached; otherwise a linear IndexOf over the owning control's
                // Columns.
                return editorControl != null ? editorControl.Columns.IndexOf(this) : -1;
            }
        }

        [DefaultValue(100)]
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // Clamps into [minWidth, 2000]: with minWidth 4, a value of 1 becomes 4 and 5000
                // becomes 2000. Size is reported only when the clamped result differs from the
                // stored width.
                var newWidth = Math.Max(minWidth, Math.Min(2000, value));
                if (newWidth != width)
                {
                    width = newWidth;
                    NotifyEditorControl(ChangeType.Size);
                }
            }
        }

        [DefaultValue(true)]
        public bool Visible
        {
            get
            {
                // A column whose property is the control's EditedProperty reads as visible even
                // when hidden. The stored flag stays false, so the setter compares against the
                // flag, not this getter.
                return visible || (editorControl != null && editorControl.EditedProperty == propertyName);
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyEditorControl(ChangeType.Size);
                }
            }
        }

        [DefaultValue(typeof(ColumnAlignment), "Left")]
        public ColumnAlignment Alignment
        {
            get
            {
                return alignment;
            }
            set
            {
                if (value != alignment)
                {
                    alignment = value;
                    NotifyEditorControl(ChangeType.Display);
                }
            }
        }

        public Color BackColor
        {
            get
            {
                // Transparent resolves to the control's BackColor, or SystemColors.Window while
                // detached, so assigning Transparent reverts to inheriting.
                if (backColor == Color.Transparent)
                {
                    return editorControl == null ? SystemColors.Window : editorControl.BackColor;
                }
                return backColor;
            }
            set
            {
                // Compared with the stored field, not the resolved color, so setting the inherited
                // color explicitly still counts as a change.
                if (value != backColor)
                {
                    backColor = value;
                    InvalidateEditorControl();
                }
            }
        }

        /// <summary>
        /// ShouldSerializeBackColor and ResetBackColor follow the designer naming pattern: only a
        /// non-Transparent color is serialized, and reset restores inheritance.
        /// </summary>
        public bool ShouldSerializeBackColor()
        {
            return backColor != Color.Transparent;
        }

        public void ResetBackColor()
        {
            BackColor = Color.Transparent;
        }

        public Color ForeColor
        {
            get
            {
                // Same inheritance as BackColor, with SystemColors.WindowText as the detached
                // fallback.
                if (foreColor == Color.Transparent)
                {
                    return editorControl == null ? SystemColors.WindowText : editorControl.ForeColor;
                }
                return foreColor;
            }
            set
            {
                if (value != foreColor)
                {
                    foreColor = value;
                    InvalidateEditorControl();
                }
            }
        }

        public bool ShouldSerializeForeColor()
        {
            return foreColor != Color.Transparent;
        }

        public void ResetForeColor()
        {
            ForeColor = Color.Transparent;
        }

        [DefaultValue(false)]
        public bool DrawBevel
        {
            get
            {
                return drawBevel;
            }
            set
            {
                if (value != drawBevel)
                {
                    drawBevel = value;
                    InvalidateEditorControl();
                }
            }
        }

        /// <summary>
        /// Cells of this column are drawn as enabled even on disabled nodes.
        /// </summary>
        [DefaultValue(false)]
        public bool AlwaysEnabled { get; set; }

        /// <summary>
        /// Unlike the other settable properties, this one neither notifies nor invalidates the
        /// control.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowInfoTips
        {
            get
            {
                return showInfoTips;
            }
            set
            {
                showInfoTips = value;
            }
        }

        internal int MinWidth
        {
            get
            {
                return minWidth;
            }
            set
            {
                minWidth = value;
                // Raising the minimum above the current width widens the column through the Width
                // setter and its Size notification. Lowering the minimum never shrinks the column.
                Width = Math.Max(width, minWidth);
            }
        }

        internal bool CustomBackColor
        {
            get
            {
                return backColor != Color.Transparent;
            }
        }

        internal bool CustomForeColor
        {
            get
            {
                return foreColor != Color.Transparent;
            }
        }

        /// <summary>
        /// Bypasses the clamp and the notification; the caller must keep the value within range and
        /// refresh the control itself.
        /// </summary>
        internal void SetWidthSilent(int width)
        {
            this.width = width;
        }

        private void InvalidateEditorControl()
        {
            if (editorControl != null)
            {
                editorControl.Invalidate();
            }
        }

        private void NotifyEditorControl(ChangeType changeType)
        {
            if (editorControl != null)
            {
                editorControl.OnColumnChanged(this, changeType);
            }
        }

        ////////////////////////////////////////////////////////////////////////

        internal enum ChangeType
        {
            /// <summary>
            /// Display is raised by Text and Alignment, Size by Width, Visible and MinWidth, and
            /// Content by PropertyName.
            /// </summary>
            Display,
            Size,
            Content
        }
    }

    /// <summary>
    /// Collection whose item overrides keep each column's editorControl in sync with membership and
    /// report every change to the owning control.
    /// </summary>
    public class ValueColumnCollection : System.Collections.ObjectModel.Collection<ValueColumn>
    {
        /// <summary>
        /// Fixed by the internal constructor, so only the editor control creates these collections.
        /// NotifyEditorControl dereferences it without a null check.
        /// </summary>
        private ValueEditorControl editorControl;
        ////////////////////////////////////////////////////////////////////////

        public ValueEditorControl EditorControl
        {
            get
            {
                return editorControl;
            }
        }

        public void AddRange(IEnumerable<ValueColumn> columns)
        {
            // Each column goes through InsertItem, so adding n columns fires n collection
            // notifications.
            foreach (var column in columns)
            {
                Add(column);
            }
        }

        public ValueColumn this[String propertyName]
        {
            get
            {
                var column = Find(propertyName);
                if (column == null)
                {
                    // Unlike Find, the indexer throws ArgumentException when no column carries the
                    // property name.
                    throw new ArgumentException("Column for property " + propertyName + " not found", "propertyName");
                }
                return column;
            }
        }

        public ValueColumn Find(string propertyName)
        {
            // Linear scan with ordinal string equality; with duplicate property names the first
            // column wins.
            foreach (var column in Items)
            {
                if (column.PropertyName == propertyName)
                {
                    return column;
                }
            }
            return null;
        }

        public IEnumerable<ValueColumn> VisibleColumns
        {
            get
            {
                // Lazily evaluated on every enumeration through the Visible getter, so the column
                // being edited is included even if hidden.
                foreach (var column in Items)
                {
                    if (column.Visible)
                    {
                        yield return column;
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////

        internal ValueColumnCollection(ValueEditorControl editorControl)
        {
            this.editorControl = editorControl;
        }

        internal int CalcWidth()
        {
            int result = 0;
            foreach (var column in Items)
            {
                if (column.Visible)
                {
                    // Example: visible widths 100 and 80 plus a hidden 50 give 180.
                    result += column.Width;
                }
            }
            return result;
        }

        internal int CalcMinWidth()
        {
            int result = 0;
            foreach (var column in Items)
            {
                if (column.Visible)
                {
                    result += column.MinWidth;
                }
            }
            return result;
        }

        protected override void ClearItems()
        {
            foreach (var column in Items)
            {
                // Columns are detached before the base clear, so the assertion in InsertItem lets
                // them be added to a collection again.
                column.editorControl = null;
            }
            base.ClearItems();
            NotifyEditorControl();
        }

        protected override void InsertItem(int index, ValueColumn item)
        {
            // A column may belong to only one collection at a time; it must be removed from its
            // old one before it is inserted here.
            RENNOTIX.Tools.Base.G2Debug.Assert(item != null && item.editorControl == null, "G2Debug.Assert(item != null && item.editorControl == null);");
            item.editorControl = editorControl;
            base.InsertItem(index, item);
            NotifyEditorControl();
        }

        protected override void RemoveItem(int index)
        {
            Items[index].editorControl = null;
            base.RemoveItem(index);
            NotifyEditorControl();
        }

        protected override void SetItem(int index, ValueColumn item)
        {
            // The replaced column is detached first, so the old item can be reused elsewhere.
            Items[index].editorControl = null;
            RENNOTIX.Tools.Base.G2Debug.Assert(item != null && item.editorControl == null, "G2Debug.Assert(item != null && item.editorControl == null);");
            item.editorControl = editorControl;
            base.SetItem(index, item);
            NotifyEditorControl();
        }

        ////////////////////////////////////////////////////////////////////////

        private void NotifyEditorControl()
        {
            editorControl.OnColumnsCollectionChanged();
        }
    }
}
