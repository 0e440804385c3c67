/*
 * A WinForms control that plots an allocation history as a timeline of used memory, plus committed
 * memory when page data exists, with one pixel column covering `dataPerColumn` events starting at
 * event `position`. When a column covers fewer events than the history's snapshot rate, OnPaint
 * replays events with HistoryIterator into per-column min/max data, cached until
 * `perColumnDataDirty` is set; otherwise it samples the stored snapshots directly. Markers and the
 * selection are drawn over the data, and the marker layout recorded while painting is what later
 * mouse hit-testing reads. Left clicks pick an event and raise selection events, right-drag pans
 * and the wheel zooms. Painting and the mouse handlers hold a lock on the history object while
 * reading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;


namespace memorytrackerguipart
    {

	/// <summary>
	/// Full user interface timeline control.
	/// </summary>
	public sealed class TimeLine : Control
	{
		#region HistoryIterator

		/// <summary>
		/// Walks events in order while keeping running totals of used bytes and committed pages,
		/// starting from the nearest stored snapshot instead of from event zero.
		/// </summary>
		public class HistoryIterator
		{
			/// <summary>
			/// With a snapshot rate of 1024 and startPos 2500, replay starts at snapshot 2 (event
			/// 2048) and applies 452 events. A startPos at or past the end leaves usedBytes at zero
			/// and nextPos at startPos, so MoveNext returns false at once.
			/// </summary>
			public HistoryIterator(memorytracker.AllocationHistory history, int startPos)
			{
				RENNOTIX.Tools.Base.G2Debug.Assert(history != null);
				this.history = history;
				if (startPos >= history.NumberOfEvents)
				{
					nextPos = startPos;
					nextPagePos = -1;
					return;
				}

				int start = startPos / history.UsedMemSnapshotRate;
				nextPos = start * history.UsedMemSnapshotRate;
				usedBytes = history.GetUsedMemSnapshot(start);
				if (history.HasPageData)
				{
					nextPagePos = history.GetPageEventHistoryIndexForNumPageSnapshot(start);
					numCommitedPages = history.GetNumCommitedPagesSnapshot(start);
				}

				// Applies events up to but not including startPos, so the first MoveNext consumes
				// startPos itself.
				for (; nextPos < startPos; Next()) ;
			}

			/// <summary>
			/// Index of the event most recently consumed; before the first MoveNext this is
			/// startPos - 1.
			/// </summary>
			public int Position
			{
				get { return nextPos - 1; }
			}

			/// <summary>
			/// After MoveNext this total already includes the event at Position.
			/// </summary>
			public ulong UsedBytes
			{
				get { return usedBytes; }
			}

			public uint NumCommitedPages
			{
				get { return numCommitedPages; }
			}

			public bool IsAlloc
			{
				get
				{
					memorytracker.MemoryEvent memEvent = history.GetMemoryEvent(Position);
					return memEvent.IsAllocationEvent;
				}
			}

			/// <summary>
			/// The filter always receives the allocation info and, when known, the free info: for a
			/// free event the allocation comes from its paired allocation event, and for an
			/// allocation the free info comes from its later free event, or null if it is still
			/// live.
			/// </summary>
			public bool Test(AllocFilter filter)
			{
				memorytracker.MemoryEvent memEvent = history.GetMemoryEvent(Position);
				memorytracker.AllocationInfo allocInfo;
				memorytracker.FreeInfo freeInfo;
				if (memEvent.IsAllocationEvent)
				{
					allocInfo = memEvent.AllocationInfo;
					freeInfo = memEvent.IsFreed ? history.GetMemoryEvent(memEvent.FreeEventIndex).FreeInfo : null;
				}
				else
				{
					allocInfo = history.GetMemoryEvent(memEvent.AllocationEventIndex).AllocationInfo;
					freeInfo = memEvent.FreeInfo;
				}

				return filter.TestAllocation(memEvent.address, allocInfo, freeInfo);
			}

			/// <summary>
			/// Returns false without changing any state once all events are consumed.
			/// </summary>
			public bool MoveNext()
			{
				if (nextPos >= history.NumberOfEvents)
					return false;

				Next();

				return true;
			}

			/// <summary>
			/// An allocation adds its size and a free subtracts the size of its allocation, so the
			/// total stays consistent only if events are applied strictly in order.
			/// </summary>
			private void Next()
			{
				memorytracker.MemoryEvent memEvent = history.GetMemoryEvent(nextPos);
				if (memEvent.IsAllocationEvent)
				{
					usedBytes += memEvent.AllocationInfo.size;
				}
				else
				{
					usedBytes -= history.GetMemoryEvent(memEvent.AllocationEventIndex).AllocationInfo.size;
				}

				// Applies every page event keyed at or before the current event; a clear top bit
				// counts as one page committed, a set top bit as one page released.
				if (history.HasPageData)
				{
					while (nextPagePos < history.NumberOfPageEvents && history.GetPageEvent(nextPagePos).Key <= nextPos)
					{
						KeyValuePair<int, uint> pageEvent = history.GetPageEvent(nextPagePos);

						if ((pageEvent.Value & 0x80000000) == 0)
							numCommitedPages++;
						else
							numCommitedPages--;
						++nextPagePos;
					}
				}
				++nextPos;
			}

			private memorytracker.AllocationHistory history;
			/// <summary>
			/// Index of the next event to apply, one past Position.
			/// </summary>
			private int nextPos;
			private ulong usedBytes;
			private int nextPagePos;
			private uint numCommitedPages;
		}

		#endregion

		#region Events

		public delegate void ShowToolTipHandler(String text);
		/// <summary>
		/// The pairs come from MemoryState.Allocations: each value is an allocation event index,
		/// and the key is what TryGetAllocationIndex looks up.
		/// </summary>
		public delegate void SelectAllocationsHandler(IEnumerable<KeyValuePair<ulong, int>> eventIndices, int position, uint[] pageStatus);
		public delegate void SelectEventsHandler(List<int> allocList, List<int> freeList);
		public delegate void MarkerAltClickedEventHandler(int markerIndex);
		#endregion

		#region Data Fields, Data Structures

		/// <summary>
		/// Summary of the events in one pixel column: used-byte and committed-byte ranges, how many
		/// events pass the filter and how many of those are allocations, and the first passing
		/// event index, or -1 if none passes.
		/// </summary>
		private struct PerColumnData
		{
			public ulong min;
			public ulong max;
			public int allocCount;
			public int filterPassCount;
			public int firstEventIndex;
			public ulong minCommited;
			public ulong maxCommited;
		}

		/// <summary>
		/// Events per pixel column, i.e. the horizontal zoom; SetData resets it to 16 and the wheel
		/// halves or doubles it between 1 and MAX_DATA_PER_COLUMN.
		/// </summary>
		private int dataPerColumn = 64;
		AllocFilter allocFilter;
		/// <summary>
		/// Event count seen at the previous OnDataChanged call.
		/// </summary>
		private int lastDataCount;
		/// <summary>
		/// True when the selected range came from Control-click (event range) and false for
		/// Shift-click (memory difference); it picks the highlight colour and which selection the
		/// Filter setter reruns.
		/// </summary>
		private bool isEventRange;
		private bool hideFrameMarkers;
		private bool hidePageMarkers;

		/// <summary>
		/// Pixel margins around the graph area; the strip between markerHeight and borderTop holds
		/// the marker labels.
		/// </summary>
		const int borderLeft = 50;
		const int borderRight = 10;
		const int borderTop = 30;
		const int borderBottom = 30;
		const int markerHeight = 15;

		/// <summary>
		/// Zoom-out stops here; doubling from a power of two like 16 lands exactly on this value.
		/// </summary>
		const int MAX_DATA_PER_COLUMN = 1048576;

		/// <summary>
		/// Clamped at zero so a control smaller than its margins yields no columns.
		/// </summary>
		int GraphWidth { get { return Math.Max(Width - borderLeft - borderRight, 0); } }
		int GraphHeight { get { return Math.Max(Height - borderTop - borderBottom, 0); } }

		private memorytracker.AllocationHistory history;
		/// <summary>
		/// Index of the event shown in the leftmost column.
		/// </summary>
		int position;
		/// <summary>
		/// selectPos is the primary selected event and selectPos2 the other end of a range, or -1
		/// when no range is selected.
		/// </summary>
		int selectPos, selectPos2 = -1;
		memorytracker.MemoryState selectMemState;
		/// <summary>
		/// When true the vertical range fits the visible data; when false it spans zero to the
		/// history's peak used memory.
		/// </summary>
		bool autoZoom = true;

		memorytracker.IProcessor resolver;

		/// <summary>
		/// Cache built by CalculatePerColumnData; only the first perColumnDataLength entries are
		/// valid, and minValue/maxValue are the vertical range that DrawAxes and the draw methods
		/// also read.
		/// </summary>
		PerColumnData[] perColumnData;
		int perColumnDataLength;
		ulong maxValue;
		ulong minValue;
		bool perColumnDataDirty = true;

		/// <summary>
		/// Layout of one drawn marker: graphPos and length are in columns relative to borderLeft
		/// and form the hit area FindMarker tests.
		/// </summary>
		struct MarkerData
		{
			public string text;
			public int graphPos;
			public int length;
			public int eventPos;
			public int markerIndex;
		}
		/// <summary>
		/// Rebuilt on every paint, so hit-testing reflects the last painted layout.
		/// </summary>
		List<MarkerData> markerData = new List<MarkerData>();

		bool dragInProgress;
		int dragStartPosition;

		private SolidBrush markerTextBrush;
		private Font markerFont;

		/// <summary>
		/// delegate invoked to set the tooltip text
		/// </summary>
		ShowToolTipHandler m_EventShowToolTipEvent
			= new ShowToolTipHandler(delegate(string text) { });
		/// <summary>
		/// delegate invoked when allocations are to be highlighted
		/// </summary>
		SelectAllocationsHandler m_EventSelectAllocationsEvent
			= new SelectAllocationsHandler(delegate(IEnumerable<KeyValuePair<ulong, int>> indices, int pos, uint[] pageStatus) { });
		/// <summary>
		/// delegate invoked when a range of events is selected
		/// </summary>
		SelectEventsHandler m_EventSelectEventsEvent
			= new SelectEventsHandler(delegate(List<int> alloc, List<int> free) { });

		/// <summary>
		/// Raised with the marker's index in NamedMarkers when a marker label is Alt-clicked; every
		/// default handler is an empty delegate, so raising needs no null check.
		/// </summary>
		MarkerAltClickedEventHandler m_EventMarkerAltClickedEvent
			= new MarkerAltClickedEventHandler(delegate(int markerIndex) { });

		#endregion

		#region DataSet, ClearData

		/// <summary>
		/// After this, OnPaint and the mouse handlers return early because no history is set.
		/// </summary>
		public void ClearData()
		{
			SetData(null);
		}

		/// <summary>
		/// Set new history data container.
		/// </summary>
		public void SetData(memorytracker.AllocationHistory history)
		{
			// Resets the view to the first event at 16 events per column and clears both selection
			// ends; listeners get an empty selection only when a history is given.
			this.history = history;

			position = 0;
			dataPerColumn = 16;
			selectMemState = new memorytracker.MemoryState(history);
			selectPos = 0;
			selectPos2 = -1;
			perColumnDataLength = 0;
			if (history != null)
				m_EventSelectAllocationsEvent(new List<KeyValuePair<ulong, int>>(), 0, null);
			perColumnDataDirty = true;
			Invalidate();
		}

		/// <summary>
		/// Handle newly added data.
		/// </summary>
		/// <remarks>must only be called from within event of gui thread!</remarks>
		public void OnDataChanged()
		{
			// Repaints only when the visible window reached past the old data: with lastDataCount
			// 10000, 500 columns and 16 events per column, any position above 2000 triggers a
			// repaint.
			if (history == null)
				return;

			// If we are at the end, scroll to the last data.
			if (position > lastDataCount - GraphWidth * dataPerColumn)
			{
				perColumnDataDirty = true;
				Invalidate();
			}
			// Recorded after the test, so the next call compares against this count.
			lastDataCount = history.NumberOfEvents;
		}

		#endregion

		#region Test

		public TimeLine()
		{
			// Paints are composed off-screen before reaching the screen.
			DoubleBuffered = true;

			// The marker label brush and font are owned by the control and released in Dispose.
			markerTextBrush = new SolidBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
			markerFont = new Font("Arial", 8);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull<System.Drawing.SolidBrush>(ref markerTextBrush);
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull<System.Drawing.Font>(ref markerFont);
			}
		}

		#endregion

		#region OnResize, OnPaint

		/// <summary>
		/// The column count follows the width, so the cache must be rebuilt.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			perColumnDataDirty = true;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (history == null)
				return;

			lock (history)
			{
				// With a snapshot rate of 1024, 512 events per column replays events for detail,
				// while 2048 samples every second snapshot. Markers and the selection are drawn
				// after the data so they stay on top.
				if (dataPerColumn < history.UsedMemSnapshotRate)
				{
					if (perColumnDataDirty)
						CalculatePerColumnData();

					DrawPerColumnData(e.Graphics);
				}
				else
				{
					DrawUsedMemSnapshots(e.Graphics);
				}

				DrawMarkers(e.Graphics);
				DrawSelection(e.Graphics);
			}

		}

		private void DrawSelection(Graphics g)
		{
			using (Pen pen = new Pen(Color.FromArgb(128, 255, 0, 0)))
			using (Brush brush = new SolidBrush(isEventRange ? Color.FromArgb(128, 255, 128, 0) : Color.FromArgb(128, 255, 0, 0)))
			{
				// Converts the selected event to a column; it may be negative or past the right
				// edge when scrolled away.
				int pos = (selectPos - position) / dataPerColumn;
				if (selectPos2 != -1)
				{
					int pos2 = (selectPos2 - position) / dataPerColumn;
					int lo = Math.Min(pos, pos2);
					int len = Math.Abs(pos2 - pos);
					
					// Clips the range fill to the graph: lo -5 with len 20 becomes lo 0 with len
					// 15.
					if (lo < 0)
					{
						len += lo;
						lo = 0;
					}
					if (lo + len > GraphWidth)
						len = GraphWidth - lo;

					g.FillRectangle(brush, borderLeft + lo, borderTop, len, GraphHeight);
				}
				// The selection line is drawn only when its column is visible.
				if (pos >= 0 && pos < GraphWidth)
					g.DrawLine(pen, borderLeft + pos, borderTop, borderLeft + pos, Height - borderBottom - 1);
			}
		}

		/// <summary>
		/// Sampling mode: each column shows one snapshot, so there is no per-event detail and no
		/// filter colouring.
		/// </summary>
		private void DrawUsedMemSnapshots(Graphics g)
		{
			int firstSnap = position / history.UsedMemSnapshotRate;
			// OnPaint only calls this when dataPerColumn is at least the snapshot rate; rate 1024
			// and 4096 events per column gives one snapshot every 4.
			int snapIncr = dataPerColumn / history.UsedMemSnapshotRate;

			int lastSnap = Math.Min(history.NumberOfEvents / history.UsedMemSnapshotRate, firstSnap + GraphWidth * snapIncr);
			// The bottom of the range comes from used bytes and the top from committed bytes when
			// page data exists, because committed memory is drawn behind used memory. No snapshots
			// in view resets minValue to 0.
			if (autoZoom)
			{
				maxValue = 0;
				minValue = UInt64.MaxValue;
				for (int col = firstSnap; col < lastSnap; col += snapIncr)
				{
					ulong used = history.GetUsedMemSnapshot(col);
					minValue = Math.Min(minValue, used);
					if (history.HasPageData)
					{
						ulong commited = history.GetNumCommitedPagesSnapshot(col) * (ulong)history.Info.PageSize;
						maxValue = Math.Max(maxValue, commited);
					}
					else
					{
						maxValue = Math.Max(maxValue, used);
					}
				}
				if (minValue == UInt64.MaxValue)
					minValue = 0;
			}
			else
			{
				minValue = 0;
				maxValue = history.MaxUsedMem;
			}


			DrawAxes(g);

			int y0 = Height - borderBottom - 1;

			// A flat range gives scale 0, so every bar has zero height and DrawVBar draws nothing.
			float scale = maxValue > minValue ? (float)GraphHeight / (float)(maxValue - minValue) : 0f;

			Color usedColor1 = Color.FromArgb(200, 96, 96, 96);
			Color commitedColor1 = Color.FromArgb(100, 128, 64, 64);

			using (Pen pen1 = new Pen(usedColor1))
			using (SolidBrush brush1 = new SolidBrush(usedColor1))
			using (Pen pen2 = new Pen(commitedColor1))
			using (SolidBrush brush2 = new SolidBrush(commitedColor1))
			{
				// The committed bar is drawn first so the used bar overlays it in the same column.
				for (int col = 0; col < GraphWidth && firstSnap + col * snapIncr < lastSnap; ++col)
				{
					if (history.HasPageData)
					{
						int h2 = (int)((history.GetNumCommitedPagesSnapshot(firstSnap + col * snapIncr) * (ulong)history.Info.PageSize - minValue) * scale);

						DrawVBar(g, brush2, pen2, borderLeft + col, y0, h2);
					}

					int h1 = (int)((history.GetUsedMemSnapshot(firstSnap + col * snapIncr) - minValue) * scale);

					DrawVBar(g, brush1, pen1, borderLeft + col, y0, h1);
				}
			}
		}

		/// <summary>
		/// Fills one entry per column by consuming dataPerColumn events at a time from an iterator
		/// started at position, and stops at the end of the data or of the graph. In auto-zoom the
		/// vertical range is accumulated from the columns as they are filled.
		/// </summary>
		private void CalculatePerColumnData()
		{
			perColumnData = new PerColumnData[GraphWidth];

			if (autoZoom)
			{
				minValue = UInt64.MaxValue;
				maxValue = 0;
			}
			else
			{
				minValue = 0;
				maxValue = history.MaxUsedMem;
			}

			int column = 0;
			HistoryIterator it = new HistoryIterator(history, position);
			for (bool has = it.MoveNext(); has && column < GraphWidth; ++column)
			{
				perColumnData[column].min = UInt64.MaxValue;
				perColumnData[column].max = 0;
				perColumnData[column].minCommited = UInt64.MaxValue;
				perColumnData[column].maxCommited = 0;
				perColumnData[column].firstEventIndex = -1;

				for (int i = 0; has && i < dataPerColumn; ++i)
				{
					// UsedBytes here already includes the event just consumed, so each column's
					// range covers the totals after each of its events.
					perColumnData[column].min = Math.Min(perColumnData[column].min, it.UsedBytes);
					perColumnData[column].max = Math.Max(perColumnData[column].max, it.UsedBytes);

					if (it.Test(allocFilter))
					{
						if (perColumnData[column].firstEventIndex == -1)
							perColumnData[column].firstEventIndex = it.Position;

						++perColumnData[column].filterPassCount;
						if (it.IsAlloc)
							++perColumnData[column].allocCount;
					}

					if (history.HasPageData)
					{
						// Committed bytes are the page count times the page size, computed in
						// ulong.
						perColumnData[column].minCommited = Math.Min(perColumnData[column].minCommited, it.NumCommitedPages * (ulong)history.Info.PageSize);
						perColumnData[column].maxCommited = Math.Max(perColumnData[column].maxCommited, it.NumCommitedPages * (ulong)history.Info.PageSize);
					}


					has = it.MoveNext();
				}

				// With page data the top of the range is the committed maximum, since committed
				// bars reach higher than used bars.
				if (autoZoom)
				{
					minValue = Math.Min(minValue, perColumnData[column].min);
					if (history.HasPageData)
						maxValue = Math.Max(maxValue, perColumnData[column].maxCommited);
					else
						maxValue = Math.Max(maxValue, perColumnData[column].max);
				}
			}
			if (minValue == UInt64.MaxValue)
				minValue = 0;

			// Fewer columns than GraphWidth when the data ends inside the view; the draw and
			// tooltip code read only this many.
			perColumnDataLength = column;
			perColumnDataDirty = false;
		}
		

		/// <summary>
		/// Starts at the named marker closest to position, which can lie left of the view and then
		/// draws as a label clipped at the left edge. Markers named "frame" or starting with "page
		/// " are skipped when hidden, and the list stops at the first marker past the right edge.
		/// </summary>
		private void DrawMarkers(Graphics g)
		{
			markerData = new List<MarkerData>();

			int firstMarker = history.GetClosestNamedMarkerIndex(position);
			// The index is taken before Skip, so it is the marker's index in the full NamedMarkers
			// list.
			var markers = history.NamedMarkers
				.Select((KeyValuePair<int, string> kv, int index) => new { index = index, eventIndex = kv.Key, name = kv.Value, position = (kv.Key - position) / dataPerColumn })
					.Skip(firstMarker)
					.Where(m => !(hideFrameMarkers && m.name == "frame") && !(hidePageMarkers && m.name.StartsWith("page ")))
					.TakeWhile(m => m.position < GraphWidth)
					.Reverse();
			// Drawing right to left lets each label extend up to the next drawn marker: markers at
			// columns 10 and 40 get lengths GraphWidth - 40 and 30. A marker in the same column as
			// the one to its right is not drawn.
			int goalPos = GraphWidth;
			foreach (var m in markers)
			{
				if (goalPos != m.position)
				{
					DrawMarker(g, markerFont, markerTextBrush, m.name, m.position, goalPos - m.position, m.eventIndex, m.index);
					goalPos = m.position;
				}
			}
		}

		/// <summary>
		/// The line and label turn red when the marker's event is the selected event.
		/// </summary>
		private void DrawMarker(Graphics g, Font font, SolidBrush brushText, string text, int pos, int length, int eventPos, int markerIndex)
		{
			using (Pen pen = new Pen(Color.FromArgb(0x80, 200, 100, 50)))
			using (Pen penSelect = new Pen(Color.FromArgb(128, 255, 0, 0)))
			{
				if (pos >= 0) // don't draw markers that are off screen
					g.DrawLine(eventPos == selectPos ? penSelect : pen, borderLeft + pos, markerHeight, borderLeft + pos, Height - borderBottom - 1);

				// Labels are drawn only when more than two columns are free, and are cut to the
				// smaller of the free space and the text width plus 3. Narrower markers still get
				// a one-column hit area.
				if (length > 2)
				{
					SizeF size = g.MeasureString(text, font);
					int width = (int)size.Width + 3;
					length = Math.Min(length - 1, width);
					markerData.Add(new MarkerData { text = text, graphPos = pos, length = length, eventPos = eventPos, markerIndex = markerIndex });
					using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(
							new Point(borderLeft + pos, 0), new Point(borderLeft + pos + width, 0),
							Color.FromArgb(0x80, 200, 100, 50),
							Color.FromArgb(0x96, 200, 100, 50)))
					{
						using (Brush selectBrush = new SolidBrush(Color.FromArgb(128, 255, 0, 0)))
						{
							// A marker left of the view clips its label from borderLeft, so only
							// the part inside the graph is painted.
							if (pos < 0)
								g.SetClip(new RectangleF(borderLeft, 15, length + pos, 15));
							else
								g.SetClip(new RectangleF(borderLeft + pos + 1, 15, length - 1, 15));

							RectangleF rect = new RectangleF(borderLeft + pos + 1, 15, length - 1, 15);
							Brush br = eventPos == selectPos ? selectBrush : brush;
							g.FillRectangle(br, rect);
							g.DrawString(text, font, brushText, borderLeft + pos, 15);
							g.ResetClip();
						}
					}
				}
				else
				{
					markerData.Add(new MarkerData { text = text, graphPos = pos, length = 1, eventPos = eventPos, markerIndex = markerIndex });
				}
			}
		}

		/// <summary>
		/// Returns the first marker whose span covers the column, or a default struct with null
		/// text when none does; callers check the text for that case.
		/// </summary>
		private MarkerData FindMarker(int pos)
		{
			return markerData.Find(delegate(MarkerData md)
			{
				return md.graphPos <= pos && md.graphPos + md.length > pos;
			});
		}

		/// <summary>
		/// Per column, a solid bar rises from the bottom to the minimum and a fainter bar spans
		/// from minimum to maximum, for committed and then used bytes. It relies on minValue and
		/// maxValue set by CalculatePerColumnData.
		/// </summary>
		private void DrawPerColumnData(Graphics g)
		{
			DrawAxes(g);
			int y0 = Height - borderBottom - 1;
			int h = Height - borderBottom - borderTop;
			float scale = maxValue > minValue ? (float)h / (float)(maxValue - minValue) : 0f;

			Color usedColor1 = Color.FromArgb(100, 128, 64, 64);

			using (Pen pen1 = new Pen(usedColor1))
			using (SolidBrush brush1 = new SolidBrush(usedColor1))
			using (Pen pen2 = new Pen(usedColor1))
			using (SolidBrush brush2 = new SolidBrush(usedColor1))
			{
				for (int col = 0; col < perColumnDataLength; ++col)
				{
					if (history.HasPageData)
					{
						// In auto-zoom minValue comes from used bytes, so a lower committed
						// minimum is raised to it before the unsigned subtraction.
						ulong minC = perColumnData[col].minCommited < minValue ? minValue : perColumnData[col].minCommited;
						int h2a = (int)((float)(minC - minValue) * scale);
						int h2b = (int)((float)(perColumnData[col].maxCommited - minValue) * scale);

						DrawVBar(g, brush1, pen1, borderLeft + col, y0, h2a);
						DrawVBar(g, brush2, pen2, borderLeft + col, y0 - h2a, h2b - h2a);
					}

					int h1a = (int)((float)(perColumnData[col].min - minValue) * scale);
					int h1b = (int)((float)(perColumnData[col].max - minValue) * scale);

					// generate color based on filter result
					int openCount = perColumnData[col].filterPassCount == 0 ? 0 : perColumnData[col].allocCount * 255 / perColumnData[col].filterPassCount;
					int alpha = perColumnData[col].filterPassCount > 0 ? 255 : 16;
					Color dataColor = Color.FromArgb(alpha, 0x00, (int)((255 - openCount)*0.8), openCount);
					Color dataColor1 = Color.FromArgb(alpha/2, 0x00, (int)((255 - openCount) * 0.8), openCount);

					using (Pen dataPen = new Pen(dataColor))
					using (SolidBrush dataBrush = new SolidBrush(dataColor))
					using (Pen dataPen1 = new Pen(dataColor1))
					using (SolidBrush dataBrush1 = new SolidBrush(dataColor1))
					{
						DrawVBar(g, dataBrush, dataPen, borderLeft + col, y0, h1a);
						DrawVBar(g, dataBrush1, dataPen1, borderLeft + col, y0 - h1a, h1b - h1a);
					}

				}
			}

		}

		/// <summary>
		/// Gridlines are spaced by a power of 128 that leaves fewer than 128 steps: a range of
		/// 1,000,000 gives spacing 16384, starting at the first multiple above minValue. Labels
		/// show the byte range on the left and the event range along the bottom.
		/// </summary>
		private void DrawAxes(Graphics g)
		{
			int y0 = Height - borderBottom - 1;
			float scale = maxValue > minValue ? (float)GraphHeight / (float)(maxValue - minValue) : 0f;
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, 0, 0, 255)))
			using (Pen pen = new Pen(Color.FromArgb(32, 128, 128, 128)))
			using (Font font = new Font("Arial", 8))
			{
				ulong range = maxValue - minValue;
				ulong tickWhole = 1;
				while(range >= 128)
				{
					range /= 128;
					tickWhole *= 128;
				}

				ulong val = (minValue / tickWhole + 1) * tickWhole;
				while (val < maxValue)
				{
					int yTick = (int)((double)(val - minValue) * scale);
					g.DrawLine(pen, borderLeft, y0 - yTick, Width - borderRight, y0 - yTick);
					val += tickWhole;
				}
				g.DrawString(MemAmountToString(minValue), font, brush, new PointF(10, y0 - font.GetHeight() / 2));
				g.DrawString(MemAmountToString(maxValue), font, brush, new PointF(10, borderTop - font.GetHeight() / 2));

				String s = "<- " + MemAmountToString(maxValue - minValue) + " ->";
				SizeF size = g.MeasureString(s, font);
				StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical);
				g.DrawString(s, font, brush, new PointF(10, borderTop + (GraphHeight - (int)size.Width) / 2), sf);

				g.DrawString(position.ToString(), font, brush, new PointF(borderLeft, Height - font.GetHeight() - 10));
				String label = (position + GraphWidth * dataPerColumn).ToString();
				size = g.MeasureString(label, font);
				g.DrawString(label, font, brush, new PointF(Width - borderRight - (int)size.Width, Height - font.GetHeight() - 10));
				s = "<- " + (GraphWidth * dataPerColumn).ToString() + " ->";
				size = g.MeasureString(s, font);
				g.DrawString(s, font, brush, new PointF(borderLeft + (GraphWidth - (int)size.Width) / 2, Height - font.GetHeight() - 10));

			}
		}

		/// <summary>
		/// Divides by 1024 with truncation until below 1024: 1,500,000 gives 1464 and then 1,
		/// printed as "1M".
		/// </summary>
		private string MemAmountToString(ulong amount)
		{
			int exp = 0;
			while (amount >= 1024)
			{
				amount /= 1024;
				exp++;
			}
			string[] units = new string[] { "", "K", "M", "G", "T" };

			return amount.ToString() + units[exp];
		}

		/// <summary>
		/// Draws h pixels upward from y, covering y down to y - h + 1. Zero or negative heights
		/// draw nothing, and a height of 1 fills a single pixel.
		/// </summary>
		private void DrawVBar(Graphics g, SolidBrush brush, Pen pen, int x, int y, int h)
		{
			if (h <= 0)
				return;

			if (h == 1)
			{
				g.FillRectangle(brush, x, y, 1, 1);
				return;
			}

			g.DrawLine(pen, x, y, x, y - h + 1);
		}

		#endregion

		#region OnMouseDown

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (history == null)
				return;

			lock (history)
			{
				// Right button starts a pan drag, ended in OnMouseUp and applied in OnMouseMove.
				if (e.Button == MouseButtons.Right)
				{
					dragInProgress = true;
					dragStartPosition = e.X;
				}

				if (e.Button == MouseButtons.Left)
				{
					int selectedPos = -1;
					if (e.X >= borderLeft && e.X < Width - borderRight && e.Y >= markerHeight)
					{
						// In the marker strip a click selects the marker's event; in the graph the
						// column maps to its first event: x 150, 16 per column and position 1000
						// give event 2600.
						if (e.Y < borderTop)
						{
							MarkerData md = FindMarker(e.X - borderLeft);
							if (md.text != null)
							{
								if ((Control.ModifierKeys & Keys.Alt) != 0)
									m_EventMarkerAltClickedEvent(md.markerIndex);
								selectedPos = md.eventPos;
							}
						}
						else if (e.Y < Height - borderBottom)
						{
							selectedPos = (e.X - borderLeft) * dataPerColumn + position;
						}
					}
					// Clicks outside the data are ignored. Shift compares memory against
					// selectPos, Control selects the event range from selectPos, and a plain click
					// makes a new single selection.
					if (selectedPos >= 0 && selectedPos < history.NumberOfEvents)
					{
						if ((Control.ModifierKeys & Keys.Shift) != 0)
							SelectMemDiff(selectedPos);
						else if ((Control.ModifierKeys & Keys.Control) != 0)
							SelectEvents(selectedPos);
						else
							Select(selectedPos);
					}
				}
			}
		}

		#endregion

		#region OnMouseUp

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (history == null)
				return;

			lock (history)
			{
				if (e.Button == MouseButtons.Right)
					dragInProgress = false;
			}
		}

		#endregion

		#region Select(pos), SelectEvents(pos), SelectMemDiff(pos)

		/// <summary>
		/// Reports the allocations still live at pos that pass the filter, together with the
		/// committed page status at that point; any range selection is cleared.
		/// </summary>
		private void Select(int pos)
		{
			selectPos = pos;
			selectPos2 = -1;
			Invalidate();

			selectMemState.MoveTo(pos);
			var lst = new List<KeyValuePair<ulong, int>>(selectMemState.Allocations.Where(delegate(KeyValuePair<ulong, int> kv)
			{
				memorytracker.MemoryEvent evt = history.GetMemoryEvent(kv.Value);
				memorytracker.FreeInfo freeInfo = evt.IsFreed ? history.GetMemoryEvent(evt.FreeEventIndex).FreeInfo : null;
				return allocFilter.TestAllocation(evt.address, evt.AllocationInfo, freeInfo);
			}));

			m_EventSelectAllocationsEvent(lst, pos, selectMemState.CommitedPages);
		}

		/// <summary>
		/// selectPos stays as the anchor. Events in [from, to) are sorted into allocation and free
		/// lists, each tested with its paired allocation or free info; the upper end itself is
		/// excluded.
		/// </summary>
		private void SelectEvents(int pos)
		{
			selectPos2 = pos;
			isEventRange = true;
			Invalidate();

			// Select allocations within the range.
			int fromPos = Math.Min(selectPos, selectPos2);
			int toPos = Math.Max(selectPos, selectPos2);
			List<int> allocList = new List<int>(toPos - fromPos);
			List<int> freeList = new List<int>(toPos - fromPos);
			for (int i = fromPos; i < toPos; ++i)
			{
				memorytracker.MemoryEvent evt = history.GetMemoryEvent(i);
				if (evt.IsAllocationEvent)
				{
					memorytracker.FreeInfo freeInfo = evt.IsFreed ? history.GetMemoryEvent(evt.FreeEventIndex).FreeInfo : null;
					if (allocFilter.TestAllocation(evt.address, evt.AllocationInfo, freeInfo))
						allocList.Add(i);
				}
				else
				{
					memorytracker.MemoryEvent allocationEvt = history.GetMemoryEvent(evt.AllocationEventIndex);
					if (allocFilter.TestAllocation(allocationEvt.address, allocationEvt.AllocationInfo, evt.FreeInfo))
						freeList.Add(i);
				}
			}
			m_EventSelectEventsEvent(allocList, freeList);
		}

		/// <summary>
		/// Reports allocations live at the later position but not live with the same event index at
		/// the earlier one, i.e. made between the two positions and still live. A key found with a
		/// different index at the earlier point still counts as new. No page status is sent.
		/// </summary>
		private void SelectMemDiff(int pos)
		{
			selectPos2 = pos;
			isEventRange = false;
			Invalidate();

			// Select memstate difference.
			memorytracker.MemoryState state1 = new memorytracker.MemoryState(history);
			memorytracker.MemoryState state2 = new memorytracker.MemoryState(history);
			if (selectPos < selectPos2)
			{
				state1.MoveTo(selectPos);
				state2.MoveTo(selectPos2);
			}
			else
			{
				state1.MoveTo(selectPos2);
				state2.MoveTo(selectPos);
			}
			var lst = new List<KeyValuePair<ulong, int>>(state2.Allocations.Where(delegate(KeyValuePair<ulong, int> kv)
			{
				int kv1;
				if (state1.TryGetAllocationIndex(kv.Key, out kv1) && kv1 == kv.Value)
					return false;
				memorytracker.MemoryEvent evt = history.GetMemoryEvent(kv.Value);
				memorytracker.FreeInfo freeInfo = evt.IsFreed ? history.GetMemoryEvent(evt.FreeEventIndex).FreeInfo : null;
				return allocFilter.TestAllocation(evt.address, evt.AllocationInfo, freeInfo);
			}
			));

			m_EventSelectAllocationsEvent(lst, pos, null);
		}

		#endregion

		#region OnMouseMove, CreateToolTipTextForEvent

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (history == null)
				return;

			lock (history)
			{
				string toolTip = null;
				if (dragInProgress)
				{
					// Dragging right by 10 pixels at 16 events per column moves the view 160
					// events earlier; position is clamped to the event range.
					position -= (e.X - dragStartPosition) * dataPerColumn;
					dragStartPosition = e.X;
					position = Math.Max(position, 0);
					position = Math.Min(position, history.NumberOfEvents - 1);
					perColumnDataDirty = true;
					Invalidate();
				}
				else if (e.X >= borderLeft && e.X < Width - borderRight && e.Y >= markerHeight)
				{
					// The marker strip shows the hovered label, or empty text when no marker is
					// hit.
					if (e.Y < borderTop)
					{
						MarkerData md = FindMarker(e.X - borderLeft);
						toolTip = md.text ?? "";
					}
					else if (dataPerColumn < history.UsedMemSnapshotRate && e.Y < Height - borderBottom)
					{
						int col = e.X - borderLeft;
						if (perColumnDataDirty)
							CalculatePerColumnData();
						if (col < perColumnDataLength)
						{
							int index = perColumnData[col].firstEventIndex;
							if (index != -1)
							{
								toolTip = string.Format("Used: {0}", perColumnData[col].max);
								if (history.HasPageData)
									toolTip += string.Format("   Commited: {0}", perColumnData[col].maxCommited);
								toolTip += "\n\n" + CreateToolTipTextForEvent(index);
							}
						}
					}
				}
				// Raised on every move; null text means the pointer is over no tooltip area.
				m_EventShowToolTipEvent(toolTip);
			}
		}

		/// <summary>
		/// Builds the hover text for one event and resolves call stacks through the resolver, which
		/// must be set via Resolver before hovering.
		/// </summary>
		private string CreateToolTipTextForEvent(int i)
		{
			memorytracker.MemoryEvent evt = history.GetMemoryEvent(i);
			StringBuilder stb = new StringBuilder("EVENT: ");
			stb.Append(i.ToString());
			if (evt.IsAllocationEvent)
			{
				stb.Append("  (ALLOCATION)\naddress: 0x");
				stb.Append(evt.address.ToString("x"));
				stb.Append("  size: ");
				stb.Append(evt.AllocationInfo.size.ToString());
				stb.Append("\n\ncallstack at allocation:\n");
				foreach (String str in resolver.ResolveStack(evt.AllocationInfo.stack))
				{
					stb.Append(str);
					stb.Append("\n");
				}
			}
			else
			{
				stb.Append("  (FREE)\naddress: 0x");
				stb.Append(evt.address.ToString("x"));
				stb.Append("  size: ");
				// A free event's size comes from its allocation, and its stack falls back to the
				// allocation stack when none was recorded at free time.
				memorytracker.MemoryEvent allocEv = history.GetMemoryEvent(evt.AllocationEventIndex);
				stb.Append(allocEv.AllocationInfo.size.ToString());
				memorytracker.FrameList frameList;
				if (evt.FreeInfo.stack != null)
				{
					stb.Append("\n\ncallstack at free:\n");
					frameList = evt.FreeInfo.stack;
				}
				else
				{
					stb.Append("\n\ncallstack at allocation:\n");
					frameList = allocEv.AllocationInfo.stack;
				}
				foreach (String str in resolver.ResolveStack(frameList))
				{
					stb.Append(str);
					stb.Append("\n");
				}
			}
			return stb.ToString();
		}

		#endregion

		#region OnMouseEnter, OnMouseWheel

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			// Select the view when we mouse-over it.
			Focus();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (history == null)
				return;

			lock (history)
			{
				// Both zoom directions keep the event under the cursor fixed: zooming out at
				// offset 100 with 16 per column moves position back 1600 and doubles to 32, so
				// position + 100 * 32 is the same event. Clamping at zero or at the last event can
				// shift it.
				if (e.X >= borderLeft && e.X < Width - borderRight)
				{
					if (e.Delta < 0)
					{
						// Zoom out.
						if (dataPerColumn < MAX_DATA_PER_COLUMN)
						{
							position -= (e.X - borderLeft) * dataPerColumn;
							dataPerColumn *= 2;
							position = Math.Max(position, 0);
							perColumnDataDirty = true;
							Invalidate();
						}
					}
					else
					{
						// Zoom in.
						if (dataPerColumn > 1)
						{
							// The offset is capped at the events left after position, so zooming
							// in near the end does not move position beyond the data.
							int offset = Math.Min((e.X - borderLeft) * dataPerColumn, history.NumberOfEvents - 1 - position);
							position += offset / 2;
							dataPerColumn /= 2;
							perColumnDataDirty = true;
							Invalidate();
						}
					}
				}
			}
		}

		#endregion

		#region MEMBERS, GET, SET

		/// <summary>
		/// Set the call stack resolver.
		/// </summary>
		public memorytracker.IProcessor Resolver
		{
			// Used only when building event tooltips.
			set { resolver = value; }
		}


		/// <summary>
		/// Set zoom mode.
		/// </summary>
		public bool AutoZoom
		{
			// Takes effect on the next paint, which rebuilds the cache with the new range rule.
			set
			{
				perColumnDataDirty = true;
				Invalidate();
				autoZoom = value;
			}
		}

		/// <summary>
		/// Set the allocation filter.
		/// </summary>
		public AllocFilter Filter
		{
			set
			{
				allocFilter = value;
				perColumnDataDirty = true;
				// With no history shown there is nothing to select; the filter applies to the next one.
				if (history == null)
					return;
				// Reruns whichever selection is active, so listeners receive results under the new
				// filter.
				if (selectPos2 == -1)
					Select(selectPos);
				else if (isEventRange)
					SelectEvents(selectPos2);
				else
					SelectMemDiff(selectPos2);
			}
		}

		public event ShowToolTipHandler ShowToolTipEvent
		{
			// Handlers are combined onto the initial empty delegate, so removing every added
			// handler still leaves a callable delegate.
			add { lock (this) { m_EventShowToolTipEvent = (ShowToolTipHandler)System.Delegate.Combine(m_EventShowToolTipEvent, value); } }
			remove { lock (this) { m_EventShowToolTipEvent = (ShowToolTipHandler)System.Delegate.Remove(m_EventShowToolTipEvent, value); } }
		}

		public event SelectAllocationsHandler SelectAllocationsEvent
		{
			add { lock (this) { m_EventSelectAllocationsEvent = (SelectAllocationsHandler)System.Delegate.Combine(m_EventSelectAllocationsEvent, value); } }
			remove { lock (this) { m_EventSelectAllocationsEvent = (SelectAllocationsHandler)System.Delegate.Remove(m_EventSelectAllocationsEvent, value); } }
		}

		public event SelectEventsHandler SelectEventsEvent
		{
			add { lock (this) { m_EventSelectEventsEvent = (SelectEventsHandler)System.Delegate.Combine(m_EventSelectEventsEvent, value); } }
			remove { lock (this) { m_EventSelectEventsEvent = (SelectEventsHandler)System.Delegate.Remove(m_EventSelectEventsEvent, value); } }
		}

		public bool HideFrameMarkers
		{
			get { return hideFrameMarkers; }
			// Markers are filtered while drawing, so a repaint is enough.
			set { hideFrameMarkers = value; Invalidate(); }
		}

		public bool HidePageMarkers
		{
			get { return hidePageMarkers; }
			set { hidePageMarkers = value; Invalidate(); }
		}

		public event MarkerAltClickedEventHandler MarkerAltClickedEvent
		{
			add { lock (this) { m_EventMarkerAltClickedEvent = (MarkerAltClickedEventHandler)System.Delegate.Combine(m_EventMarkerAltClickedEvent, value); } }
			remove { lock (this) { m_EventMarkerAltClickedEvent = (MarkerAltClickedEventHandler)System.Delegate.Remove(m_EventMarkerAltClickedEvent, value); } }
		}

		#endregion

	}
}
