/*
 * Drives the colour picker's screen panel by calling its child controls' protected mouse handlers
 * through reflection, not through real input. Each test gets a freshly shown form holding a new
 * panel, which teardown disposes. One test paints the zoomed picture box a flat colour and checks
 * picking on press and drag, the ColorSelected count and the hex text. The other clicks the screen
 * image to capture it, then checks that the magnifier is enabled and that a zoom click replaces
 * the image.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.ColorSelector;

namespace Tests.ColorSelector
{
	[TestFixture]
	public class ScreenPanelTests
	{
		private Form form;
		private ScreenPanel panel;

		[SetUp]
		public void SetUp()
		{
			form = new Form { Width = 620, Height = 340 };
			panel = new ScreenPanel();
			form.Controls.Add(panel);
			form.Show();
			Application.DoEvents();
		}

		[TearDown]
		public void TearDown()
		{
			form.Dispose();
		}

		private T Child<T>(string typeName = null) where T : Control
		{
			// An exact type-name match picks a specific control such as "HexTextBox"; First throws
			// if none matches.
			return panel.Controls.Cast<Control>().OfType<T>().First(c => typeName == null || c.GetType().Name == typeName);
		}

		private static void Raise(Control c, string method, EventArgs e)
		{
			// Finds the non-public instance handler, for example OnMouseDown, and runs it with the
			// given event arguments.
			c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		[Test]
		public void PressingInTheZoomedImagePicksThePixelColour()
		{
			var zoomed = Child<PictureBox>();
			// The bitmap is the picture box's size, so the points used below lie on the fill.
			var bmp = new Bitmap(zoomed.Width, zoomed.Height);
			using (var g = Graphics.FromImage(bmp))
				g.Clear(Color.FromArgb(255, 128, 0));
			zoomed.Image = bmp;
			Color picked = Color.Empty;
			int events = 0;
			panel.ColorSelected += (s, e) => { picked = e.Color; events++; };

			Raise(zoomed, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.AreEqual(1, events);
			Assert.AreEqual(Color.FromArgb(255, 128, 0).ToArgb(), picked.ToArgb());
			// FF8000 is 255, 128, 0 in hex.
			Assert.AreEqual("FF8000", Child<TextBox>("HexTextBox").Text);

			// A drag to a point past the right edge raises no new ColorSelected event.
			Raise(zoomed, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, zoomed.Width + 3, 5, 0));
			Assert.AreEqual(1, events, "points outside the image are not sampled");

			Raise(zoomed, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Raise(zoomed, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 6, 6, 0));
			Assert.AreEqual(1, events, "no sampling after the button is released");
		}

		[Test]
		public void CapturingTheScreenFillsTheZoomAndEnablesTheZoomButtons()
		{
			var screen = Child<Control>("ScreenImagePanel");
			var magnifier = Child<Control>("MagnifierControl");
			var zoomed = Child<PictureBox>();
			Assert.IsFalse(magnifier.Enabled);

			Raise(screen, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
			Raise(screen, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
			Assert.IsTrue(magnifier.Enabled);
			Assert.IsNotNull(zoomed.Image);
			Image first = zoomed.Image;

			// A zoom power click zooms the last capture again and replaces the image.
			var strip = magnifier.Controls[0];
			// Clicks at x 10, 5 pixels above the strip's bottom edge.
			Raise(strip, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, strip.Height - 5, 0));
			Assert.AreNotSame(first, zoomed.Image);
			form.Refresh();
		}
	}
}
