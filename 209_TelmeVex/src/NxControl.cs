using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace TelmeVex
{
	/// <summary>
	/// Base of the skinned controls: user painted, optionally double buffered, repainted when the
	/// skin changes, and shown enabled while being designed.
	/// </summary>
	[ToolboxItem(false)]
	public class NxControl : Control
	{
		private IComponentChangeService mChangeService;

		public NxControl()
			: this(true)
		{
		}

		/// <summary>
		/// doubleBuffered paints through an off-screen buffer.
		/// </summary>
		public NxControl(bool doubleBuffered)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, doubleBuffered);
			NxSysSkin.Changed += NxSysSkin_Changed;
		}

		void NxSysSkin_Changed(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Enabled, except that in the designer a control always shows as enabled.
		/// </summary>
		[Browsable(false)]
		public bool DesignEnabled
		{
			get { return Enabled || DesignMode; }
		}

		/// <summary>
		/// In the designer, repaints whenever a property of this control is changed there.
		/// </summary>
		protected void HandleDesignPropertyChanges()
		{
			if (!DesignMode || mChangeService != null)
				return;
			mChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (mChangeService != null)
				mChangeService.ComponentChanged += ChangeService_ComponentChanged;
		}

		void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component == this)
				Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				NxSysSkin.Changed -= NxSysSkin_Changed;
				if (mChangeService != null)
				{
					mChangeService.ComponentChanged -= ChangeService_ComponentChanged;
					mChangeService = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
