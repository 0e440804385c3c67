/*
 * Holds one color pair for each of six button states and picks one from NxButtonState flags in
 * Select. The constructors, SetBackColor and SetForeColor derive the missing state colors from the
 * normal and down pairs. Focused variants lighten with factor 1.3, disabled variants blend toward
 * gray 160 at 0.7 with black text at alpha 80, and the one-pair form makes the down back with
 * factor 0.8.
 */
using System;
using System.Drawing;
namespace TelmeVex {
	[Serializable]
	[System.ComponentModel.Browsable(true)]
	[System.ComponentModel.TypeConverter(typeof(Design.NxButtonColorsConverter)) ]
	public struct NxButtonColors {

		#region constructors

		public NxColorPair Normal;
		public NxColorPair Focused;
		public NxColorPair Disabled;
		public NxColorPair Down;
		public NxColorPair DownFocused;
		public NxColorPair DownDisabled;

		#region select
		/// <summary>
		/// Disabled outranks every other flag, Down splits the result next, and either Focused or
		/// MouseOver picks the highlighted variant; for example Down|MouseOver gives DownFocused,
		/// while Disabled|Focused gives Disabled.
		/// </summary>
		public NxColorPair Select(NxButtonState state) {
			if ((state & NxButtonState.Disabled) != 0) {
				// *Disabled, Down
				if ((state & NxButtonState.Down) != 0) {
					return DownDisabled;
				} else {
					// *Disabled
					return Disabled;
				}
			} else {
				// Enabled, Down
				if ((state & NxButtonState.Down) != 0) {
					if ((state & (NxButtonState.Focused|NxButtonState.MouseOver)) != 0) {
						// Enabled, Down, (Focused, Hover)
						return DownFocused;
					} else {
						// Enabled, Down
						return Down;
					}
				} else {
					// Enabled, Up
					if ((state & (NxButtonState.Focused|NxButtonState.MouseOver)) != 0) {
						// Enabled, Up, (Focused, Hover)
						return Focused;
					} else {
						// Enabled, Up
						return Normal;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Merging goes slot by slot through NxColorPair.Customize, so each state is combined only
		/// with the same state of customColors.
		/// </summary>
		public void Customize(NxButtonColors customColors) {
			Normal.Customize(customColors.Normal);
			Focused.Customize(customColors.Focused);
			Disabled.Customize(customColors.Disabled);
			Down.Customize(customColors.Down);
			DownFocused.Customize(customColors.DownFocused);
			DownDisabled.Customize(customColors.DownDisabled);
		}

		public static NxButtonColors Empty {
			get { return new NxButtonColors(NxColorPair.Empty, NxColorPair.Empty,NxColorPair.Empty,NxColorPair.Empty,NxColorPair.Empty,NxColorPair.Empty); }
		}
		
		/// <summary>
		/// True only when all six slots are empty; a single set slot makes it false.
		/// </summary>
		public bool IsEmpty {
			get {
				return Normal.IsEmpty
					&& Focused.IsEmpty
					&& Disabled.IsEmpty
					&& Down.IsEmpty
					&& DownFocused.IsEmpty
					&& DownDisabled.IsEmpty;
			}
		}

		public void Clear() {
			Normal = Focused = Disabled = Down = DownFocused = DownDisabled = NxColorPair.Empty;
		}

		/// <summary>
		/// Derives the down pair by lightening normal's back with factor 0.8 and keeping its fore,
		/// then lets the two-pair constructor fill in the rest.
		/// </summary>
		public NxButtonColors(NxColorPair normal) : this(normal, new NxColorPair(NxColors.LightenColor(normal.Back,0.8f),normal.Fore)) {
		}

		/// <summary>
		/// Both focused slots lighten the given backs with factor 1.3; both disabled slots blend
		/// the backs with gray 160 at 0.7 and use black at alpha 80 for text.
		/// </summary>
		public NxButtonColors(NxColorPair normal, NxColorPair down) {
			Normal = normal;
			Focused = new NxColorPair(NxColors.LightenColor(normal.Back,1.3f),normal.Fore);
			Color graycol=NxColors.Gray(160);
			Disabled = new NxColorPair(NxColors.ColorLerp(normal.Back, graycol, 0.7f),Color.FromArgb(80,Color.Black));
			Down = down;
			DownFocused = new NxColorPair(NxColors.LightenColor(down.Back, 1.3f), down.Fore);
			DownDisabled = new NxColorPair(NxColors.ColorLerp(down.Back, graycol, 0.7f), Color.FromArgb(80, Color.Black));
		}

		public NxButtonColors(NxColorPair normal, NxColorPair down, NxColorPair disabled) {
			Normal = normal;
			Focused = new NxColorPair(NxColors.LightenColor(normal.Back, 1.3f),normal.Fore);
			Color graycol=NxColors.Gray(160);
			Disabled = disabled;
			Down = down;
			DownFocused = new NxColorPair(NxColors.LightenColor(down.Back,1.3f),down.Fore);
			// Down-disabled takes the halfway blend of the down and disabled backs and reuses the
			// disabled fore, so an explicit disabled pair also shapes this slot.
			DownDisabled = new NxColorPair(NxColors.ColorLerp(down.Back,disabled.Back, 0.5f), disabled.Fore);
		}

		public NxButtonColors(NxColorPair normal, NxColorPair focused, NxColorPair disabled, NxColorPair down, NxColorPair downfocused, NxColorPair downdisabled) {
			Normal = normal;
			Focused = focused;
			Disabled = disabled;
			Down = down;
			DownFocused = downfocused;
			DownDisabled = downdisabled;
			}

			#endregion
		/// <summary>
		/// An empty color clears every back and leaves the fore colors alone; otherwise all backs
		/// are recomputed with the constructor factors, overwriting any explicit focused, disabled
		/// or down backs.
		/// </summary>
		public void SetBackColor(Color back) {
			if (back.IsEmpty) {
				Normal.Back = Focused.Back = Disabled.Back = Color.Empty;
				Down.Back = DownFocused.Back = DownDisabled.Back = Color.Empty;
				return;
			}
			Normal.Back = back;
			Down.Back = NxColors.LightenColor(back, 0.8f);
			Focused.Back = NxColors.LightenColor(back, 1.3f);

			Color graycol=NxColors.Gray(160);
			Disabled.Back = NxColors.ColorLerp(back, graycol, 0.7f);

			// Must stay after the Down.Back assignment, since both down variants derive from the
			// new down back rather than from back.
			DownFocused.Back = NxColors.LightenColor(Down.Back, 1.3f);
			DownDisabled.Back = NxColors.ColorLerp(Down.Back,graycol, 0.7f);
		}
		/// <summary>
		/// Enabled slots all take fore, and both disabled slots always get black at alpha 80; an
		/// empty color clears all six.
		/// </summary>
		public void SetForeColor(Color fore) {
			if (fore.IsEmpty) {
				Normal.Fore = Focused.Fore = Disabled.Fore = Color.Empty;
				Down.Fore = DownFocused.Fore = DownDisabled.Fore = Color.Empty;
				return;
			}
			Normal.Fore = Focused.Fore = fore;
			Down.Fore = DownFocused.Fore = fore;

			Disabled.Fore = DownDisabled.Fore = Color.FromArgb(80,Color.Black);
		}
		public override string ToString() {
			return string.Format("Normal = {0}\nFocused = {1}\nDisabled = {2}\nDown = {3}\nDownFocused = {4}\nDownDisabled = {5}", Normal, Focused, Disabled, Down, DownFocused, DownDisabled);
		}
	}
}
