/*
 * Checks colour curves, how curves are trimmed when an item is shortened, and painting of an empty
 * curve editor area. A curve starts with keys at times 0 and 1, evaluates by blending between
 * neighbouring keys, and keeps added keys sorted by time. ShortenedCurve trims a 4 s curve to 2 s
 * in a given resize mode, and the tests compare the remaining key times and colours. The paint
 * test gives the editor a remoting transparent proxy whose Invoke answers Length and Start and
 * returns null for any other member.
 */
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
			// Halfway between (0,0,0) and (200,100,0) is (100,50,0).
			Assert.AreEqual(Color.FromArgb(100, 50, 0).ToArgb(), curve.EvaluateAt(0.5).ToArgb());
			// Times outside 0..1 take the colour of the nearest end key.
			Assert.AreEqual(Start.ToArgb(), curve.EvaluateAt(-1).ToArgb());
			Assert.AreEqual(End.ToArgb(), curve.EvaluateAt(1).ToArgb());

			// Add returns the key's index; 0.5 sorts between 0 and 1, so it lands at index 1.
			Assert.AreEqual(1, curve.Add(0.5, Color.Red));
			// A key at an existing time replaces that key.
			Assert.AreEqual(1, curve.Add(0.5, Color.Blue));
			// The keys are 0, 0.5 and 1, since the second add replaced the first rather than
			// inserting.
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
			// Trimming the end keeps the 1 s red key at 1 / 2 = 0.5 of the new length. Keys past 2
			// s are gone, and the curve still ends at 1.0.
			CollectionAssert.AreEqual(new[] { 0.0, 0.5, 1.0 }, curve.Select(key => key.Time).ToArray());
			Assert.AreEqual(Color.Red.ToArgb(), curve[1].Color.ToArgb());
		}

		[Test]
		public void TrimmingTheStartKeepsKeysAtTheirDistanceFromTheEnd()
		{
			var curve = ShortenedCurve(ItemResizeMode.TrimLeft);
			// Trimming the start measures keys from the end: the 3 s key is 1 s before the end, so
			// it lands at (2 − 1) / 2 = 0.5, and the end key stays at 1.0.
			CollectionAssert.AreEqual(new[] { 0.0, 0.5, 1.0 }, curve.Select(key => key.Time).ToArray());
			Assert.AreEqual(Color.Blue.ToArgb(), curve[1].Color.ToArgb());
			Assert.AreEqual(End.ToArgb(), curve[2].Color.ToArgb());
		}

		/// <summary>An item from 0 to 1 s on no track: only what the curve editor reads.</summary>
		private sealed class OneSecondItem : RealProxy
		{
			public OneSecondItem() : base(typeof(ITrackItem)) { }

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				// The cast gives the inner conditional a type, since 0.0 and null have none in
				// common.
				object result = call.MethodName == "get_Length" ? 1.0 : call.MethodName == "get_Start" ? (object)0.0 : null;
				// The result is returned with no out arguments.
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>
		/// The test fails if painting takes longer than 30 s.
		/// </summary>
		[Test, Timeout(30000)]
		public void CurveAreaWithoutCurvesPaints()
		{
			var editor = new CurveItemEditor((ITrackItem)new OneSecondItem().GetTransparentProxy(), false);
			editor.AddArea(new CurveItemEditorArea("Position"));
			using (var control = new RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl())
			using (var bitmap = new Bitmap(200, 100))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				editor.Init(control, null);
				editor.Size = bitmap.Size;
				// Passes if painting an area that holds no curves throws nothing.
				editor.Paint(g, false);
			}
		}
	}
}
