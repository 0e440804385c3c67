using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelmeVex;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    /// <summary>
    /// Base of the sequence editor's track item editors: keeps the item, the control it is shown in
    /// and the repaint callback the control hands over in Init, and converts item-local pixels to times.
    /// </summary>
    internal abstract class TrackItemEditorBase : ITrackItemEditor
    {
        private readonly ITrackItem item;
        private NotifyHandler<ITrackItemEditor> repaintHandler;

        protected TrackItemEditorBase(ITrackItem item)
        {
            this.item = item;
        }

        public ITrackItem Item { get { return item; } }

        public SequenceEditorControl SeqEditor { get; private set; }

        public Size Size { get; set; }

        /// <summary>
        /// The last pixel column of the item, local to the item.
        /// </summary>
        public int LastX { get { return Size.Width - 1; } }

        public void Init(SequenceEditorControl editor, NotifyHandler<ITrackItemEditor> repainthandler)
        {
            SeqEditor = editor;
            repaintHandler = repainthandler;
        }

        /// <summary>
        /// Asks the control to repaint this item; does nothing before Init.
        /// </summary>
        public void Invalidate()
        {
            if (repaintHandler != null)
                repaintHandler(this);
        }

        /// <summary>
        /// Time in seconds of a pixel column local to the item (0 is the item's start pixel).
        /// </summary>
        internal double LocalPixelXToTime(int x)
        {
            int startPixelX = SeqEditor.Time.SecondsToClientPixelXFloor(Item.Start);
            return SeqEditor.Time.ClientPixelXToSeconds(x + startPixelX);
        }

        public double SecondsPerPixel { get { return 1.0 / SeqEditor.Time.PixelsPerSecond; } }

        /// <summary>
        /// True when both times fall on the same frame of the editor's time grid.
        /// </summary>
        internal bool IsInSameFrame(double time, double otherTime)
        {
            return SeqEditor.Time.QuantizeTimeSeconds(time) == SeqEditor.Time.QuantizeTimeSeconds(otherTime);
        }

        /// <summary>
        /// Index in handles of the handle nearest to time among those in the same frame as time, or -1.
        /// </summary>
        protected int GetNearestExistingKeyInSameFrame(double time, List<ITrackItemHandle> handles)
        {
            int nearest = -1;
            double nearestDistance = double.MaxValue;
            for (int i = 0; i < handles.Count; ++i)
            {
                if (!IsInSameFrame(handles[i].Time, time))
                    continue;
                double distance = Math.Abs(handles[i].Time - time);
                if (distance < nearestDistance)
                {
                    nearest = i;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        public virtual int NumAreas { get { return 0; } }

        public virtual void GetValueRange(int area, out double minvalue, out double maxvalue)
        {
            minvalue = 0.0;
            maxvalue = 1.0;
        }

        public virtual void SetZoom(int area, double mindisplayvalue, double maxdisplayvalue)
        {
        }

        public abstract void Paint(Graphics g, bool loop);

        public abstract ITrackItemHandle HitTest(Point pos);

        public virtual int HitTestArea(Point pos)
        {
            return -1;
        }

        public abstract IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect);
        public abstract void Select(ITrackItemHandle handle);
        public abstract void Unselect(ITrackItemHandle handle);

        public virtual void BeginDragHandles()
        {
        }

        public virtual void EndDragHandles()
        {
        }

        public abstract ITrackItemHandle CreateNewControlPointAt(Point pos);
        public abstract void DeleteHandles(IEnumerable<ITrackItemHandle> handles);

        public virtual bool HandleMouseDown(MouseEventArgs e, Rectangle itemRect)
        {
            return false;
        }

        public virtual bool HandleMouseDoubleClick(MouseEventArgs e, Rectangle itemRect)
        {
            return false;
        }

        /// <summary>
        /// True between MouseEnter and MouseLeave.
        /// </summary>
        public bool MouseHovering { get; private set; }

        public virtual void MouseEnter()
        {
            MouseHovering = true;
        }

        public virtual void MouseLeave()
        {
            MouseHovering = false;
        }

        public virtual IEnumerable<ToolStripItem> GetContextCommands(SequenceEditorControl editor)
        {
            return new ToolStripItem[0];
        }
    }
}
