using System.Collections.Generic;
using System.Drawing;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	/// <summary>
	/// Common contract: results are read only after Compute has run.
	/// </summary>
	public interface IAlgorithm
	{
		/// <summary>
		/// Runs the algorithm and fills the result dictionary of the derived interface.
		/// </summary>
		void Compute();
	}

	/// <summary>
	/// Interface for layout algorithms.
	/// </summary>
	public interface ILayoutAlgorithm<TVertex> : IAlgorithm
		where TVertex : class
	{
		/// <summary>
		/// Positions of graph vertices.
		/// </summary>
		IDictionary<TVertex, PointF> VertexPositions { get; }
	} // end of interface ILayoutAlgorithm<TVertex>

	/// <summary>
	/// Overlap removal keyed by arbitrary objects; unlike layout, TObject has no class constraint.
	/// </summary>
	public interface IOverlapRemovalAlgorithm<TObject> : IAlgorithm
	{
		/// <summary>
		/// Rectangles per object; after Compute they hold the adjusted, non-overlapping bounds.
		/// </summary>
		IDictionary<TObject, RectangleF> Rectangles { get; }
	}
}
