using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// A titled, coloured note drawn inside an element's expanded frame, optionally over a
	/// background image taken from DefaultImageDirectory.
	/// </summary>
	public class ElementCommentBox : IDisposable
	{
		/// <summary>
		/// Background images are kept relative to this folder: "CommentBoxImages" beside the program.
		/// </summary>
		public static readonly string DefaultImageDirectory =
			Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommentBoxImages");

		private const char FieldSeparator = '|';
		private const char BoxSeparator = '\n';

		private Image backgroundImage;
		private string backgroundImageFilename = "";

		public ElementCommentBox(RectangleF bounds, string title, string text, Color backColor, Color foreColor)
		{
			Bounds = bounds;
			Title = title;
			Text = text;
			BackColor = backColor;
			ForeColor = foreColor;
		}

		public RectangleF Bounds { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public Color BackColor { get; set; }
		public Color ForeColor { get; set; }
		public bool MaintainAspectRatio { get; set; }

		/// <summary>File name relative to DefaultImageDirectory; empty for none.</summary>
		public string BackgroundImageFilename
		{
			get { return backgroundImageFilename; }
			set
			{
				if (backgroundImageFilename == (value ?? ""))
					return;
				backgroundImageFilename = value ?? "";
				DisposeImage();
			}
		}

		/// <summary>The background image, loaded on first use; null when there is none or it is missing.</summary>
		public Image BackgroundImage
		{
			get
			{
				if (backgroundImage == null && !string.IsNullOrEmpty(backgroundImageFilename))
				{
					string path = Path.Combine(DefaultImageDirectory, backgroundImageFilename);
					if (File.Exists(path))
						backgroundImage = new Bitmap(path);
				}
				return backgroundImage;
			}
		}

		/// <summary>
		/// Title and text are stored in a one-line record, so they may not hold the characters that
		/// separate fields and boxes.
		/// </summary>
		public static bool IsStringValid(string s)
		{
			return s != null && s.IndexOf(FieldSeparator) < 0 && s.IndexOf(BoxSeparator) < 0;
		}

		public static string SerializeCommentBoxesToString(IEnumerable<ElementCommentBox> boxes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (ElementCommentBox box in boxes)
			{
				if (sb.Length > 0)
					sb.Append(BoxSeparator);
				sb.Append(string.Join(FieldSeparator.ToString(), new[]
				{
					Format(box.Bounds.X), Format(box.Bounds.Y), Format(box.Bounds.Width), Format(box.Bounds.Height),
					box.BackColor.ToArgb().ToString(CultureInfo.InvariantCulture),
					box.ForeColor.ToArgb().ToString(CultureInfo.InvariantCulture),
					box.MaintainAspectRatio ? "1" : "0",
					box.BackgroundImageFilename,
					box.Title ?? "",
					box.Text ?? ""
				}));
			}
			return sb.ToString();
		}

		public static List<ElementCommentBox> DeserializeCommentBoxesFromString(string s)
		{
			List<ElementCommentBox> boxes = new List<ElementCommentBox>();
			if (string.IsNullOrEmpty(s))
				return boxes;
			foreach (string record in s.Split(BoxSeparator))
			{
				string[] f = record.Split(FieldSeparator);
				if (f.Length < 10)
					continue;
				RectangleF bounds = new RectangleF(Parse(f[0]), Parse(f[1]), Parse(f[2]), Parse(f[3]));
				ElementCommentBox box = new ElementCommentBox(bounds, f[8], f[9],
					Color.FromArgb(int.Parse(f[4], CultureInfo.InvariantCulture)), Color.FromArgb(int.Parse(f[5], CultureInfo.InvariantCulture)));
				box.MaintainAspectRatio = f[6] == "1";
				box.BackgroundImageFilename = f[7];
				boxes.Add(box);
			}
			return boxes;
		}

		private static string Format(float f)
		{
			return f.ToString("R", CultureInfo.InvariantCulture);
		}

		private static float Parse(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		private void DisposeImage()
		{
			if (backgroundImage != null)
			{
				backgroundImage.Dispose();
				backgroundImage = null;
			}
		}

		public void Dispose()
		{
			DisposeImage();
		}
	}
}
