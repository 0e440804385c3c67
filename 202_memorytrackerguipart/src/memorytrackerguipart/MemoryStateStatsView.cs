/*
 * Draws summary figures and two block-size histograms for one memory pool. SetData stores an
 * AllocationHistory, the live blocks as address-to-event-index pairs and an optional
 * committed-page bitmask. CalcStats then walks the blocks by address to compute used and free byte
 * totals, block counts and per-size bins. Invalidate triggers OnPaint, which draws the text row,
 * then the used histogram, and below it the free histogram.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using memorytracker;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace memorytrackerguipart
{
	public class MemoryStateStatsView : Control
	{
		private PoolInfo poolInfo = null;
		private AllocationHistory history = null;
		private IEnumerable<KeyValuePair<ulong, int>> eventIndices = null;

		/// <summary>
		/// Power-of-two size bins run from 16 bytes or less up to more than 2^28 bytes.
		/// </summary>
		const int numBins = 26;

		private ulong used = 0;
		private ulong numUsed = 0;
		private ulong free = 0;
		private ulong numFree = 0;

		/// <summary>
		/// Bitmask in which each set bit is a committed page; when null, the committed figures are
		/// not drawn.
		/// </summary>
		private uint[] pages = null;
		private ulong commited = 0;
		private uint numPages = 0;
		private uint numCommitedPages = 0;

		private int[] usedBins = new int[numBins];
		private int[] freeBins = new int[numBins];

		public MemoryStateStatsView()
		{
			DoubleBuffered = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
			using( Brush brushText = new SolidBrush( Color.FromArgb( 255, 0, 0, 0 ) ) )
			using( Font font = new Font( "Arial", 8.0f ) )
			{
				g.DrawString( string.Format( "Used bytes: {0}", used ), font, brushText, 20, 13 );
				g.DrawString( string.Format( "Allocations: {0}", numUsed ), font, brushText, 170, 13 );
				g.DrawString( string.Format( "Free bytes: {0}", free ), font, brushText, 320, 13 );
				g.DrawString( string.Format( "Free blocks: {0}", numFree ), font, brushText, 470, 13 );
				if( pages != null )
				{
					g.DrawString( string.Format( "Commited bytes: {0}", commited ), font, brushText, 620, 13 );
					g.DrawString( string.Format( "Commited pages: {0}/{1}", numCommitedPages, numPages ), font, brushText, 770, 13 );
				}

				// The control sizes itself during painting to a fixed width and the parent's
				// client height. The area below the 40-pixel text row is split into two equal
				// bands.
				Width = 1040;
				Height = Parent.ClientSize.Height;
				int w = Width;
				int h = (Height - 40)/2;

				using( Brush brushBG = new LinearGradientBrush( new Point( 0, 40 ), new Point( 0, 40 + h ), Color.FromArgb( 255, 255, 255, 255 ), Color.FromArgb( 255, 225, 225, 225 ) ) )
				using( Brush brushUsed = new LinearGradientBrush( new Point( 0, 40 ), new Point( 0, 40 + h ), Color.FromArgb( 255, 100, 100, 255 ), Color.FromArgb( 255, 0, 0, 225 ) ) )
				using( Brush brushFree = new LinearGradientBrush( new Point( 0, 40 ), new Point( 0, 40 + h ), Color.FromArgb( 255, 100, 255, 100 ), Color.FromArgb( 255, 0, 225, 0 ) ) )
				{
					DrawHistogram( usedBins, g, font, brushText, brushBG, brushUsed, 1, 41, w - 2, h - 2 );
					DrawHistogram( freeBins, g, font, brushText, brushBG, brushFree, 1, 40 + h + 1, w - 2, h - 2 );
				}
			}
		}

		/// <summary>
		/// Bar heights scale to the largest bin, and max starts at 1 so all-zero data draws empty
		/// bars without dividing by zero. Each of the 26 bars sits in a slot of w/27 pixels, fills
		/// 60% of it, and is shifted 0.7 slot right. For example, with w=1038 the slot is 38, a bar
		/// is 22 wide, and bar 0 starts at x+26.
		/// </summary>
		private void DrawHistogram( int[] data, Graphics g, Font font, Brush brushText, Brush brushBG, Brush brushBar, int x, int y, int w, int h )
		{
			g.FillRectangle( brushBG, x, y, w, h );

			int max = 1;
			foreach( int i in data)
				max = Math.Max( max, i );

			int barWidth = w / 27;
			// 50 pixels are kept free: 25 above the bars for the count and the rest below for the
			// size label.
			int barClientHeight = h - 50;

			using( Pen penLight = new Pen( Color.FromArgb( 128, 255, 255, 255 ) ) )
			using( Pen penDark = new Pen( Color.FromArgb( 128, 0, 0, 0 ) ) )
			{
				int i = 0;
				foreach(int value in data)
				{
					int barActWidth = (int)( 0.6 * barWidth );
					int barActHeight = value * barClientHeight / max;
					int barX = x + (int)( ( i+0.5 + 0.2 )*barWidth );
					int barY = y + 25 + barClientHeight - barActHeight;
					g.FillRectangle( brushBar, barX, barY, barActWidth, barActHeight );
					// Light top and left edges with dark bottom and right edges give each bar a
					// raised look.
					g.DrawLine( penLight, barX, barY, barX + barActWidth, barY );
					g.DrawLine( penLight, barX, barY, barX, barY + barActHeight );
					g.DrawLine( penDark, barX, barY + barActHeight, barX + barActWidth, barY + barActHeight );
					g.DrawLine( penDark, barX + barActWidth, barY, barX + barActWidth, barY + barActHeight );

					SizeF s = g.MeasureString(value.ToString(), font);
					// 0.3 slot is half the bar width, so the text is centred over the bar.
					g.DrawString( value.ToString(), font, brushText, barX + (int)( barWidth*0.3 ) - s.Width/2, barY - s.Height-5 );
					// Bin i is labelled by its upper bound 2^(i+4). The last, open-ended bin shows
					// its lower bound 2^28 as ">256M".
					string bottom = i < 25 ? MemAmountToString( 1 << ( i + 4 ) ) : ">" + MemAmountToString( 1 << ( i + 3 ) );
					s = g.MeasureString( bottom, font );
					g.DrawString( bottom, font, brushText, barX + (int)( barWidth*0.3 ) - s.Width/2, barY + barActHeight + 5 );

					i++;
				}
			}
		}

		/// <summary>
		/// Divides by 1024 until the value is below 1024 and appends the unit. Integer division
		/// truncates, so 1536 gives "1K" and 1&lt;&lt;20 gives "1M".
		/// </summary>
		private string MemAmountToString(int amount)
		{
			int i = 0;
			while( amount >= 1024 )
			{
				amount /= 1024;
				i++;
			}
			string[] u = { "", "K", "M", "G", "T" };
			return amount.ToString() + u[i];
		}

		/// <summary>
		/// Expects the pairs in ascending address order with no overlap. The gap from the end of
		/// the previous block to the next address is one free block, and the tail up to the pool
		/// end is another. Example: a pool at 0 of length 100 with blocks at 10 (size 20) and 30
		/// (size 10) gives free 10, used 20, a zero gap that is skipped, used 10, and tail free 60.
		/// </summary>
		private void CalcStats()
		{
			if( history == null || poolInfo == null )
				return;

			// Locks the same history object that CallTreeModel locks while reading events.
			lock( history )
			{
				used = 0;
				numUsed = 0;
				free = 0;
				numFree = 0;

				usedBins = new int[numBins];
				freeBins = new int[numBins];

				ulong curPos = poolInfo.StartAddress;
				ulong poolEnd = curPos + poolInfo.Length;
				ulong prePos = curPos;
				foreach( var pair in eventIndices )
				{
					AllocationInfo info = history.GetMemoryEvent( pair.Value ).AllocationInfo;
					ulong freeBlock = pair.Key - prePos;
					prePos = pair.Key + info.size;
					if( freeBlock > 0 )
						AddFreeBlock( freeBlock );
					AddUsedBlock( info.size );
				}
				ulong lastBlock = poolEnd - prePos;
				if( lastBlock > 0 )
					AddFreeBlock( lastBlock );

				commited = 0;
				numPages = 0;
				numCommitedPages = 0;
				if( pages != null )
				{
					numPages = (uint)( history.Info.Length / history.Info.PageSize );
					foreach( uint page in pages )
						numCommitedPages += PopCount( page );
					commited = numCommitedPages * history.Info.PageSize;
				}
			}
		}

		/// <summary>
		/// Counts set bits in parallel: it sums bit pairs, then nibbles, then bytes; the multiply
		/// gathers the byte sums into the top byte.
		/// </summary>
		uint PopCount(uint i)
		{
			i = i - ( ( i >> 1 ) & 0x55555555 );
			i = ( i & 0x33333333 ) + ( ( i >> 2 ) & 0x33333333 );
			return ( ( i + ( i >> 4 ) & 0xF0F0F0F ) * 0x1010101 ) >> 24;
		}

		/// <summary>
		/// binIdx grows until 2^binIdx is at least the size, capped at 29, so the bin is 0..25. For
		/// 100 bytes, 16, 32 and 64 are smaller, so it stops at 128, which is bin 3. Sizes of 16 or
		/// less, including 0, go to bin 0.
		/// </summary>
		void AddUsedBlock( ulong usedBlock )
		{
			numUsed++;
			used += usedBlock;

			int binIdx = 4;
			for( ; usedBlock > (uint)( 1 << binIdx ) && binIdx < 29; ++binIdx ) {}
			usedBins[binIdx - 4]++;
		}

		void AddFreeBlock( ulong freeBlock )
		{
			numFree++;
			free += freeBlock;

			int binIdx = 4;
			for( ; freeBlock > (uint)( 1 << binIdx ) && binIdx < 29; ++binIdx ) {}
			freeBins[binIdx - 4]++;
		}

		/// <summary>
		/// Only the inputs and page figures are reset; byte totals, counts and bins keep their last
		/// values until the next SetData.
		/// </summary>
		public void ClearData()
		{
			poolInfo = null;
			history = null;
			eventIndices = null;
			pages = null;
			commited = 0;
			numPages = 0;
			numCommitedPages = 0;
			Invalidate();
		}

		/// <summary>
		/// Pool bounds come from history.Info. The statistics are computed once here, not on each
		/// paint.
		/// </summary>
		public void SetData( AllocationHistory history, IEnumerable<KeyValuePair<ulong, int>> eventIndices, uint[] pages )
		{
			poolInfo = history.Info;
			this.history = history;
			this.eventIndices = eventIndices;
			this.pages = pages;

			CalcStats();

			Invalidate();
		}
	}
}
