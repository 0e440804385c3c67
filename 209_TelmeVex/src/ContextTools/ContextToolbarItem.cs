using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex.ContextTools
{
	/// <summary>
	/// One entry of a ContextToolbar: measured, placed and painted by the toolbar, which passes
	/// the mouse and the current targets on to it.
	/// </summary>
	internal abstract class ContextToolbarItem : IDisposable
	{
		protected ContextToolbar mToolbar;
		protected Rectangle mBounds;
		protected IEnumerable mTargets;

		public virtual void Initialize(ContextToolbar toolbar)
		{
			mToolbar = toolbar;
		}

		public Rectangle Bounds
		{
			get { return mBounds; }
		}

		/// <summary>
		/// The area of the item in toolbar client coordinates.
		/// </summary>
		protected Rectangle ClientRect
		{
			get { return mBounds; }
		}

		public abstract int CalculateWidth(Graphics g);

		public virtual void SetBounds(Rectangle bounds)
		{
			mBounds = bounds;
		}

		public virtual void Update(IEnumerable targets)
		{
			mTargets = targets;
		}

		public virtual void Paint(Graphics g)
		{
		}

		/// <summary>
		/// A control the item places on the toolbar instead of painting, or null.
		/// </summary>
		public virtual Control ContainedControl
		{
			get { return null; }
		}

		public virtual bool HandlesMouse
		{
			get { return false; }
		}

		public virtual string Tooltip
		{
			get { return ""; }
		}

		public virtual void OnMouseEnter() { }
		public virtual void OnMouseLeave() { }
		public virtual void OnMouseMove(MouseEventArgs e) { }
		public virtual void OnMouseDown(MouseEventArgs e) { }
		public virtual void OnMouseUp(MouseEventArgs e) { }
		public virtual void OnMouseCaptureLost() { }

		protected void Invalidate()
		{
			if (mToolbar != null)
				mToolbar.Invalidate(mBounds);
		}

		protected void CaptureMouse()
		{
			if (mToolbar != null)
				mToolbar.Capture = true;
		}

		protected void ReleaseMouse()
		{
			if (mToolbar != null)
				mToolbar.Capture = false;
		}

		public virtual void Dispose()
		{
			Control c = ContainedControl;
			if (c != null)
				c.Dispose();
		}
	}
}
