/*
 * A ToolStrip whose border can be hidden through its own renderer, and which by default acts on
 * the click that activates its window instead of only activating the window.
 */
using System;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public class ToolStripEx : ToolStrip
	{
		internal class CustomToolStripRenderer : ToolStripProfessionalRenderer
		{
			private bool hideBorder;

			public bool HideBorder
			{
				get { return hideBorder; }
				set { hideBorder = value; }
			}

			/// <summary>
			/// Skips only the border; everything else paints as the professional renderer does.
			/// </summary>
			protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
			{
 				 if (!HideBorder)
					 base.OnRenderToolStripBorder(e);
			}
		}

		/// <summary>
		/// True by default; false leaves the default mouse-activation result untouched.
		/// </summary>
		private bool clickThrough = true;
		public bool ClickThrough
		{
			get { return clickThrough; }
			set { clickThrough = value; }
		}

		private bool hideBorder;

		public bool HideBorder
		{
			get { return hideBorder; }
			set
			{
				// The setter relies on Renderer still being the CustomToolStripRenderer set in the
				// constructor.
				if (value != hideBorder)
				{
					hideBorder = value;
					(this.Renderer as CustomToolStripRenderer).HideBorder = value;
				}
			}
		}

		public ToolStripEx()
			: base()
		{
			this.Renderer = new CustomToolStripRenderer();
			this.Invalidate();
		}


		internal sealed class NativeConstants
		{
			internal const uint WM_MOUSEACTIVATE = 0x0021U;

			internal const uint MA_ACTIVATE = 0x0001U;
			internal const uint MA_ACTIVATEANDEAT = 0x0002U;
			internal const uint MA_NOACTIVATE = 0x0003U;
			internal const uint MA_NOACTIVATEANDEAT = 0x0004U;

			private NativeConstants() { }
		}


		protected override void WndProc(ref Message m)
		{
			// Runs first so that the check below sees the result the default handling chose for
			// WM_MOUSEACTIVATE.
			base.WndProc(ref m);

			if (ClickThrough &&
				m.Msg == NativeConstants.WM_MOUSEACTIVATE &&
				m.Result == (IntPtr)NativeConstants.MA_ACTIVATEANDEAT)
			{
				//This makes the ToolStrip
				//run even if the click was the one that
				//activated the window.
				m.Result = (IntPtr)NativeConstants.MA_ACTIVATE;
				return;
			}
		}
	}
}
