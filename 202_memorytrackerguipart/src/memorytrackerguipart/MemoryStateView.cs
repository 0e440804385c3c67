/*
 * Draws a memory pool as a grid of bins, one bin per bytesPerBin bytes of address space, and lets
 * the user hover over and select allocations in it. SetData and the property setters store data or
 * geometry and mark the bitmap dirty. OnPaint then rebuilds the bitmap through CreateBitmap and
 * scales it up by the bin size. OnMouseMove maps the pointer to a bin, finds the allocations
 * overlapping it (or else the free block around it) and raises ShowToolTipEvent. OnMouseUp turns
 * the current highlight into a selection reported through SelectEvent, and reads of history are
 * made under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using memorytracker;

namespace memorytrackerguipart
{
    public class MemoryStateView : Control
    {
        /// <summary>
        /// Screen pixels per bin; the bitmap holds one pixel per bin and is stretched by binWidth
        /// and binHeight when painted.
        /// </summary>
        private int binWidth = 4;
        private int binHeight = 4;
        private ulong bytesPerBin = 1024;
        private IProcessor resolver;
        private PoolInfo poolInfo;
        private AllocationHistory history;
        /// <summary>
        /// Pairs of allocation start address and event index into history; CreateBitmap walks them
        /// in a single pass, so it relies on ascending address order.
        /// </summary>
        private IEnumerable<KeyValuePair<ulong, int>> eventIndices;
        private int lastAllocEventNumber;
        private Bitmap bitmap;
        /// <summary>
        /// Count of bins covering the pool, pool length divided by bytesPerBin and truncated.
        /// </summary>
        private uint numPixels;
        private bool bitmapDirty = true;

        /// <summary>
        /// Inclusive bin range of the hover highlight; -1 means nothing is highlighted.
        /// </summary>
        private int highlightStart = -1;
        private int highlightEnd = -1;
        /// <summary>
        /// True when the highlighted range is a free block, which is drawn green instead of red.
        /// </summary>
        private bool highlightFree;
        /// <summary>
        /// Event indices of the allocations under the pointer, reused as the selection on mouse up.
        /// </summary>
        private List<int> highlightedAllocations = new List<int>();

        /// <summary>
        /// Set while the left button is held; selectStartBin is the bin where that drag began.
        /// </summary>
        private bool selectInProgress;
        private int selectStartBin = -1;
        /// <summary>
        /// Committed selection as an inclusive bin range, or -1 when there is none.
        /// </summary>
        private int selectStart = -1;
        private int selectEnd = -1;

        public delegate void ShowToolTipHandler(string text);
        public event ShowToolTipHandler ShowToolTipEvent = delegate { };

        public delegate void SelectHandler(IEnumerable<int> eventIndices);
        public event SelectHandler SelectEvent = delegate { };

        /// <summary>
        /// Bitset of pages: bit page % 32 of word page / 32 is set when that page is committed.
        /// </summary>
        private uint[] pages;

        public MemoryStateView()
        {
            DoubleBuffered = true;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The width sets how many bins fit per row, so the bitmap has to be rebuilt.
            bitmapDirty = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The flag is cleared only when the parent is a Panel and the bitmap width matches the
            // control; otherwise the bitmap is rebuilt on every paint.
            if (bitmapDirty)
            {
                if (bitmap != null)
                    bitmap.Dispose();

                bitmap = CreateBitmap();
                Panel panel = Parent as Panel;
                if (panel != null)
                {
                    if (bitmap != null)
                    {
                        // Makes the parent panel scroll vertically over every row of bins; width 0
                        // means no horizontal scrolling.
                        panel.AutoScrollMinSize = new Size(0, bitmap.Height * binHeight);
                        // Width 403 with binWidth 4 gives 100 columns and matches; width 2 gives 0
                        // here while CreateBitmap forces 1 column, so the bitmap stays dirty.
                        if (Width / binWidth == bitmap.Width)
                            bitmapDirty = false;
                    }
                    else
                    {
                        panel.AutoScrollMinSize = new Size(0, 0);
                        bitmapDirty = false;
                    }
                }
            }

            if (bitmap != null)
            {
                Graphics g = e.Graphics;
                // Nearest-neighbour sampling with a half-pixel offset scales each bin pixel into a
                // sharp binWidth by binHeight block.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width * binWidth, bitmap.Height * binHeight));

                // During a drag, the hover highlight already shows the dragged range, so the old
                // selection is drawn only when no drag is in progress.
                if (!selectInProgress && selectStart != -1)
                    DrawHighlight(g, Color.FromArgb(96, 255, 0, 0), selectStart, selectEnd);

                if (highlightStart != -1)
                    DrawHighlight(g, highlightFree ? Color.FromArgb(96, 0, 255, 0) : Color.FromArgb(128, 255, 0, 0), highlightStart, highlightEnd);
            }
        }

        /// <summary>
        /// Splits an inclusive bin range into at most three rectangles. With 10 columns, bins 7 to
        /// 23 give columns 7 to 9 of row 0, all of row 1, and columns 0 to 3 of row 2.
        /// </summary>
        private void DrawHighlight(Graphics g, Color color, int highlightStart, int highlightEnd)
        {
            int highlightStartX = highlightStart % bitmap.Width;
            int highlightStartY = highlightStart / bitmap.Width;
            int highlightEndX = highlightEnd % bitmap.Width;
            int highlightEndY = highlightEnd / bitmap.Width;
            using (SolidBrush brush = new SolidBrush(color))
            {
                if (highlightStartY == highlightEndY)
                {
                    g.FillRectangle(brush, highlightStartX * binWidth, highlightStartY * binHeight,
                        (highlightEndX - highlightStartX + 1) * binWidth, binHeight);
                }
                else
                {
                    g.FillRectangle(brush, highlightStartX * binWidth, highlightStartY * binHeight,
                        (bitmap.Width - highlightStartX) * binWidth, binHeight);
                    g.FillRectangle(brush, 0, highlightEndY * binHeight, (highlightEndX + 1) * binWidth, binHeight);
                    if (highlightEndY - highlightStartY > 1)
                        g.FillRectangle(brush, 0, (highlightStartY + 1) * binHeight, bitmap.Width * binWidth,
                            (highlightEndY - highlightStartY - 1) * binHeight);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (bitmap == null)
                return;

            if (e.Button == MouseButtons.Left)
            {
                // Row times columns plus column. With 4 by 4 bins and 100 columns, the point (13,
                // 9) is row 2, column 3, which is bin 203.
                selectStartBin = e.Y / binHeight * bitmap.Width + e.X / binWidth;
                selectInProgress = true;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (bitmap == null)
                return;

            if (e.Button == MouseButtons.Left)
            {
                selectInProgress = false;
                // The selection takes the current highlight, which OnMouseMove stretched over the
                // dragged range and widened to whole allocations.
                selectStart = highlightStart;
                selectEnd = highlightEnd;
                Invalidate();

                // Releasing over free space clears the selection and reports every allocation
                // through SelectAll.
                if (highlightedAllocations.Count == 0)
                {
                    SelectAll();
                }
                else
                {
                    SelectEvent(highlightedAllocations);
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (bitmap == null)
                return;

            // Ends any drag and clears the hover highlight, but keeps the committed selection.
            selectInProgress = false;
            highlightStart = -1;
            highlightEnd = -1;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (bitmap == null || history == null)
                return;

            lock (history)
            {
                // A pointer to the right of the last column or below the last row clears the
                // highlight.
                if (e.X >= bitmap.Width * binWidth || e.Y >= bitmap.Height * binHeight)
                {
                    highlightStart = -1;
                    highlightEnd = -1;
                    Invalidate();
                    return;
                }

                int currentBin = e.Y / binHeight * bitmap.Width + e.X / binWidth;
                ulong highlightStartAddress, highlightEndAddress;
                // During a drag, the range runs from the start bin to the current bin in either
                // direction, with an exclusive end address.
                if (selectInProgress)
                {
                    if (selectStartBin <= currentBin)
                    {
                        highlightStartAddress = poolInfo.StartAddress + (uint) selectStartBin * bytesPerBin;
                        highlightEndAddress = poolInfo.StartAddress + (uint) (currentBin + 1) * bytesPerBin;
                    }
                    else
                    {
                        highlightStartAddress = poolInfo.StartAddress + (uint) currentBin * bytesPerBin;
                        highlightEndAddress = poolInfo.StartAddress + (uint) (selectStartBin + 1) * bytesPerBin;
                    }
                }
                else
                {
                    highlightStartAddress = poolInfo.StartAddress + (uint) currentBin * bytesPerBin;
                    highlightEndAddress = highlightStartAddress + bytesPerBin;
                }

                // Starts at the first bin of the range and grows to cover every overlapping
                // allocation, so the highlight spans whole allocations.
                ulong numAllocsStartAddress = highlightStartAddress;
                ulong numAllocsEndAddress = highlightStartAddress + bytesPerBin;

                // Starts as the whole pool and shrinks to the gap between the nearest allocation
                // ending before the range and the nearest one starting at or after its end.
                ulong freeBlockStartAddress = poolInfo.StartAddress;
                ulong freeBlockEndAddress = poolInfo.EndAddress;

                highlightedAllocations = new List<int>();
                foreach (KeyValuePair<ulong, int> kv in eventIndices)
                {
                    MemoryEvent evt = history.GetMemoryEvent(kv.Value);
                    ulong size = evt.AllocationInfo.size;
                    // Half-open overlap test. Pool start 0x1000 with 1024-byte bins makes bin 2
                    // [0x1800, 0x1C00); an allocation at 0x1700 of size 0x200 ends at 0x1900, so
                    // it overlaps.
                    if (kv.Key < highlightEndAddress)
                    {
                        if (kv.Key + size > highlightStartAddress)
                        {
                            highlightedAllocations.Add(kv.Value);
                            numAllocsStartAddress = Math.Min(numAllocsStartAddress, kv.Key);
                            numAllocsEndAddress = Math.Max(numAllocsEndAddress, kv.Key + size);
                        }
                        else
                        {
                            freeBlockStartAddress = Math.Max(freeBlockStartAddress, kv.Key + size);
                        }
                    }
                    else
                    {
                        freeBlockEndAddress = Math.Min(freeBlockEndAddress, kv.Key);
                    }
                }

                if (highlightedAllocations.Count == 0)
                {
                    // The end address is exclusive, hence the minus 1. A free block from 0x1000 to
                    // 0x2000 in a pool starting at 0x1000 with 1024-byte bins covers bins 0 to 3.
                    highlightStart = (int) ((freeBlockStartAddress - poolInfo.StartAddress)/bytesPerBin);
                    highlightEnd = (int) ((freeBlockEndAddress - poolInfo.StartAddress - 1)/bytesPerBin);
                    highlightFree = true;

                    // Shows start and end in hex and the length in bytes in decimal.
                    ShowToolTipEvent(string.Format("FREE BLOCK: 0x{0} - 0x{1} ({2})", freeBlockStartAddress.ToString("x"),
                        freeBlockEndAddress.ToString("x"), freeBlockEndAddress - freeBlockStartAddress));
                }
                else
                {
                    highlightStart = (int) ((numAllocsStartAddress - poolInfo.StartAddress)/bytesPerBin);
                    highlightEnd = (int) ((numAllocsEndAddress - poolInfo.StartAddress - 1)/bytesPerBin);
                    highlightFree = false;

                    if (highlightedAllocations.Count == 1)
                    {
                        ShowToolTipForSingleAlloc(highlightedAllocations[0]);
                    }
                    else
                    {
                        ShowToolTipEvent(string.Format("{0} allocations", highlightedAllocations.Count));
                    }
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Builds the tooltip from the event index, the free event index when the allocation was
        /// freed, the address and size, and the resolved allocation call stack, one frame per line.
        /// </summary>
        private void ShowToolTipForSingleAlloc(int i)
        {
            MemoryEvent evt;
            // Only the event lookup is made under the lock; stack resolution runs outside it.
            lock (history)
            {
                evt = history.GetMemoryEvent(i);
            }

            StringBuilder text = new StringBuilder("allocation event: ");
            text.Append(i.ToString());

            if (evt.IsFreed)
            {
                text.Append("  free event: ");
                text.Append(evt.FreeEventIndex);
            }

            text.Append("\naddress: 0x");
            text.Append(evt.address.ToString("x"));
            text.Append("  size: ");
            text.Append(evt.AllocationInfo.size.ToString());
            text.Append("\n\ncallstack at allocation:\n");

            foreach (string str in resolver.ResolveStack(evt.AllocationInfo.stack))
            {
                text.Append(str);
                text.Append("\n");
            }

            ShowToolTipEvent(text.ToString());
        }

        /// <summary>
        /// Builds one 24-bit pixel per bin into a byte buffer, then copies it into the locked
        /// bitmap. Returns null when there is no history or pool info.
        /// </summary>
        private Bitmap CreateBitmap()
        {
            if (history == null || poolInfo == null)
                return null;

            lock (history)
            {
                numPixels = (uint) (poolInfo.Length/bytesPerBin);
                int w = Width/binWidth;
                if (w == 0)
                    w = 1;
                // Ceiling division: 1000 bins in 100 columns gives 10 rows, and 1001 bins give 11.
                int h = ((int) numPixels + w - 1)/w;
                if (h == 0)
                    h = 1;

                Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly,
                    bitmap.PixelFormat);

                // Stride can exceed w * 3 because of row padding, so the buffer size and pixel
                // offsets use it.
                int count = data.Stride*data.Height;
                byte[] rgbValues = new byte[count];
                ulong startAddress = poolInfo.StartAddress;

                IEnumerator<KeyValuePair<ulong, int>> en = eventIndices.GetEnumerator();
                bool hasCurrent;
                // Skips entries that start below the pool.
                while (hasCurrent = en.MoveNext())
                    if (en.Current.Key >= startAddress)
                        break;

                // bytesInPos holds the allocated bytes counted in the current bin; bytesOcc holds
                // the bytes of an allocation that spill past it into later bins.
                ulong bytesOcc = 0;
                ulong bytesInPos = 0;
                ulong binStart = startAddress;

                for (int pos = 0; pos < numPixels; pos++)
                {
                    while (hasCurrent && en.Current.Key < binStart + bytesPerBin)
                    {
                        AllocationInfo ai = history.GetMemoryEvent(en.Current.Value).AllocationInfo;
                        ulong allocStart = en.Current.Key;
                        // With 1024-byte bins, an allocation at offset 768 of size 2048 adds 256
                        // here and carries 1792; the next bin is then full, and the one after gets
                        // 768.
                        if (allocStart + ai.size > binStart + bytesPerBin)
                        {
                            ulong o = binStart + bytesPerBin - allocStart;
                            bytesInPos += o;
                            bytesOcc = ai.size - o;
                        }
                        else
                        {
                            bytesInPos += ai.size;
                        }

                        hasCurrent = en.MoveNext();
                    }

                    // Byte offset of the bin: row pos / w times Stride, plus column times 3.
                    int p = pos/w*data.Stride + pos%w*3;

                    if (bytesInPos == 0)
                    {
                        byte b = 255, g = 255, r = 255;

                        if (history.HasPageData)
                        {
                            // Index of the page, counted from the start of the pool.
                            uint page = (uint)((binStart - startAddress) / history.Info.PageSize);
                            if (pages != null)
                            {
                                uint bit = 1U << (int)(page % 32);

                                // gray out non-committed pages
                                if ((pages[page / 32] & bit) == 0)
                                {
                                    b = 100;
                                    g = 100;
                                    r = 100;
                                }
                            }

                            // gray out every second page
                            if ((page & 1) == 1)
                            {
                                // 255 becomes 244 and the committed-gray 100 becomes 96.
                                r = (byte) (r*0.96);
                                g = (byte) (g*0.96);
                                b = (byte) (b*0.96);
                            }
                        }

                        // Format24bppRgb stores each pixel as blue, green, red.
                        rgbValues[p] = b;
                        rgbValues[p + 1] = g;
                        rgbValues[p + 2] = r;
                    }
                    else
                    {
                        // mark allocations blue
                        rgbValues[p] = 255;
                        // Green falls as the bin fills: 512 of 1024 bytes gives 128, and a full
                        // bin gives 0, pure blue.
                        rgbValues[p + 1] = (byte) (255 - (bytesInPos*255/bytesPerBin));
                        rgbValues[p + 2] = 0;
                    }

                    // Seeds the next bin from the carry: full if more than one bin remains,
                    // otherwise the remainder.
                    if (bytesOcc > bytesPerBin)
                    {
                        bytesInPos = bytesPerBin;
                        bytesOcc -= bytesPerBin;
                    }
                    else
                    {
                        bytesInPos = bytesOcc;
                        bytesOcc = 0;
                    }

                    binStart = startAddress + bytesPerBin*(uint) (pos + 1);
                }

                // Copies the buffer into the bitmap memory; unlocking then makes the bitmap usable
                // for drawing.
                Marshal.Copy(rgbValues, 0, data.Scan0, count);
                bitmap.UnlockBits(data);

                return bitmap;
            }
        }

        /// <summary>
        /// Clears the committed selection and reports every event index through SelectEvent.
        /// </summary>
        private void SelectAll()
        {
            selectStart = -1;
            selectEnd = -1;
            Invalidate();
            SelectEvent(eventIndices.Select(kv => kv.Value));
        }

        /// <summary>
        /// Each geometry setter marks the bitmap dirty and invalidates, so the next paint rebuilds
        /// it.
        /// </summary>
        public uint BytesPerBin
        {
            set
            {
                bytesPerBin = value;
                bitmapDirty = true;
                Invalidate();
            }
        }

        public int BinWidth
        {
            set
            {
                binWidth = value;
                bitmapDirty = true;
                Invalidate();
            }
        }

        public int BinHeight
        {
            set
            {
                binHeight = value;
                bitmapDirty = true;
                Invalidate();
            }
        }

        /// <summary>
        /// ShowToolTipForSingleAlloc calls ResolveStack on this, so it has to be set before the
        /// pointer rests on a single allocation.
        /// </summary>
        public IProcessor Resolver
        {
            set { resolver = value; }
        }

        /// <summary>
        /// After the next paint, CreateBitmap returns null, so nothing is drawn and the mouse
        /// handlers return early.
        /// </summary>
        public void ClearData()
        {
            poolInfo = null;
            history = null;
            eventIndices = null;
            lastAllocEventNumber = 0;
            pages = null;
            bitmapDirty = true;

            selectStart = -1;
            selectEnd = -1;

            Invalidate();
        }

        /// <summary>
        /// Takes the pool info from history, marks the bitmap dirty and selects everything, which
        /// raises SelectEvent with every event index.
        /// </summary>
        public void SetData(AllocationHistory history, IEnumerable<KeyValuePair<ulong, int>> eventIndices,
            int lastAllocEventNumber, uint[] pages)
        {
            poolInfo = history.Info;
            this.history = history;
            this.eventIndices = eventIndices;
            this.lastAllocEventNumber = lastAllocEventNumber;
            this.pages = pages;

            bitmapDirty = true;
            SelectAll();
        }
    }
}
