using System;
using System.Drawing;

namespace TelmeVex
{
	/// <summary>
	/// Remembers where a mouse press happened and tells when the mouse has moved far enough from
	/// there to start a drag.
	/// </summary>
	public class NxDragWatcher
	{
		private readonly int mThreshold;
		private bool mWatching;
		private Point mDragPos;

		/// <summary>
		/// threshold: how many pixels the mouse may move on either axis before it is a drag.
		/// </summary>
		public NxDragWatcher(int threshold)
		{
			mThreshold = threshold;
		}

		public void Watch(int x, int y)
		{
			mDragPos = new Point(x, y);
			mWatching = true;
		}

		public void Stop()
		{
			mWatching = false;
		}

		public bool Watching
		{
			get { return mWatching; }
		}

		/// <summary>
		/// Where watching started.
		/// </summary>
		public Point DragPos
		{
			get { return mDragPos; }
		}

		/// <summary>
		/// True once the position is more than the threshold away from DragPos on either axis.
		/// </summary>
		public bool TestDrag(int x, int y)
		{
			return mWatching && (Math.Abs(x - mDragPos.X) > mThreshold || Math.Abs(y - mDragPos.Y) > mThreshold);
		}
	}
}
