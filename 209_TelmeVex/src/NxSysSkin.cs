/*
 * Keeps the global skin as static fields that controls read for fonts, colors, roundings and
 * sizes, with a Changed event that tells them to refresh. The static constructor fills every field
 * through InitBlackGrayBlue. That method builds a local palette, assigns it to the fields and
 * raises Changed last, and calling it again resets the skin to these defaults. Code that edits
 * fields directly must call OnChanged itself for subscribers to hear of it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace TelmeVex {
	public static class NxSysSkin {

	#region changed event

	  /// <summary>
	  /// Backing delegate for Changed; the accessors below replace it atomically instead of taking
	  /// a lock.
	  /// </summary>
	  static EventHandler de;

	  /// <summary>
	  /// Occurs whenever any control skin has been changed.
	  /// </summary>
	  public static event EventHandler Changed {
		 // Read the current chain, build a new one, and publish it only if no other thread changed
		 // the field in the meantime; otherwise loop and retry with the fresh value.
		 add { EventHandler dc, nc; do { dc = de; nc = (EventHandler)System.Delegate.Combine(dc, value); }
			 while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref de, nc, dc) != dc); }
		 remove { EventHandler dc, nc; do { dc = de; nc = (EventHandler)System.Delegate.Remove(dc, value); }
			 while (System.Threading.Interlocked.CompareExchange<EventHandler>(ref de, nc, dc) != dc); }
	  }

	  /// <summary>
	  /// Signals the control to refresh because the skin has been changed.
	  /// </summary>
	  public static void OnChanged() { if (de != null) de(null, EventArgs.Empty); }
	  #endregion

	  // global settings
	  #region fonts
	  public static TelmeVextyle ControlStyle;

	  /// <summary>
	  /// InitBlackGrayBlue sets all four fonts to 8-point Tahoma, with header and title in bold.
	  /// </summary>
	  public static Font ContentFont;
	  public static Font ControlFont;
	  public static Font HeaderFont;
	  public static Font TitleFont;
	  #endregion
	  #region colors

	  public static NxColorPair ContentColor;
	  public static NxColorPair ContentSelectedColor;
	  public static NxColorPair ContentDisabledColor;
	  public static NxColorPair InfoColor;

	  public static  Color AppBackColor;

	  public static  Color FormBackColor1;
	  public static  Color FormBackColor2;

	  // frames around whole controls
	  public static NxColorPair FrameColor;

	  // panels (behind lists and forms)
	  public static int PanelRounding;
	  public static Color PanelBackColor;
	  public static Color PanelFrameColor;

	  // borders and scrollbars
	  public static int ScrollbarWidth;
	  public static int ScrollbarRounding;
	  public static Color ScrollbarBackColor;
	  public static NxButtonColors ScrollbarButtonColors;

	  // buttons (comboboxes, up/down, search buttons, ...)
	  public static int ButtonRounding;
	  public static float ButtonFrameColorFactor;
	  public static NxButtonColors ButtonColors;

	  public static NxColorPair ToolbarColor;
	  public static NxButtonColors ToolbuttonColors;

	  public static NxColorPair TitleColor;
	  public static NxColorPair TitleFocusedColor;
	  public static NxColorPair TitleDisabledColor;
	  public static NxColorPair HeaderColor;
	  public static NxColorPair HeaderSelectedColor;
	  #endregion

	  /// <summary>
	  /// Any first use of the class, including subscribing to Changed, runs this before the member
	  /// is reached, so the initial OnChanged call finds no handlers.
	  /// </summary>
	  static NxSysSkin() { InitBlackGrayBlue(); }

	  /// <summary>
	  /// Each call creates new Font objects, so references kept from an earlier call still point at
	  /// the old fonts.
	  /// </summary>
	  public static void InitBlackGrayBlue() {
			ControlStyle = TelmeVextyle.Plastic;
			ContentFont = new Font("Tahoma",8,FontStyle.Regular,GraphicsUnit.Point, 238);
			ControlFont = new Font("Tahoma", 8, FontStyle.Regular, GraphicsUnit.Point, 238);
			HeaderFont= new Font("Tahoma", 8, FontStyle.Bold, GraphicsUnit.Point, 238);
			TitleFont= new Font("Tahoma", 8, FontStyle.Bold, GraphicsUnit.Point, 238);

		// These locals feed several fields below; bgray3, for example, becomes the form, panel and
		// toolbar backs, the scrollbar normal back and the button disabled back.
		Color bk = NxColors.HSL(150, 20, 60); // black
		Color bgray1 = NxColors.HSL(150, 20, 80);
		Color bgray2 = NxColors.HSL(150, 20, 120);
		Color bgray3 = NxColors.HSL(150, 20, 180);
		Color bgraybg = NxColors.Gray(210);

		Color green1 = NxColors.HSL(135, 150, 110);
		Color green2 = NxColors.HSL(140, 150, 100);
		Color green3 = NxColors.HSL(130, 200, 170);
		Color green4 = NxColors.HSL(130, 150, 110);
		Color bblue = NxColors.HSL(150, 30, 130);
		Color dblue = NxColors.HSL(145, 100, 160);
		Color normalcolor = NxColors.HSL(145, 100, 100);
		Color pabrika = NxColors.HSL(150, 50, 120);
		
		Color yellow = NxColors.HSL(30, 200, 150);

		// global settings
		// contents

		ContentColor = new NxColorPair(bgraybg, Color.Black);
		ContentSelectedColor = new NxColorPair(green1, Color.White);
		ContentDisabledColor = new NxColorPair(bgraybg, bgray2);
		InfoColor = new NxColorPair(green4, Color.White);

		// colors
		AppBackColor = bblue;

		FormBackColor1 = bgray3;
		FormBackColor2 = bgray3;

		// frames around whole controls
		FrameColor = new NxColorPair(bgray1, Color.White);

		// panels (behind lists and forms)
		PanelRounding = 4;
		PanelBackColor = bgray3;
		PanelFrameColor = bk;

		// borders and scrollbars
		ScrollbarWidth = 15;
		ScrollbarRounding = 0;
		ScrollbarBackColor = bk;
		// Two-pair constructor, so the focused and disabled variants are derived from these two
		// backs.
		ScrollbarButtonColors = new NxButtonColors(new NxColorPair(bgray3, Color.Black), new NxColorPair(bgray2, Color.White));

		// buttons (comboboxes, up/down, search buttons, ...)
		ButtonRounding = 4;
		ButtonFrameColorFactor = 0.5f;
		// Three-pair constructor: the down-disabled back becomes the halfway blend of yellow and
		// bgray3.
		ButtonColors = new NxButtonColors(
			new NxColorPair(pabrika, Color.White),
			new NxColorPair(yellow, Color.Black),
			new NxColorPair(bgray3, Color.FromArgb(80, Color.Black))
		);

		ToolbarColor = new NxColorPair(bgray3, Color.Black);
		// Parameterless struct construction derives nothing and leaves every slot at its default
		// value.
		ToolbuttonColors = new NxButtonColors();

		TitleColor = new NxColorPair(bgray2, Color.White);
		TitleFocusedColor = new NxColorPair(green2, Color.White);
		TitleDisabledColor = new NxColorPair(bgray2, Color.White);
		HeaderColor = new NxColorPair(dblue, Color.Black);
		HeaderSelectedColor = new NxColorPair(Color.OrangeRed, Color.Black);

		OnChanged();
	}
}
}
