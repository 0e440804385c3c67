/*
 * Places each graph vertex that has no position yet at a random point inside a Width by Height
 * area, and leaves existing entries in VertexPositions untouched.
 */
using System;
using System.Drawing;
using RENNOTIX.Editor.AnimationDebugger.Graph;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	public class RandomLayoutAlgorithm<TVertex> : LayoutAlgorithmBase<TVertex> where TVertex : class
	{
		public float Width { get; set; }
		public float Height { get; set; }

		#region Constructors

		public RandomLayoutAlgorithm(BidirectionalGraph<TVertex> visitedGraph)
			: base(visitedGraph)
		{
			this.Width = 300;
			this.Height = 300;
		}

		#endregion

		protected override void InternalCompute()
		{
			// Seeded from the current millisecond (0–999), so runs started at the same millisecond
			// of different seconds produce the same layout. Math.Max with float.Epsilon keeps both
			// coordinates above zero.
			var random = new Random(DateTime.Now.Millisecond);
			foreach (var vertex in this.VisitedGraph.Vertices)
			{
				if (!this.VertexPositions.ContainsKey(vertex))
					this.VertexPositions[vertex] = new PointF(
						Math.Max(float.Epsilon, (float)random.NextDouble() * this.Width),
						Math.Max(float.Epsilon, (float)random.NextDouble() * this.Height)
						);
			}
		}
	}
}
