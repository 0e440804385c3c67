/*
 * Maps a mouse point in the sequence editor to what lies under it (timeline knobs, header
 * splitter, track headers, track items or their handles) and fills a HitTestInfo passed by
 * reference. HitTest tries the regions in a fixed order and hands off to one private test per
 * region. The header and track tests walk the visible nodes from top to bottom, stacking each
 * node's height onto a rectangle shifted by the vertical scroll value. When a track item itself is
 * hit, the group of items it belongs to is kept as the hover group until the next call.
 */
using TelmeVex;
using System;
using System.Collections.Generic;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	internal class HitTester
	{
		/// <summary>
		/// Items grouped with the last hit track item; null unless the latest HitTest landed on a
		/// track item.
		/// </summary>
		private List<ITrackItem> mHoverGroup;
		private readonly SequenceEditorControl editor;

		public HitTester(SequenceEditorControl editor)
		{
			this.editor = editor;
		}

		public List<ITrackItem> HoverGroup
		{
			get
			{
				return this.mHoverGroup;
			}
		}

		/// <summary>
		/// Converts a layout position to client Y by adding the tracks top and subtracting the
		/// scroll value when the scrollbar is enabled, e.g. position 40, top 20, scroll 30 gives
		/// 30.
		/// </summary>
		public int GetNodeY(ISequenceNode node)
		{
			int y = this.editor.TrackLayout.GetVisiblePos(node);
			y += this.editor.TrackLayout.TracksRect.Top;
			if (this.editor.VScrollbar.Enabled)
			{
				y -= this.editor.VScrollbar.Value;
			}
			return y;
		}

		/// <summary>
		/// Inverse of GetNodeY: turns client Y back into layout space before asking the layout for
		/// the node.
		/// </summary>
		public ISequenceNode GetNodeAtY(int y)
		{
			y -= this.editor.TrackLayout.TracksRect.Top;
			if (this.editor.VScrollbar.Enabled)
			{
				y += this.editor.VScrollbar.Value;
			}
			return this.editor.TrackLayout.GetNodeAtY(y);
		}

		public HitTestArea HitTest(Point p, ref HitTestInfo info)
		{
			// Cleared first so a hover group from an earlier call never survives a miss.
			this.mHoverGroup = null;
			info.Area = HitTestArea.Nothing;
			info.Pos = p;
			// Regions are tried in this order and the first match wins, so the timeline takes
			// precedence over anything overlapping it.
			Rectangle rect = this.editor.TrackLayout.TimeLineHitRect;
			if (rect.Contains(p))
			{
				return this.HitTestTimeLine(p, ref info);
			}
			Rectangle r2 = this.editor.TrackLayout.TrackHeadersSizerRect;
			if (r2.Contains(p))
			{
				info.Area = HitTestArea.TitleAreaSplitter;
				return info.Area;
			}
			rect = this.editor.TrackLayout.TrackHeadersRect;
			if (rect.Contains(p))
			{
				return this.HitTestTitleArea(p, ref info);
			}
			if (this.editor.TrackLayout.TracksRect.Contains(p))
			{
				// The return value is not needed here; the result is read from info.Area.
				this.HitTestTrackArea(p, ref info);
				if (info.Area == HitTestArea.TrackItem)
				{
					this.mHoverGroup = this.editor.TrackItems.GetItemGroup(info.Item);
				}
				return info.Area;
			}
			return info.Area;
		}

		/// <summary>
		/// Defaults to Timeline; the time knob, play range end and play range start rectangles are
		/// then tried in that order.
		/// </summary>
		private HitTestArea HitTestTimeLine(Point p, ref HitTestInfo info)
		{
			info.Area = HitTestArea.Timeline;
			Rectangle r = this.editor.TrackLayout.ActualTimeKnobRect;
			if (r.Contains(p))
			{
				info.Area = HitTestArea.ActualTimeKnob;
			}
			else
			{
				r = this.editor.TrackLayout.PlayRangeEndRect;
				if (r.Contains(p))
				{
					info.Area = HitTestArea.PlayRangeEnd;
				}
				else
				{
					if (this.editor.TrackLayout.PlayRangeStartRect.Contains(p))
					{
						info.Area = HitTestArea.PlayRangeStart;
					}
				}
			}
			return info.Area;
		}

		private HitTestArea HitTestTitleArea(Point p, ref HitTestInfo info)
		{
			info.Area = HitTestArea.TitleAreaEmptySpace;
			if (this.editor.TrackLayout == null)
			{
				return HitTestArea.Nothing;
			}
			Rectangle r = this.editor.TrackLayout.TrackHeadersRect;
			if (this.editor.VScrollbar.Enabled)
			{
				r.Y -= this.editor.VScrollbar.Value;
			}
			foreach (ISequenceNode node in this.editor.TrackLayout.VisibleNodes)
			{
				r.Height = this.editor.TrackLayout.GetHeight(node);
				// Resizable tracks get a 6-pixel band centred on their bottom edge, tested before
				// the row itself, so the sizer wins and also reaches 3 pixels into the next row.
				if (node is ITrack && !node.FixedHeight)
				{
					Rectangle sizerRect = r;
					sizerRect.Y = r.Bottom - 3;
					sizerRect.Height = 6;
					if (sizerRect.Contains(p))
					{
						info.Node = node;
						info.Area = HitTestArea.TitleAreaTrackBottom;
						return info.Area;
					}
				}
				if (r.Contains(p))
				{
					info.Node = node;
					// Each nesting level indents the name by 16 pixels; a point left of the name,
					// e.g. within the first 32 pixels at level 2, gives TitleAreaIndent.
					int levelOffset = this.editor.TrackLayout.GetLevel(node) * 16;
					Rectangle nameRect = r;
					nameRect.X += levelOffset;
					nameRect.Width -= levelOffset;
					if (nameRect.Contains(p))
					{
						if (!node.SubNodes.IsEmpty<ISequenceNode>())
						{
							// Builds the 15x15 expand button: the inflate moves it 4 right and 1
							// down, then it is shifted by half the spare height, so a 25-pixel row
							// puts it 6 to 21 pixels below the row top.
							nameRect.Inflate(-4, -1);
							nameRect.Y += (r.Height - 15) / 2;
							nameRect.Size = new Size(15, 15);
							if (nameRect.Contains(p))
							{
								info.Area = HitTestArea.TitleAreaExpandNodeButton;
								return info.Area;
							}
						}
						info.Area = (node.IsTrackGroup ? HitTestArea.GroupTitleArea : HitTestArea.TrackTitleArea);
						return info.Area;
					}
					info.Area = HitTestArea.TitleAreaIndent;
					return info.Area;
				}
				// Rows stack, so the next node starts where this one ended.
				r.Y += r.Height;
			}
			return info.Area;
		}

		private HitTestArea HitTestTrackArea(Point p, ref HitTestInfo info)
		{
			info.Area = HitTestArea.Nothing;
			if (this.editor.TrackLayout == null)
			{
				return HitTestArea.Nothing;
			}
			Rectangle r = this.editor.TrackLayout.TracksRect;
			if (this.editor.VScrollbar.Enabled)
			{
				r.Y -= this.editor.VScrollbar.Value;
			}
			// Item data is rebuilt before TrackItems.Items is read below.
			this.editor.TrackItems.BuildItemData();
			foreach (ISequenceNode node in this.editor.TrackLayout.VisibleNodes)
			{
				r.Height = this.editor.TrackLayout.GetHeight(node);
				if (node is ITrack)
				{
					// A 3-pixel band starting 2 pixels above the track's bottom edge is tested
					// before the items, so the track resize edge wins over them.
					Rectangle pauseRect = r;
					pauseRect.Y = r.Bottom - 2;
					pauseRect.Height = 3;
					if (pauseRect.Contains(p))
					{
						info.Node = node;
						info.Area = HitTestArea.TrackBottom;
						return info.Area;
					}
					if (r.Contains(p))
					{
						List<ITrackItem> list = this.editor.TrackItems.Items[node as ITrack];
						foreach (ITrackItem item in list)
						{
							// Item edges in client pixels, floored; the item rectangle is then
							// narrowed by 1 pixel at top and bottom.
							int x0 = this.editor.Time.SecondsToClientPixelXFloor(item.Start);
							int x = this.editor.Time.SecondsToClientPixelXFloor(item.Start + item.Length);
							Rectangle itemrect = r;
							itemrect.X = x0;
							itemrect.Width = x - x0;
							itemrect.Y += 1;
							itemrect.Height -= 2;
							if (itemrect.Contains(p))
							{
								// Inside an item, a handle hit wins; otherwise a point within 2
								// pixels of the right edge of a resizable, unlocked item becomes
								// TrackItemEnd.
								if (this.HitTestItem(p, ref info, item, itemrect) != HitTestArea.TrackItemHandle && p.X.InRange(x - 2, x + 2) && (item.Options & TrackItemOptions.ScaleResizable) != TrackItemOptions.None && !this.editor.TrackItems.IsItemLockedEx(item))
								{
									info.Item = item;
									info.Area = HitTestArea.TrackItemEnd;
								}
								return info.Area;
							}
							// Covers points just past the item's end, up to 2 pixels to the right,
							// which lie outside itemrect.
							if (p.X.InRange(x - 2, x + 2) && (item.Options & TrackItemOptions.ScaleResizable) != TrackItemOptions.None && !this.editor.TrackItems.IsItemLockedEx(item))
							{
								info.Item = item;
								info.Area = HitTestArea.TrackItemEnd;
								return info.Area;
							}
							// Looped copies also count as the item: start 2, length 1 and 3 loops
							// span seconds 2 to 5, while int.MaxValue loops reach at least the
							// row's right edge.
							if (item.LoopCount > 1)
							{
								int x2 = (item.LoopCount == 2147483647) ? Math.Max(x, r.Right) : this.editor.Time.SecondsToClientPixelXFloor(item.Start + (double)item.LoopCount * item.Length);
								itemrect.Width = x2 - x0;
								if (itemrect.Contains(p))
								{
									info.Area = HitTestArea.TrackItem;
									info.Item = item;
									return info.Area;
								}
							}
						}
						// In the track row but on no item.
						info.Area = HitTestArea.TrackBackground;
						info.Node = node;
						return info.Area;
					}
				}
				else if (r.Contains(p))
				{
					// Non-track nodes are hit as a single Group row.
					info.Area = HitTestArea.Group;
					info.Node = node;
					return info.Area;
				}
				r.Y += r.Height;
			}
			return info.Area;
		}

		/// <summary>
		/// The point is made relative to the item's top-left before the item editor tests it; a
		/// handle hit clears info.Item, otherwise the item is reported.
		/// </summary>
		private HitTestArea HitTestItem(Point p, ref HitTestInfo info, ITrackItem item, Rectangle itemrect)
		{
			ITrackItemEditor editor = item.Editor;
			if (editor != null)
			{
				p.Offset(-itemrect.Left, -itemrect.Top);
				ITrackItemHandle handle = editor.HitTest(p);
				if (handle != null)
				{
					info.Area = HitTestArea.TrackItemHandle;
					info.Item = null;
					info.Handle = handle;
					return info.Area;
				}
			}
			info.Area = HitTestArea.TrackItem;
			info.Item = item;
			return info.Area;
		}
	}
}
