/*
 * Lays a directed graph out as a tree, with one column per depth going toward smaller X from the
 * roots and vertices spread along Y. CalculatePosition walks depth-first from each vertex with
 * in-degree 0, assigning each vertex a layer and a provisional Y. It centers parents over their
 * children and records any push-down in translate. AssignPositions then walks the layers in depth
 * order, adds each parent's accumulated translate to its children and writes the final points. The
 * data and layers collections are filled by the first step and read by the second, so the steps
 * must run in that order.
 */
using System;
using System.Drawing;
using RENNOTIX.Editor.AnimationDebugger.Graph;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	public class TreeLayoutAlgorithm<TVertex> : LayoutAlgorithmBase<TVertex> where TVertex : class
	{
		/// <summary>
		/// translate is how far the vertex was pushed along Y to clear earlier vertices in its
		/// layer; after AssignPositions it also includes the pushes of all its ancestors.
		/// </summary>
		public class VertexData
		{
			public TVertex parent;
			public float translate;
			public float position;
		}

		private class Layer
		{
			/// <summary>
			/// Width is the widest vertex in the layer plus LayerGap; NextPosition is the next free
			/// Y in the layer.
			/// </summary>
			public float Width;
			public float NextPosition;
			public readonly IList<TVertex> Vertices = new List<TVertex>();
		}

		private readonly IDictionary<TVertex, VertexData> data = new Dictionary<TVertex, VertexData>();
		private readonly IDictionary<TVertex, SizeF> sizes;
		private readonly IList<Layer> layers = new List<Layer>();

		public float VertexGap { get; set; }
		public float LayerGap { get; set; }

		#region Constructors

		public TreeLayoutAlgorithm(BidirectionalGraph<TVertex> visitedGraph, IDictionary<TVertex, PointF> vertexPositions, IDictionary<TVertex, SizeF> vertexSizes)
			: base(visitedGraph, vertexPositions)
		{
			// Copies the sizes; reaching a vertex that has no size entry throws
			// KeyNotFoundException.
			sizes = new Dictionary<TVertex, SizeF>( vertexSizes );
			VertexGap = 40.0f;
			LayerGap = 40.0f;
		}

		#endregion

		#region Overrides

		protected override void InternalCompute()
		{
			// Step 1: Recursively prebuild positions of nodes.
			foreach (var vertex in this.VisitedGraph.Vertices.Where(v => this.VisitedGraph.InDegree(v) == 0))
			{
				// Vertices reachable from no in-degree-0 vertex keep the position passed in.
				this.CalculatePosition(vertex, null, 0);
			}

			// Step 2: Build final tree.
			this.AssignPositions();
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Returns the vertex's Y, or -1 if it was already placed. A vertex reached from several
		/// parents or through a cycle is therefore laid out once, under the first parent that
		/// reached it. Real positions are never negative, so -1 cannot be mistaken for one.
		/// </summary>
		private float CalculatePosition(TVertex v, TVertex parent, int l)
		{
			if ( this.data.ContainsKey( v ) )
				return -1;

			while (l >= layers.Count)
				layers.Add( new Layer() );

			Layer layer = layers[l];

			SizeF size = sizes[v];
			VertexData data = new VertexData { parent = parent };
			this.data[ v ] = data;
			layer.Width = Math.Max( layer.Width, size.Width + LayerGap );
			layer.Vertices.Add( v );

			// if it is a leaf then we just use default position from layer and increment it.
			if (this.VisitedGraph.OutDegree(v) == 0)
			{
				data.position = layer.NextPosition;
			}
			else
			{
				// if it has edges calculate it based on its targets
				float minp = float.MaxValue, maxp = float.MinValue;
				foreach (var edge in this.VisitedGraph.OutEdges(v).Select(e => e.Target))
				{
					float p = this.CalculatePosition( edge, v, l + 1 );
					if( p < 0 )
						continue;

					minp = Math.Min( minp, p );
					maxp = Math.Max( maxp, p );
				}
				// Example: children at 0 and 80 center the parent at 40; if the layer's next free
				// Y is 100, translate becomes 60 and the parent sits at 100.
				if( minp != float.MaxValue )
					data.position = (minp + maxp)/2;
				else
					data.position = layer.NextPosition;

				data.translate = Math.Max( layer.NextPosition - data.position, 0 );
				data.position += data.translate;
				layer.NextPosition = data.position;
			}

			layer.NextPosition += size.Height + VertexGap;

			return data.position;
		}

		protected void AssignPositions()
		{
			float x = 0;
			foreach (var layer in this.layers)
			{
				// Each layer's column sits one layer width further left, so the roots' column is
				// at minus its own width.
				x -= layer.Width;
				foreach (var v in layer.Vertices)
				{
					VertexData data = this.data[v];
					// Parents are in earlier layers and already hold their ancestors' total
					// translate, so adding it here carries every push down the whole subtree.
					if (data.parent != null)
					{
						data.position += this.data[data.parent].translate;
						data.translate += this.data[data.parent].translate;
					}

					VertexPositions[ v ] = new PointF( x, data.position );
				}
			}
			NormalizePositions( VertexPositions );
		}

		#endregion
	}
}
