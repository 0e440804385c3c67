/*
 * Gives overlap-removal subclasses a working list of wrapped rectangles. On each compute,
 * InternalCompute wraps every entry, calls RemoveOverlap, which moves the wrappers, and writes
 * their bounds back by Id. The results land in a private copy, so the caller's dictionary is never
 * changed.
 */
using System.Collections.Generic;
using System.Drawing;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	/// <summary>
	/// Wraps the given rectangles, lets the subclass move them apart in RemoveOverlap, and writes
	/// the moved bounds back into Rectangles.
	/// </summary>
	public abstract class OverlapRemovalAlgorithmBase<TObject> : AlgorithmBase, IOverlapRemovalAlgorithm<TObject>
		where TObject : class
	{
		private readonly IDictionary<TObject, RectangleF> rectangles;
		protected List<RectangleWrapper<TObject>> wrappedRectangles;

		public IDictionary<TObject, RectangleF> Rectangles
		{
			get { return this.rectangles; }
		}

		protected OverlapRemovalAlgorithmBase(IDictionary<TObject, RectangleF> rectangles)
		{
			// A copy, so the caller's dictionary keeps its original bounds.
			this.rectangles = new Dictionary<TObject, RectangleF>(rectangles);
			this.wrappedRectangles = new List<RectangleWrapper<TObject>>(rectangles.Count);
		}

		protected override void InternalCompute()
		{
			// Cleared first, so a repeated compute starts again from the current Rectangles and
			// does not add duplicate wrappers.
			wrappedRectangles.Clear();
			foreach (var pair in rectangles)
				wrappedRectangles.Add(new RectangleWrapper<TObject>(pair.Value, pair.Key));

			RemoveOverlap();

			// Each wrapper's Id is its dictionary key, so every moved rectangle replaces its own
			// entry.
			foreach (var wrapper in wrappedRectangles)
				rectangles[wrapper.Id] = wrapper.Rectangle;
		}

		protected abstract void RemoveOverlap();
	}
}
