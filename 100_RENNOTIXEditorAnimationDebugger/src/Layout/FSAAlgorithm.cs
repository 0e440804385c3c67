/*
 * Removes overlap among the wrapped rectangles in two passes, first along X and then along Y, and
 * each pass only moves rectangles toward larger coordinates. Each pass sorts the shared
 * wrappedRectangles list by center and treats rectangles with identical centers as one column or
 * row. Each group gets a push derived from the overlap vectors that force and force2 compute
 * against earlier groups, plus those groups' own pushes. New coordinates are buffered and written
 * back only after the whole pass, so every overlap test within a pass uses the positions the pass
 * started with.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	/// <summary>
	/// Works on wrappedRectangles, whose entries expose the mutable Rectangle field and the
	/// CenterX/CenterY values that both passes read and rewrite.
	/// </summary>
	public class FSAAlgorithm<TObject> : OverlapRemovalAlgorithmBase<TObject> where TObject : class
	{
		#region Constructors

		public FSAAlgorithm(IDictionary<TObject, RectangleF> rectangles)
			: base(rectangles)
		{
		}

		#endregion

		protected override void RemoveOverlap()
		{
			// An empty list returns at once, since both passes read element 0 without checking the
			// count.
			if( wrappedRectangles.Count <= 0 )
				return;

			// Order matters: Vertical sorts and measures with the X positions Horizontal has just
			// written.
			Horizontal();
			Vertical();
		}

		/// <summary>
		/// Returns how far vj must move from vi, along the line between their centers, for the
		/// boxes to stop overlapping. The result is negative or zero when they do not overlap. The
		/// branch is chosen by comparing the center slope with the slope of the summed sizes; a
		/// flatter slope means the boxes meet through their left and right sides. Example: vi
		/// (0,0,10,10) and vj (6,2,10,10) give dx 6, dy 2 and slope 1/3 against 1, so X = 10 - 6 =
		/// 4 and Y = 4/3.
		/// </summary>
		protected PointF force(RectangleF vi, RectangleF vj)
		{
			PointF OverlapMinDistance = new PointF( 0, 0 );
			PointF vjCenter = new PointF( vj.Left + vj.Width * 0.5f, vj.Top + vj.Height * 0.5f);
			PointF viCenter = new PointF( vi.Left + vi.Width * 0.5f, vi.Top + vi.Height * 0.5f);
			PointF center2CenterDist = new PointF( vjCenter.X - viCenter.X, vjCenter.Y - viCenter.Y);
			float vXDistance = Math.Abs( center2CenterDist.X );
			float vYDistance = Math.Abs( center2CenterDist.Y );
			// Identical centers give 0/0 = NaN, which fails every comparison below, so the result
			// stays (0,0). A dx of 0 on its own gives an infinite slope, which takes the second
			// branch and yields X = 0.
			float tan_ij = center2CenterDist.Y / center2CenterDist.X;
			float tan_view = (vi.Height + vj.Height) / (vi.Width + vj.Width);
		
			// Flat or horizontal center line: X is the horizontal overlap, signed by the direction
			// of dx, and Y follows from the slope.
			if( (tan_ij <= tan_view && tan_ij > 0 ) ||  (-tan_view <= tan_ij && tan_ij < 0) || tan_ij == 0 )
			{
				OverlapMinDistance.X = (( center2CenterDist.X)/( vXDistance )) * ((( vi.Width + vj.Width) / 2.0f ) - vXDistance);	// horizontal movement
				OverlapMinDistance.Y = OverlapMinDistance.X * tan_ij;	// vertical movement
			}
			// Steep center line: Y is the vertical overlap, and X is scaled back through the
			// slope.
			if( (tan_ij > tan_view && tan_ij > 0) ||  (-tan_view > tan_ij && tan_ij < 0) )
			{
				OverlapMinDistance.Y = ((center2CenterDist.Y)/( vYDistance )) * ((( vi.Height + vj.Height) / 2.0f ) - vYDistance);		// vertical movement
				OverlapMinDistance.X = OverlapMinDistance.Y / tan_ij;		// horizontal movement
			}
			return OverlapMinDistance;
		}
		/// <summary>
		/// Used by Vertical for the push distance. Returns (0,0) unless the rectangles intersect.
		/// Otherwise each axis gets the half-sum minus the signed center difference; X is replaced
		/// by Y over the slope when X is larger, and both are clamped at 0. Example: vi (0,0,10,10)
		/// and vj (4,6,10,10) give X 6 and Y 4, then X = 4 / 1.5 ≈ 2.67.
		/// </summary>
		protected PointF force2(RectangleF vi, RectangleF vj)
		{
			PointF OverlapMinDistance = new PointF( 0, 0 );
			PointF vjCenter = new PointF( vj.Left + vj.Width * 0.5f, vj.Top + vj.Height * 0.5f);
			PointF viCenter = new PointF( vi.Left + vi.Width * 0.5f, vi.Top + vi.Height * 0.5f);
			PointF center2CenterDist = new PointF( vjCenter.X - viCenter.X, vjCenter.Y - viCenter.Y );

			float tan_ij = center2CenterDist.Y / center2CenterDist.X;

			if( vi.IntersectsWith( vj ) )
			{
				OverlapMinDistance.X = ((vi.Width + vj.Width) / 2.0f) - center2CenterDist.X;
				OverlapMinDistance.Y = ((vi.Height + vj.Height) / 2.0f) - center2CenterDist.Y;

				if( OverlapMinDistance.X > OverlapMinDistance.Y && tan_ij != 0 )
					OverlapMinDistance.X = OverlapMinDistance.Y / tan_ij;

				OverlapMinDistance.X = Math.Max( OverlapMinDistance.X, 0 );
				OverlapMinDistance.Y = Math.Max( OverlapMinDistance.Y, 0 );
			}
			return OverlapMinDistance;
		}

		/// <summary>
		/// Returns the sum of squared X moves, which RemoveOverlap discards. A rectangle v is
		/// pushed by the largest force(u,v).X plus u's own recorded push, taken over every u in
		/// earlier columns, so pushes chain: if u was moved 5 and still overlaps v by 4, v moves 9.
		/// A whole column takes the largest push among its members so they stay aligned.
		/// </summary>
		protected double Horizontal()
		{
			// List.Sort does not keep the order of equal keys, but rectangles with the same
			// CenterX end up adjacent and are handled as one column anyway.
			wrappedRectangles.Sort(( p1, p2 ) =>
				ReferenceEquals( p1, p2 ) ? 0 :
				p1.CenterX < p2.CenterX ? -1 :
				p1.CenterX > p2.CenterX ? +1 :
				0);

			int i = 0, count = wrappedRectangles.Count;
			var rectWithSmallestLeft = wrappedRectangles[ 0 ];
			float overlapX = 0, 
				smallestLeft = rectWithSmallestLeft.CenterX;
            // Each rectangle's push, read back when a later column adds an earlier rectangle's own
            // push to its overlap.
            float[] bufferSolMaxOverlapXDist = new float[ wrappedRectangles.Count ];
            // Holds each rectangle's new Left, which is its starting Left plus its column's push.
            float[] bufferInitialCenterX = new float[ wrappedRectangles.Count ];
			
			while( i < count )
			{
				var lastColumnElement = wrappedRectangles[ i ];
				int lastIndexOfColumn = i;

				// Extends the run while CenterX matches exactly, so lastIndexOfColumn ends on the
				// last rectangle of this column.
				for( int j = i + 1; j < count; ++j )
				{
					var v = wrappedRectangles [ j ];
					if( lastColumnElement.CenterX != v.CenterX )
						break;
					
					lastColumnElement = v;
					lastIndexOfColumn = j;
				}

				// i is a first element of current column.
				// lastColumnElement is last element of the same column

				float columnOverlapX = 0;

				// smallestLeft is the lowest CenterX after sorting, and every later column has a
				// strictly larger one, so only the first column skips this block and keeps a push
				// of 0.
				if( lastColumnElement.CenterX > smallestLeft ) // if left of current column is rigthter than left of element with smallest left
				{
					for( int v = i; v <= lastIndexOfColumn; ++v )
					{
						//loop vertexes which are lefter than v
            			float shiftAmount = 0;

            			// Pairs whose boxes do not overlap give an X of zero or less, so they
            			// never raise the push, which starts at 0.
            			for(int u = 0; u < i; ++u)
            				shiftAmount = Math.Max( force( wrappedRectangles[u].Rectangle, wrappedRectangles[v].Rectangle ).X + bufferSolMaxOverlapXDist[ u ], shiftAmount );

						var currentRect = wrappedRectangles[v];
						// If the pushed Left would still lie left of the leftmost Left seen so
						// far, the running overlapX total is used in place of the push.
						var overlap = currentRect.Rectangle.Left + shiftAmount < rectWithSmallestLeft.Rectangle.Left ? overlapX : shiftAmount;
						columnOverlapX = Math.Max( columnOverlapX, overlap ); //necessary overlapping amount in order to assign v vertex to its new position
					}
				}

				// All members of the column share one push, and the leftmost-Left tracker is
				// updated only after the column has been measured.
				for( int j = i; j <= lastIndexOfColumn; ++j )
				{
					bufferSolMaxOverlapXDist[ j ] = columnOverlapX;
					var rectInColumn = wrappedRectangles[ j ];
					bufferInitialCenterX [ j ] = rectInColumn.Rectangle.Left + columnOverlapX;

					if( rectInColumn.Rectangle.Left < rectWithSmallestLeft.Rectangle.Left )
						rectWithSmallestLeft = rectInColumn;
				}

				// --- Find the maximum and update best solution ---
				float maxOverlapX = 0;
				// The largest X overlap between this column and any later rectangle is added to
				// overlapX, which the push step of later columns can fall back on.
				for( int v = i; v <= lastIndexOfColumn; ++v )
				{
					for( int u = lastIndexOfColumn + 1; u < count; ++u )
					{
						PointF tempOverlapAmount = force( wrappedRectangles[v].Rectangle, wrappedRectangles[u].Rectangle );
						if( tempOverlapAmount.X > maxOverlapX )
							maxOverlapX = tempOverlapAmount.X;
					}
				}
				
				overlapX += maxOverlapX;
				i = lastIndexOfColumn + 1;
			}

			float objFunc = 0;

			// Positions are written only here. Assigning rect.Rectangle.X works because Rectangle
			// is a field of the wrapper class. Example: a rectangle moved from Left 10 to 14 adds
			// 16 to the result.
			for(i = 0; i < count; ++i)
			{
				var rect = wrappedRectangles[i];
				var oldValue = rect.Rectangle.Left;
                float newRectX = bufferInitialCenterX [ i ];
				rect.Rectangle.X = newRectX; // apply output locations
                float tempDiffCoeff = oldValue - newRectX;
                objFunc += tempDiffCoeff*tempDiffCoeff;
			}
			return objFunc;
		}

		/// <summary>
		/// Mirrors Horizontal along Y, using rows of equal CenterY. The push against earlier rows
		/// comes from force2's Y, while the running overlapY total still uses force's Y.
		/// </summary>
		protected float Vertical()
		{
			wrappedRectangles.Sort(( p1, p2 ) =>
				ReferenceEquals( p1, p2 ) ? 0 :
				p1.CenterY < p2.CenterY ? -1 :
				p1.CenterY > p2.CenterY ? +1 :
				0);

			int i = 0, count = wrappedRectangles.Count;
			var rectWithSmallestTop = wrappedRectangles[ 0 ];
			float overlapY = 0, 
				smallestTop = rectWithSmallestTop.CenterY;
            float[] bufferSolMaxOverlapYDist = new float[ wrappedRectangles.Count ];
            float[] bufferInitialCenterY = new float[ wrappedRectangles.Count ];
			
			while( i < count )
			{
				var lastYPlaneElement = wrappedRectangles[ i ];
				int lastIndexOfYPlane = i;

				for( int j = i + 1; j < count; ++j )
				{
					var v = wrappedRectangles [ j ];
					if( lastYPlaneElement.CenterY != v.CenterY )
						break;
					
					lastYPlaneElement = v;
					lastIndexOfYPlane = j;
				}

				// i is a first element of current y-plane.
				// lastYPlaneElement is last element of the same y-plane

				float YPlaneOverlapY = 0;

				if( lastYPlaneElement.CenterY > smallestTop ) // if top of current y-plane is bottom of top of element with smallest top
				{
					for( int v = i; v <= lastIndexOfYPlane; ++v )
					{
						//loop vertexes which are above v
            			float shiftAmount = 0;

            			// force2 returns 0 for pairs that do not intersect, so only intersecting
            			// earlier rectangles raise the push.
            			for(int u = 0; u < i; ++u)
            				shiftAmount = Math.Max( force2( wrappedRectangles[u].Rectangle, wrappedRectangles[v].Rectangle ).Y + bufferSolMaxOverlapYDist[ u ], shiftAmount );

						var currentRect = wrappedRectangles[v];
						var overlap = currentRect.Rectangle.Top + shiftAmount < rectWithSmallestTop.Rectangle.Top ? overlapY : shiftAmount;
						YPlaneOverlapY = Math.Max( YPlaneOverlapY, overlap ); //necessary overlapping amount in order to assign v vertex to its new position
					}
				}

				for( int j = i; j <= lastIndexOfYPlane; ++j )
				{
					bufferSolMaxOverlapYDist[ j ] = YPlaneOverlapY;
					var rectInYPlane = wrappedRectangles[ j ];
					bufferInitialCenterY [ j ] = rectInYPlane.Rectangle.Top + YPlaneOverlapY;

					if( rectInYPlane.Rectangle.Top < rectWithSmallestTop.Rectangle.Top )
						rectWithSmallestTop = rectInYPlane;
				}

				// --- Find the maximum and update best solution ---
				float maxOverlapY = 0;
				for( int v = i; v <= lastIndexOfYPlane; ++v )
				{
					for( int u = lastIndexOfYPlane + 1; u < count; ++u )
					{
						PointF tempOverlapAmount = force( wrappedRectangles[v].Rectangle, wrappedRectangles[u].Rectangle );
						if( tempOverlapAmount.Y > maxOverlapY )
							maxOverlapY = tempOverlapAmount.Y;
					}
				}
				
				overlapY += maxOverlapY;

				i = lastIndexOfYPlane + 1;
			}

			float objfunc = 0;

			// Only Top changes here; the X positions written by Horizontal stay as they are.
			for(i = 0; i < count; ++i)
			{
				var rect = wrappedRectangles[i];
				var oldValue = rect.Rectangle.Top;
                float newRectY = bufferInitialCenterY [ i ];
				rect.Rectangle.Y = newRectY; // apply output locations
                float tempDiffCoeff = oldValue - newRectY;
                objfunc += tempDiffCoeff*tempDiffCoeff;
			}
			return objfunc;
		}
	}
}
