/*
 * Checks raw pixel conversion, gray histograms and two colour matrices. The split tests feed tiny
 * raw buffers and compare the colour and alpha arrays byte by byte. The 16-bit test checks
 * conversion of a wide format to 8-bit BGRA. The histogram tests count gray values and scale the
 * counts. DrawThrough draws one pixel through a GDI+ colour matrix onto a white target, so the
 * matrix tests can read the resulting colour.
 */
using System.Drawing;
using System.Drawing.Imaging;
using NUnit.Framework;
using RENNOTIX.Tools.BitmapUtil;

namespace Tests.BitmapUtil
{
	[TestFixture]
	public class BitmapUtilTests
	{
		[Test]
		public void ConvertAndSplitRawToBGR_A_SplitsRgba8IntoBgrAndAlpha()
		{
			byte[] raw = { 10, 20, 30, 255, 40, 50, 60, 128 };
			byte[] color = new byte[6];
			byte[] alpha = new byte[2];
			bool hasAlpha = false;

			// For RGBA 8, each pixel's R and B swap places in color and A goes to alpha; the image
			// is 2 × 1.
			RENNOTIX.Tools.BitmapUtil.BitmapUtil.ConvertAndSplitRawToBGR_A(raw, color, alpha, "R8G8B8A8", 2, 1, ref hasAlpha);

			Assert.AreEqual(new byte[] { 30, 20, 10, 60, 50, 40 }, color);
			Assert.AreEqual(new byte[] { 255, 128 }, alpha);
			// hasAlpha is set because the second pixel's alpha, 128, is not opaque.
			Assert.IsTrue(hasAlpha);
		}

		[Test]
		public void ConvertAndSplitRawToBGR_A_KeepsBgra8OrderAndSeesOpaqueImages()
		{
			byte[] raw = { 1, 2, 3, 255 };
			byte[] color = new byte[3];
			byte[] alpha = new byte[1];
			// Starts true, so the assert below shows the call clears the flag for a fully opaque
			// image.
			bool hasAlpha = true;

			RENNOTIX.Tools.BitmapUtil.BitmapUtil.ConvertAndSplitRawToBGR_A(raw, color, alpha, "B8G8R8A8", 1, 1, ref hasAlpha);

			// BGRA input is copied in its own order.
			Assert.AreEqual(new byte[] { 1, 2, 3 }, color);
			Assert.AreEqual(new byte[] { 255 }, alpha);
			Assert.IsFalse(hasAlpha);
		}

		[Test]
		public void ConvertRawRGBAToBGRA_ScalesRgba16AndRejectsOtherTypes()
		{
			// Little-endian 16-bit channels R=0x4000, G=0, B=0x0100, A=0x0200.
			byte[] raw = { 0x00, 0x40, 0x00, 0x00, 0x00, 0x01, 0x00, 0x02 };
			bool hasAlpha;

			byte[] bgra = RENNOTIX.Tools.BitmapUtil.BitmapUtil.ConvertRawRGBAToBGRA(raw, "R16G16B16A16", 1, 1, out hasAlpha);
			// Output is one byte per channel in B, G, R, A order.
			Assert.AreEqual(new byte[] { 1, 0, 127, 3 }, bgra);
			// hasAlpha is set because the alpha channel is not full.
			Assert.IsTrue(hasAlpha);

			// An 8-bit BGRA type gives null here.
			Assert.IsNull(RENNOTIX.Tools.BitmapUtil.BitmapUtil.ConvertRawRGBAToBGRA(new byte[4], "B8G8R8A8", 1, 1, out hasAlpha));
			Assert.IsFalse(RENNOTIX.Tools.BitmapUtil.BitmapUtil.CanConvertAndSplitType("R32F"));
		}

		[Test]
		public void Histogram_CountsGrayValuesAndSkipsTransparentPixels()
		{
			// Four bytes a pixel: gray in the first byte, transparency in the third.
			byte[] gray = { 7, 0, 255, 0, 7, 0, 0, 0, 9, 0, 1, 0 };

			// A width of 3 and a height of 1 make three pixels. The result has one bin per byte
			// value 0..255, with gray 7 counted twice and gray 9 once.
			long[] all = Histogram.CalculateFromGrayInfo(gray, 3, 1);
			Assert.AreEqual(256, all.Length);
			Assert.AreEqual(2, all[7]);
			Assert.AreEqual(1, all[9]);

			// The first pixel has 255 in its transparency byte, so it is skipped, leaving one 7
			// and one 9.
			long[] visible = Histogram.CalculateFromGrayInfoSkipTransparent(gray, 3, 1);
			Assert.AreEqual(1, visible[7]);
			Assert.AreEqual(1, visible[9]);

			// A width of 4 needs 16 bytes but only 12 are given; the result is an empty array.
			Assert.AreEqual(0, Histogram.CalculateFromGrayInfo(gray, 4, 1).Length);
		}

		[Test]
		public void Histogram_ScaleMakesHighestValueTheScaleAndRoundsUp()
		{
			// The largest count, 1000, maps to 32 and 500 maps to 16. A count of 1 maps to 0.032,
			// which rounds up to 1, and 0 stays 0.
			Assert.AreEqual(new long[] { 32, 1, 0, 16 }, Histogram.Scale(new long[] { 1000, 1, 0, 500 }, 32));
		}

		static Color DrawThrough(ColorMatrix matrix, Color source)
		{
			using (var image = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
			using (var target = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
			{
				image.SetPixel(0, 0, source);
				using (var graphics = Graphics.FromImage(target))
				using (var attributes = new ImageAttributes())
				{
					// The white background shows wherever the drawn pixel is not fully opaque.
					graphics.Clear(Color.White);
					attributes.SetColorMatrix(matrix);
					// The whole 1 × 1 source is drawn through the attributes, so the matrix
					// applies to the pixel.
					graphics.DrawImage(image, new Rectangle(0, 0, 1, 1), 0, 0, 1, 1, GraphicsUnit.Pixel, attributes);
				}
				return target.GetPixel(0, 0);
			}
		}

		[Test]
		public void LuminanceMatrixWeighsGreenAndBlueByRec709()
		{
			Color green = DrawThrough(Constants.LUMINANCE_MATRIX, Color.FromArgb(255, 0, 255, 0));
			// The Rec. 709 green weight is 0.7152, and 0.7152 × 255 ≈ 182, within 1. Equal R and B
			// show the output is gray.
			Assert.AreEqual(182, green.R, 1, "pure green");
			Assert.AreEqual(green.R, green.B);

			Color blue = DrawThrough(Constants.LUMINANCE_MATRIX, Color.FromArgb(255, 0, 0, 255));
			// The blue weight is 0.0722, and 0.0722 × 255 ≈ 18.
			Assert.AreEqual(18, blue.G, 1, "pure blue");
		}

		[Test]
		public void CopyAlphaToColorMatrixShowsTheAlphaAsOpaqueGray()
		{
			Color shown = DrawThrough(Constants.COPY_ALPHA_TO_COLOR_MATRIX, Color.FromArgb(128, 255, 0, 0));
			// The output alpha is forced to 255, and the source alpha of 128 becomes the gray
			// level.
			Assert.AreEqual(255, shown.A);
			Assert.AreEqual(128, shown.R, 1, "half transparent red");
			Assert.AreEqual(shown.R, shown.G);
		}
	}
}
