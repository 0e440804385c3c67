using System;
using System.ComponentModel;
using System.Windows.Forms;
using TelmeVex.Design;

namespace TelmeVex
{
	/// <summary>
	/// Base of the skinned controls that hold other controls.
	/// </summary>
	[ToolboxItem(false)]
	[Designer(typeof(NxContainerControlDesigner))]
	public class NxContainerControl : ContainerControl
	{
		public NxContainerControl()
			: this(true)
		{
		}

		/// <summary>
		/// doubleBuffered paints through an off-screen buffer.
		/// </summary>
		public NxContainerControl(bool doubleBuffered)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, doubleBuffered);
			NxSysSkin.Changed += NxSysSkin_Changed;
		}

		private string mSkin = NxSkin.NoneSkinName;

		/// <summary>
		/// Name of the skin the control follows, or NxSkin.NoneSkinName; setting
		/// NxSkin.CurrentSkinName takes the name of the current skin.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(NxSkin.NoneSkinName)]
		public string _Skin
		{
			get { return mSkin; }
			set
			{
				if (value == NxSkin.CurrentSkinName)
					value = NxSkin.Current != null ? NxSkin.Current.Name : NxSkin.NoneSkinName;
				mSkin = string.IsNullOrEmpty(value) ? NxSkin.NoneSkinName : value;
				Invalidate();
			}
		}

		void NxSysSkin_Changed(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				NxSysSkin.Changed -= NxSysSkin_Changed;
			base.Dispose(disposing);
		}
	}
}
