/*
 * Serializes a curve with one added key to XML and reads it back. The test expects the time range
 * and the curve as a whole to compare equal to the original.
 */
using System.IO;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace Tests.G2Utility
{
	[TestFixture]
	public class CurveTests
	{
		[Test]
		public void XmlRoundTrip_KeepsTimeRangeAndKeys()
		{
			var curve = new Curve("speed", 0.0, 10.0);
			curve.AddKey(5.0, 0.5);
			var serializer = new XmlSerializer(typeof(Curve));
			var text = new StringWriter();
			serializer.Serialize(text, curve);

			var read = (Curve)serializer.Deserialize(new StringReader(text.ToString()));

			Assert.That(read.TimeRange, Is.EqualTo(curve.TimeRange));
			// This comparison depends on Curve's own equality over its contents, because the read
			// curve is a different instance.
			Assert.That(read, Is.EqualTo(curve));
		}
	}
}
