using System;

namespace TelmeVex
{
	/// <summary>
	/// Base for classes that free resources: Dispose calls Dispose(true) once.
	/// </summary>
	public class NxDisposable : IDisposable
	{
		private bool mDisposed;

		public bool IsDisposed
		{
			get { return mDisposed; }
		}

		public void Dispose()
		{
			if (mDisposed) return;
			mDisposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
