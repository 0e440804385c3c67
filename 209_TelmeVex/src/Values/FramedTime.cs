using System;
using System.Globalization;

namespace TelmeVex.Values
{
	/// <summary>
	/// A time counted in whole frames at a frame rate; as text "seconds:frames" (e.g. "2:05"
	/// at 30 fps is 65 frames), converts to seconds as a double.
	/// </summary>
	[Serializable]
	public struct FramedTime
	{
		public readonly int Frames;
		public readonly int FPS;

		public FramedTime(int frames, int fps)
		{
			Frames = frames;
			FPS = fps > 0 ? fps : 30;
		}

		public static FramedTime AddFrames(FramedTime time, int frames)
		{
			return new FramedTime(time.Frames + frames, time.FPS);
		}

		/// <summary>
		/// Reads "seconds:frames" or a plain frame count; throws FormatException on other text.
		/// </summary>
		public static FramedTime Parse(int fps, string text)
		{
			if (fps <= 0) fps = 30;
			text = text.Trim();
			int colon = text.IndexOf(':');
			if (colon < 0)
				return new FramedTime(int.Parse(text, CultureInfo.InvariantCulture), fps);
			int seconds = int.Parse(text.Substring(0, colon), CultureInfo.InvariantCulture);
			int frames = int.Parse(text.Substring(colon + 1), CultureInfo.InvariantCulture);
			int sign = text.StartsWith("-") ? -1 : 1;
			return new FramedTime(seconds * fps + sign * frames, fps);
		}

		public static explicit operator double(FramedTime time)
		{
			return (double)time.Frames / time.FPS;
		}

		public override string ToString()
		{
			int fps = FPS > 0 ? FPS : 30;
			int abs = Math.Abs(Frames);
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}", Frames < 0 ? "-" : "", abs / fps, abs % fps);
		}
	}
}
