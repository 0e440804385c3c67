/*
 * Draws a color item as a horizontal gradient strip with a row of square key handles, and turns
 * mouse work on those handles into changes to a shared ColorCurve. Each key index has one
 * ColorItemHandle in mHandles, kept in the same order as the curve's keys. Insertion and deletion
 * shift the handles' controlPointIndex values so they keep pointing at the right key. Selection
 * and hover are tracked by index and only affect painting. Every change to the curve ends in
 * RaiseDataChange, which the owning item uses to write the curve back to the entity, inside a
 * composite command scope where this code opens one.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using RENNOTIX.Editor.EntityCommands;
    using RENNOTIX.ToolsBase.View.ColorPickerDialog;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.CommandSystem;
    using System.Windows.Forms;
    using RENNOTIX.Tools.SequenceEditorControl;

    internal sealed class ColorItemEditor : TrackItemEditorBase
    {
        /// <summary>
        /// Side of a square key handle in pixels. Paint and both hit tests use the same size.
        /// </summary>
        private const int HANDLE_SIZE = 7;
        /// <summary>
        /// Vertical gap above and below the gradient strip.
        /// </summary>
        private const int MARGIN_SIZE = 8;

        public event EventHandler DataChange;

        /// <summary>
        /// Index of the handle under the mouse, or -1 for none. The handles set it through
        /// SetOverItemIndex.
        /// </summary>
        private int mOverItemindex = -1;
        /// <summary>
        /// Used as a set of selected handle indices; only the keys are ever checked, never the bool
        /// values.
        /// </summary>
        private Dictionary<int, bool> mSelection = new Dictionary<int, bool>();
        private List<ColorItemHandle> mHandles = new List<ColorItemHandle>();
        private ColorCurve mCurve;
        /// <summary>
        /// True while handles are being dragged. The centre line is then drawn white instead of
        /// black.
        /// </summary>
        private bool dragging;       

        public ColorItemEditor(ITrackItem item, ColorCurve curve) : base(item)
        {
            this.SetCurve(curve);
        }

        /// <summary>
        /// Replacing the curve rebuilds every handle from index 0, so the old handle objects no
        /// longer track the new curve.
        /// </summary>
        public void SetCurve(ColorCurve curve)
        {
            this.mCurve = curve;
            this.CreateHandles();
        }

        public override void Paint(Graphics g, bool loop)
        {
            Rectangle r = new Rectangle(Point.Empty, this.Size);
            // Shrinks the strip by the margin at top and bottom: a 40-pixel-high item gives a
            // gradient starting at y 8 with height 24.
            r.Inflate(0, -MARGIN_SIZE);

            var brush = new LinearGradientBrush(r, Color.Black, Color.White, LinearGradientMode.Horizontal);
            // The gradient's colors come from the curve's blend, so the strip shows the key colors
            // at their positions. The black and white passed to the brush are replaced.
            brush.InterpolationColors = this.mCurve.CreateBlend();
            g.FillRectangle(brush, r);
            brush.Dispose();

            g.DrawLine(Pens.Black, r.Left, r.Top - 1, r.Right - 1, r.Top - 1);
            g.DrawLine(Pens.Black, r.Left, r.Bottom, r.Right - 1, r.Bottom);
            int half = HANDLE_SIZE / 2;

            // Recentres r on a row HANDLE_SIZE high. With the 24-pixel strip above, y becomes 8 +
            // (24 - 7) / 2 = 16, and the centre line is drawn at 16 + 3 = 19.
            r.Y += (r.Height - HANDLE_SIZE) / 2;
            r.Height = HANDLE_SIZE;
            g.DrawLine(dragging ? Pens.White : Pens.Black, r.Left, r.Y + half, r.Right - 1, r.Y + half);
            r.Width = HANDLE_SIZE;
            for (int i = 0; i < this.mCurve.Count; ++i)
            {
                // Key time is relative, from 0 to 1. A key at 0.5 on a 201-pixel-wide item is
                // centred at x 100, so its square starts at 97.
                r.X = (int)((this.Size.Width - 1) * this.mCurve[i].Time) - half;

                bool selected = this.mSelection.ContainsKey(i);
                // With loop set, the orange fill and the white hover outline are skipped, but a
                // selected handle still gets the maroon outline.
                if (selected && !loop)
                {
                    g.FillRectangle(Brushes.Orange, r);
                }
                else
                {
                    g.FillRectangle(Brushes.Silver, r);
                }

                // DrawRectangle outlines width + 1 by height + 1 pixels, so the size is cut by one
                // to make the outline match the filled square. It is restored afterwards for the
                // next key.
                --r.Width; --r.Height;

                if (i == this.mOverItemindex && !loop)
                {
                    g.DrawRectangle(Pens.White, r);
                }
                else
                {
                    g.DrawRectangle(selected ? Pens.Maroon : Pens.Black, r);
                }

                ++r.Width; ++r.Height;
            }
        }

        public override ITrackItemHandle HitTest(Point pos)
        {
            Rectangle r = new Rectangle(0, (this.Size.Height - HANDLE_SIZE) / 2, HANDLE_SIZE, HANDLE_SIZE);
            // Scans from the last key down, so where squares overlap, the later key (which Paint
            // draws on top) wins.
            for (int i = this.mCurve.Count - 1; i >= 0; --i)
            {
                // Uses LastX as the pixel width for key positions, the same scale as the handles'
                // Location.
                r.X = (int)(this.mCurve[i].Time * this.LastX) - HANDLE_SIZE / 2;
                if (r.Contains(pos))
                {
                    return this.mHandles[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluated lazily with yield, so keys are tested against the curve as it stands when the
        /// caller enumerates the result.
        /// </summary>
        public override IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect)
        {
            Rectangle r = new Rectangle(0, (this.Size.Height - HANDLE_SIZE) / 2, HANDLE_SIZE, HANDLE_SIZE);

            for (int i = 0; i < this.mCurve.Count; ++i)
            {
                r.X = (int)(this.mCurve[i].Time * this.LastX) - HANDLE_SIZE / 2;
                if (r.IntersectsWith(selectionRect))
                {
                    yield return this.mHandles[i];
                }
            }
        }

        public override void Select(ITrackItemHandle handle)
        {
            // Handles of other types and handles not in mHandles are ignored. Selecting the same
            // handle twice changes nothing.
            if (handle is ColorItemHandle)
            {
                int index = this.mHandles.IndexOf(handle as ColorItemHandle);
                if (index >= 0 && !this.mSelection.ContainsKey(index))
                {
                    this.mSelection.Add(index, true);
                }
            }
        }

        public override void Unselect(ITrackItemHandle handle)
        {
            if (handle is ColorItemHandle)
            {
                int index = this.mHandles.IndexOf(handle as ColorItemHandle);
                if (index >= 0 && this.mSelection.ContainsKey(index))
                {
                    this.mSelection.Remove(index);
                }
            }
        }

        /// <summary>
        /// Only the paint state changes; the repaint shows the centre line in white while dragging.
        /// </summary>
        public override void BeginDragHandles()
        {
            this.dragging = true;
            this.Invalidate();
        }

        public override void EndDragHandles()
        {
            this.dragging = false;
            this.Invalidate();
        }

        /// <summary>
        /// Inserts a key where the user clicked, unless another key lies in the same frame. The
        /// color comes from a dialog that starts at the curve's current color at that point.
        /// Cancelling the dialog returns null before any command scope is opened.
        /// </summary>
        public override ITrackItemHandle CreateNewControlPointAt(Point pos)
        {
            // validate there is no key too near
            List<ITrackItemHandle> nonSelected = new List<ITrackItemHandle>();
            foreach (var handle in this.mHandles)
            {
                nonSelected.Add(handle);
            }

            // A result of -1 means no key exists in the clicked frame. Any other result blocks the
            // insert and returns null.
            int existingnear = this.GetNearestExistingKeyInSameFrame(this.LocalPixelXToTime(pos.X), nonSelected);
            if (existingnear == -1)
            {
                // create new color key
                Color newcol = this.mCurve.EvaluateAt(this.LocalPixelXToTime(pos.X) / this.Item.Length); 
                Color picked = this.PopupColorDialog(newcol);
                if (picked.IsEmpty)
                {
                    return null;
                }

                using (CompositeCommandScope scope = new CompositeCommandScope("Sequence editor: Insert new color handle"))
                {
                    // The click time is snapped to the sequence's time quantum and made relative
                    // to the item. Start 2 s, length 4 s and a snapped time of 3 s give 0.25.
                    double newtime = this.LocalPixelXToTime(pos.X);
                    newtime = this.SeqEditor.Time.QuantizeTimeSeconds(newtime);
                    double reltime = (newtime - this.Item.Start) / this.Item.Length;
                    // Add returns the index the new key took in the curve, so the new handle is
                    // inserted at the same position in the list.
                    int handleIndex = this.mCurve.Add(reltime, picked);
                    ColorItemHandle handle = new ColorItemHandle(this, handleIndex, this.mCurve);
                    this.mHandles.Insert(handleIndex, handle);

                    // Handles after the insert moved one place up in the list, so their key
                    // indices rise by one to match. With keys 0, 1 and 2 and an insert at 1, the
                    // old handles 1 and 2 end up pointing at keys 2 and 3.
                    for (int i = handleIndex + 1; i < this.mCurve.Count; ++i)
                    {
                        // must always increase by one for the indicies to point correctly
                        this.mHandles[i].controlPointIndex++;
                    }

                    // Raised inside the scope, so the item's property writes are grouped with the
                    // insert before Commit.
                    this.RaiseDataChange();

                    scope.Commit();
                    return handle;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes each handle in turn. IndexOf is repeated for each handle, so positions stay
        /// right after earlier removals. Deleting index 1 of keys 0 to 3 lowers the indices of
        /// handles 2 and 3 to 1 and 2, then removes handle 1 and key 1. The data change is raised
        /// once, after all removals, inside one command scope.
        /// </summary>
        public override void DeleteHandles(IEnumerable<ITrackItemHandle> handles)
        {
            using (CompositeCommandScope scope = new CompositeCommandScope("Sequence editor: Delete color handle(s)"))
            { 
                foreach (var handle in handles)
                {
                    int index = this.mHandles.IndexOf(handle as ColorItemHandle);

                    // index all items after this index will be one less
                    for (int i = 0; i < this.mCurve.Count; ++i)
                    {
                        if (this.mHandles[i].controlPointIndex > index)
                        {
                            --this.mHandles[i].controlPointIndex;
                        }
                    }

                    this.mHandles.RemoveAt(index);
                    this.mCurve.RemoveAt(index);
                }

                this.RaiseDataChange();
                scope.Commit();
            }
        }

        /// <summary>
        /// Shows the picker modally, owned by the sequence editor's main form. Any result other
        /// than OK yields Color.Empty, which callers treat as a cancel.
        /// </summary>
        internal Color PopupColorDialog(Color startvalue)
        {
            var dlg = new ColorPickerDialogForm(startvalue)
                      {
                          // dialog placed in center of screen
                          StartPosition = FormStartPosition.CenterScreen,
                          DisplayName = "Select color"
                      };
            
            // Cancel gives an empty colour.
            Color result = Color.Empty;
            if (dlg.ShowDialog(SequenceEditorService.Instance.MainForm) == DialogResult.OK)
            {
                result = dlg.Color;
            }

            return result;
        }

        /// <summary>
        /// Raised with null event args. Without a subscriber, the change stays only in the
        /// in-memory curve.
        /// </summary>
        internal void RaiseDataChange()
        {
            if (this.DataChange != null)
            {
                this.DataChange(this, null);
            }
        }

        /// <summary>
        /// Repaints only when the hovered index actually changes.
        /// </summary>
        internal void SetOverItemIndex(int index)
        {
            if (this.mOverItemindex != index)
            {
                this.mOverItemindex = index;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Creates one handle per key, with handle i pointing at key i.
        /// </summary>
        private void CreateHandles()
        {
            this.mHandles.Clear();
            for (int i = 0; i < this.mCurve.Count; ++i)
            {
                this.mHandles.Add(new ColorItemHandle(this, i, this.mCurve));
            }
        }
    }
}
