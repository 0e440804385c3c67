using System.Drawing;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.SequenceEditorControl;

namespace Tests.SequenceEditor
{
	[TestFixture]
	public class SequenceEditorModelTests
	{
		private static readonly Color Start = Color.FromArgb(0, 0, 0);
		private static readonly Color End = Color.FromArgb(200, 100, 0);

		[Test]
		public void ColorCurveKeepsKeysSortedAndBlendsBetweenThem()
		{
			var curve = new ColorCurve(Start, End);
			Assert.AreEqual(Color.FromArgb(100, 50, 0).ToArgb(), curve.EvaluateAt(0.5).ToArgb());
			Assert.AreEqual(Start.ToArgb(), curve.EvaluateAt(-1).ToArgb());
			Assert.AreEqual(End.ToArgb(), curve.EvaluateAt(1).ToArgb());

			Assert.AreEqual(1, curve.Add(0.5, Color.Red));
			// A key at an existing time replaces that key.
			Assert.AreEqual(1, curve.Add(0.5, Color.Blue));
			Assert.AreEqual(3, curve.Count);
			Assert.AreEqual(Color.Blue.ToArgb(), curve.EvaluateAt(0.5).ToArgb());
		}

		// A 4 s gradient with keys at 0, 1, 3 and 4 s is shortened to 2 s.
		private static ColorCurve ShortenedCurve(ItemResizeMode mode)
		{
			var curve = new ColorCurve(Start, End);
			curve.Add(0.25, Color.Red);
			curve.Add(0.75, Color.Blue);
			CurveItemUtility.TrimColorCurve(curve, 4.0, 2.0, mode);
			return curve;
		}

		[Test]
		public void TrimmingTheEndKeepsKeysAtTheirTime()
		{
			var curve = ShortenedCurve(ItemResizeMode.TrimRight);
			CollectionAssert.AreEqual(new[] { 0.0, 0.5, 1.0 }, curve.Select(key => key.Time).ToArray());
			Assert.AreEqual(Color.Red.ToArgb(), curve[1].Color.ToArgb());
		}

		[Test]
		public void TrimmingTheStartKeepsKeysAtTheirDistanceFromTheEnd()
		{
			var curve = ShortenedCurve(ItemResizeMode.TrimLeft);
			CollectionAssert.AreEqual(new[] { 0.0, 0.5, 1.0 }, curve.Select(key => key.Time).ToArray());
			Assert.AreEqual(Color.Blue.ToArgb(), curve[1].Color.ToArgb());
			Assert.AreEqual(End.ToArgb(), curve[2].Color.ToArgb());
		}
	}
}
