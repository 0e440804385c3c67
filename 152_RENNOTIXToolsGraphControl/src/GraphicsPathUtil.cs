using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RENNOTIX.Tools.GraphControl
{
	internal static class GraphicsPathUtil
	{
		/// <summary>
		/// Widens the path like GraphicsPath.Widen, but a degenerate path (for example one of zero
		/// length), which GDI+ answers with OutOfMemoryException, is left as it is.
		/// </summary>
		public static void SafeWiden(this GraphicsPath path, Pen pen, Matrix matrix, float flatness)
		{
			try
			{
				path.Widen(pen, matrix, flatness);
			}
			catch (OutOfMemoryException)
			{
			}
		}
	}
}
