/*
 * Pairs a RectangleF with the object it belongs to, and derives its center from the current
 * bounds.
 */
using System.Drawing;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
	public class RectangleWrapper<TObject> where TObject : class
	{
		private readonly TObject id;

		public TObject Id { get { return this.id; } }
		/// <summary>
		/// A public field rather than a property, so callers can change Rectangle.X or Y in place;
		/// the center properties are recomputed on each read and follow such changes.
		/// </summary>
		public RectangleF Rectangle;

		public RectangleWrapper(RectangleF rectangle, TObject id)
		{
			this.Rectangle = rectangle;
			this.id = id;
		}

		public float CenterX
		{
			get { return this.Rectangle.Left + this.Rectangle.Width / 2; }
		}

		public float CenterY
		{
			get { return this.Rectangle.Top + this.Rectangle.Height / 2; }
		}

		public PointF Center
		{
			get { return new PointF(this.CenterX, this.CenterY); }
		}
	}
}
