/*
 * A composite WinForms control that lays out two to five NumericSpinner children side by side and
 * presents them as one vector of decimals. Most appearance and behaviour properties read from the
 * first spinner and write to every spinner, and CreateSpinners copies those settings onto each
 * spinner it adds after the first. UpdateLayout splits the control's width among the spinners and,
 * when AutoHeight is on, makes the control as tall as the first spinner. The children's value
 * events are raised again from this control with the index of the spinner that fired them. A
 * context menu shared by all spinners, and Ctrl+V, move values to and from the clipboard as
 * comma-separated invariant-culture numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public class VectorSpinners : Control
	{
		#region Context menu item text constants

		private const string CopyItemText = "Copy";
		private const string PasteItemText = "Paste";
		private const string CopyAllItemText = "Copy All";

		#endregion

		#region Instance Variables

		private readonly List<NumericSpinner> spinners;
		private ContextMenuStrip contextMenu;

		#endregion

		private const int DEFAULT_SPINNER_COUNT = 3;
		
		public VectorSpinners()
		{
			// The menu is built first because CreateSpinners gives it to each new spinner; in the
			// other order the spinners would get a null menu.
			CreateContextMenu();

			// initialize basic theme stuff
			base.BackColor = SystemColors.Window;
			// Both colours are set on base because the overridden setters walk the spinners list,
			// which is still null here.
			base.ForeColor = SystemColors.WindowText;

			// initialize spinners
			spinners = new List<NumericSpinner>();
			// The first spinner has no sibling to copy from, so it keeps NumericSpinner's own
			// defaults; the aggregated getters all read this one.
			CreateSpinners(DEFAULT_SPINNER_COUNT);

			// update layout
			UpdateLayout();

			// don't allow focus
			TabStop = false;
		}

		#region Properties

		#region Spinner count & sizing

		/// <summary>
		/// Values are clamped to 2..5, so 7 gives 5 and 0 gives 2. Existing spinners keep their
		/// values: growing adds spinners at the end, and shrinking disposes them from the end.
		/// </summary>
		[DefaultValue(DEFAULT_SPINNER_COUNT)]
		public int SpinnerCount
		{
			get { return spinners.Count; }
			set
			{
				value = Math.Max(2, Math.Min(5, value));
				if (value != spinners.Count)
				{
					CreateSpinners(value);
					UpdateLayout();
				}
			}
		}

		[DefaultValue(true)]
		public bool AutoHeight
		{
			get { return spinners[0].AutoSize; }
			set
			{
				spinners.ForEach(s => s.AutoSize = value);
				UpdateLayout();
			}
		}

		#endregion

		#region Layout/border

		/// <summary>
		/// Gets or sets the type of border that the text box will have.
		/// <para/>
		/// Internal aggregated property.
		/// </summary>
		[DefaultValue(typeof(BorderStyle), "Fixed3D")]
		public BorderStyle BorderStyle
		{
			get { return spinners[0].BorderStyle; }
			set { spinners.ForEach(s => s.BorderStyle = value); }
		}

		#endregion

		#region Background/foreground colors

		/// <summary>
		/// The background color to apply to the entire control.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "Window")]
		public override Color BackColor
		{
			// Unlike most properties here, the colour is read from this control rather than from
			// spinners[0].
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				spinners.ForEach(s => s.BackColor = value);
			}
		}

		/// <summary>
		/// Gets or sets the foreground color to apply to the control.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "WindowText")]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				spinners.ForEach(s => s.ForeColor = value);
			}
		}

		/// <summary>
		/// Gets or sets the foreground color for text that has validation errors applied to it?
		/// </summary>
		[DefaultValue(typeof(Color), "Red")]
		public Color ErrorForeColor
		{
			get { return spinners[0].ErrorForeColor; }
			set { spinners.ForEach(s => s.ErrorForeColor = value); }
		}

		#endregion

		#region Read only

		/// <summary>
		/// Gets or sets a value indicating whether the text is read-only.
		/// <para/>
		/// Internal aggregated property.
		/// </summary>
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return spinners[0].ReadOnly; }
			set { spinners.ForEach(s => s.ReadOnly = value); }
		}

		#endregion

		#region Spinner button parameters

		[DefaultValue(typeof(SystemColors), "Control")]
		public Color ButtonBackColor
		{
			get { return spinners[0].ButtonBackColor; }
			set { spinners.ForEach(s => s.ButtonBackColor = value); }
		}

		[DefaultValue(typeof(SystemColors), "ControlText")]
		public Color ButtonForeColor
		{
			get { return spinners[0].ButtonForeColor; }
			set { spinners.ForEach(s => s.ButtonForeColor = value); }
		}

		[DefaultValue(15)]
		public int ButtonWidth
		{
			get { return spinners[0].ButtonWidth; }
			set
			{
				// A new button width changes how the spinners fill their bounds, so the layout is
				// recalculated.
				spinners.ForEach(s => s.ButtonWidth = value);
				UpdateLayout();
			}
		}

		#endregion

		#region Value change step variables

		[DefaultValue(1)]
		public decimal SmallChange
		{
			get { return spinners[0].SmallChange; }
			set { spinners.ForEach(s => s.SmallChange = value); }
		}

		[DefaultValue(10)]
		public decimal BigChange
		{
			get { return spinners[0].BigChange; }
			set { spinners.ForEach(s => s.BigChange = value); }
		}

		[DefaultValue(3)]
		public int PixelsPerChange
		{
			get { return spinners[0].PixelsPerChange; }
			set { spinners.ForEach(s => s.PixelsPerChange = value); }
		}

		#endregion

		#region Undefined checking

		/// <summary>
		/// Gets or sets the text to use when the control has an undefined value.
		/// </summary>
		[DefaultValue("Undefined")]
		public string UndefinedText
		{
			get { return spinners[0].UndefinedText; }
			set { spinners.ForEach(s => s.UndefinedText = value); }
		}

		/// <summary>
		/// Is the value shown in this spinner undefined?
		/// </summary>
		public bool IsUndefined(int index)
		{
			// The index is not checked here; an index outside the spinner count throws from the
			// List indexer.
			return spinners[index].Undefined;
		}

		/// <summary>
		/// Sets the value shown in this spinner undefined?
		/// </summary>
		public void SetUndefined(int index, bool undefined)
		{
			spinners[index].Undefined = undefined;
		}

		#endregion

		#region Decimal places

		/// <summary>
		/// Gets or sets the number of decimal places to display in the control.
		/// </summary>
		[DefaultValue(3)]
		public int DecimalPlaces
		{
			get { return spinners[0].DecimalPlaces; }
			set { spinners.ForEach(s => s.DecimalPlaces = value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the string representation of
		/// the control's value will always show the number of decimal places indicated
		/// by the <see cref="NumericTextBox.DecimalPlaces"/> property.
		/// </summary>
		[DefaultValue(false)]
		public bool ForceDecimalPlaces
		{
			get { return spinners[0].ForceDecimalPlaces; }
			set { spinners.ForEach(s => s.ForceDecimalPlaces = value); }
		}

		#endregion
		#endregion

		#region Vector Spinner API

		#region Aggregated vector API

		/// <summary>
		/// Gets the value of the spinner at the specified index.
		/// </summary>
		/// <param name="index">The spinner index.</param>
		public decimal GetValue(int index)
		{
			return spinners[index].Value;
		}

		/// <summary>
		/// Sets the value of the spinner at the specified index.
		/// </summary>
		/// <param name="index">The spinner index.</param>
		/// <param name="value">The new spinner value.</param>
		public void SetValue(int index, decimal value)
		{
			spinners[index].Value = value;
		}

		/// <summary>
		/// Gets or sets the vector value of the spinners.
		/// </summary>
		public decimal[] Value
		{
			// A new array is built on each read, so changing its elements does not change the
			// spinners.
			get { return spinners.Select(spinner => spinner.Value).ToArray(); }
			set
			{
				G2Debug.Assert(value.Length == spinners.Count, "Invalid dimension.");
				// The loop is bounded by the array's length, so an array longer than the spinner
				// count would index past the last spinner.
				for (int i = 0; i < value.Length; i++)
				{
					spinners[i].Value = value[i];
				}
			}
		}

		#endregion

		#region Value ranges

		/// <summary>
		/// The range applies only to the spinner at the index; the other spinners keep their own
		/// bounds.
		/// </summary>
		public void SetRange(int index, decimal minValue, decimal maxValue)
		{
			spinners[index].MinValue = minValue;
			spinners[index].MaxValue = maxValue;
		}

		public void GetRange(int index, out decimal minValue, out decimal maxValue)
		{
			minValue = spinners[index].MinValue;
			maxValue = spinners[index].MaxValue;
		}

		#endregion

		#region Events

		/// <summary>
		/// Each event carries this control and the index of the spinner that raised it.
		/// </summary>
		public event VectorSpinnerValueChangedHandler ValueChanged;
		public event VectorSpinnerValueChangedHandler ValueChangesStarted;
		public event VectorSpinnerValueChangedHandler ValueChangesFinished;

		#endregion

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The spinners are children in Controls, so base.Dispose disposes them; here only
				// the shared menu is detached and disposed.
				foreach (var spinner in spinners)
				{
					spinner.ContextMenu = null;
				}
				DisposableUtil.DisposeAndNull(ref contextMenu);
			}

			base.Dispose(disposing);
		}

		#region Event forwards

		protected override void OnEnabledChanged(EventArgs e)
		{
			foreach (var spinner in spinners)
			{
				// Children follow the container's Enabled state so that disabling the vector
				// disables every box.
				spinner.Enabled = Enabled;
			}

			base.OnEnabledChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			foreach (var spinner in spinners)
			{
				spinner.Font = Font;
			}

			base.OnFontChanged(e);
			// The layout is recalculated after the font changes because an auto-sized spinner's
			// height depends on the font.
			UpdateLayout();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// The container itself does not keep focus: TabStop is off, and any focus it gets
			// passes to the first box.
			spinners[0].Focus();
			base.OnGotFocus(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			// Focus that entered through a box, e.g. a click into it, stays in that box.
			if (!spinners.Any(spinner => spinner.ContainsFocus))
			{
				spinners[0].Focus();
			}
			base.OnEnter(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Children are laid out before base raises SizeChanged, so handlers see the new
			// bounds.
			UpdateLayout();
			base.OnSizeChanged(e);
		}

		#endregion

		#region Private methods

		private void UpdateHeights()
		{
			if (AutoHeight)
			{
				// The comparison stops recursion: setting Height raises OnSizeChanged, which calls
				// UpdateLayout and comes back here, and on that pass the heights already match.
				if (Height != spinners[0].Height)
				{
					Height = spinners[0].Height;
				}
			}
		}

		private void UpdateLayout()
		{
			UpdateHeights();

			// Edges are placed at rounded cumulative multiples of the ideal width, so rounding
			// error does not build up. With Width 100 and 3 spinners the edges fall at 33, 66 and
			// 100, which gives widths 33, 33 and 34.
			float idealWidth = (float)Width / spinners.Count;
			float d = idealWidth;
			int offset = 0;
			foreach (var spinner in spinners)
			{
				var bounds = new Rectangle(
					offset,
					0,
					(int)d - offset,
					Height);
				spinner.Bounds = bounds;
				d += idealWidth;
				offset += bounds.Width;
			}
		}

		private void CreateSpinners(int expectedCount)
		{
			while (spinners.Count < expectedCount)
			{
				var spinner = new NumericSpinner
				{
					BackColor = BackColor,
					ForeColor = ForeColor,
					Enabled = Enabled,
					Font = Font,
					LeftSpacing = 1
				};

				// From the second spinner on, settings are copied from the aggregated getters,
				// which read spinners[0], so every spinner matches the first.
				if(spinners.Count > 0)
				{
					spinner.AutoSize = AutoHeight;
					spinner.ErrorForeColor = ErrorForeColor;
					spinner.BorderStyle = BorderStyle;
					spinner.ReadOnly = ReadOnly;
					spinner.ButtonBackColor = ButtonBackColor;
					spinner.ButtonForeColor = ButtonForeColor;
					spinner.ButtonWidth = ButtonWidth;
					spinner.SmallChange = SmallChange;
					spinner.BigChange = BigChange;
					spinner.PixelsPerChange = PixelsPerChange;
					spinner.UndefinedText = UndefinedText;
					spinner.DecimalPlaces = DecimalPlaces;
				}

				// Setting Parent adds the spinner to Controls, so it is drawn, laid out and
				// disposed with this control.
				spinner.Parent = this;
				spinner.ValueChanged += spinner_ValueChanged;
				spinner.ValueChangesBegin += spinner_ValueChangesStarted;
				spinner.ValueChangesFinished += spinner_ValueChangesFinished;
				spinner.SizeChanged += spinner_SizeChanged;

				spinners.Add(spinner);
				spinner.ContextMenuStrip = contextMenu;
			}
			while (spinners.Count > expectedCount)
			{
				var spinner = spinners.Last();
				// Handlers are removed before disposal so that the removed spinner can no longer
				// call this control's forwarders.
				spinners.RemoveAt(spinners.Count - 1);
				spinner.ValueChanged -= spinner_ValueChanged;
				spinner.ValueChangesBegin -= spinner_ValueChangesStarted;
				spinner.ValueChangesFinished -= spinner_ValueChangesFinished;
				spinner.SizeChanged -= spinner_SizeChanged;
				spinner.Parent = null;
				spinner.Dispose();
			}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// 5.21.2010 - Hack to allow enter key as tab
			if ((keyData & Keys.KeyCode) == Keys.Enter)
			{
				// Modifiers are kept, so Enter moves forward like Tab and Shift+Enter moves back
				// like Shift+Tab.
				return base.ProcessDialogKey((keyData & ~(Keys.Enter)) | Keys.Tab);
			}

			decimal[] clipboardValue;
			if(keyData == (Keys.V | Keys.Control) && TryGetValuesFromClipboard(out clipboardValue))
			{
				// Only a vector with one value per spinner is applied here; any other content
				// falls through to base processing.
				if(clipboardValue.Length == SpinnerCount)
				{
					Value = clipboardValue;
					return true;
				}
			}

			return base.ProcessDialogKey(keyData);
		}

		#region Event handlers

		private void spinner_SizeChanged(object sender, EventArgs e)
		{
			// When a child's height changes, for example after a font change, the control's height
			// is synced again.
			UpdateHeights();
		}

		private void spinner_ValueChangesFinished(object sender, EventArgs e)
		{
			if (ValueChangesFinished != null)
			{
				// IndexOf turns the sender into its position, so handlers learn which component
				// changed.
				ValueChangesFinished(this, EnumerableUtil.IndexOf(spinners, sender));
			}
		}

		private void spinner_ValueChangesStarted(object sender, EventArgs e)
		{
			if (ValueChangesStarted != null)
			{
				ValueChangesStarted(this, EnumerableUtil.IndexOf(spinners, sender));
			}
		}

		private void spinner_ValueChanged(object sender, EventArgs e)
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, EnumerableUtil.IndexOf(spinners, sender));
			}
		}

		#endregion

		#region Context menu logic

		private void CreateContextMenu()
		{
			contextMenu = new ContextMenuStrip();
			// Each item's name equals its text so that OnContextMenuOpening can find it by key.
			contextMenu.Items.Add(CopyItemText, null, OnCopyClicked).Name = CopyItemText;
			contextMenu.Items.Add(CopyAllItemText, null, OnCopyAllClicked).Name = CopyAllItemText;
			contextMenu.Items.Add(PasteItemText, null, OnPasteClicked).Name = PasteItemText;
			contextMenu.Opening += OnContextMenuOpening;
		}

		private void OnContextMenuOpening(object sender, CancelEventArgs e)
		{
			var menu = (ContextMenuStrip)sender;
			// Copy All is disabled while any spinner is undefined; Copy is always enabled.
			menu.Items[CopyAllItemText].Enabled = spinners.All(spinner => !spinner.Undefined);

			decimal[] clipboardValue;
			// Paste is enabled only when the clipboard text parses as one value or as one value
			// per spinner.
			menu.Items[PasteItemText].Enabled = TryGetValuesFromClipboard(out clipboardValue);
		}

		private void OnCopyClicked(object sender, EventArgs e)
		{
			var spinner = GetSpinnerFromContextMenu(sender);
			SetTextToClipboard(spinner);
		}

		private void OnCopyAllClicked(object sender, EventArgs e)
		{
			SetTextToClipboard(null);
		}

		private void SetTextToClipboard(NumericSpinner spinner)
		{
			var text = new StringBuilder();
			// Doubled braces escape, so with DecimalPlaces 3 the format string becomes "{0:F3}".
			string format = string.Format("{{0:F{0}}}", DecimalPlaces);
			if (spinner == null)
			{
				// A null spinner means copy all of them: values are joined with ", " in invariant
				// culture, e.g. "1.500, 2.000, 0.250", which TryParse reads back by splitting on
				// commas.
				for (int i = 0; i < SpinnerCount; i++)
				{
					if (text.Length > 0)
					{
						text.Append(", ");
					}
					text.AppendFormat(CultureInfo.InvariantCulture, format, spinners[i].Value);
				}
			}
			else
			{
				text.AppendFormat(CultureInfo.InvariantCulture, format, spinner.Value);
			}
			Clipboard.SetText(text.ToString());
		}

		private void OnPasteClicked(object sender, EventArgs e)
		{
			decimal[] value;
			if (!TryGetValuesFromClipboard(out value))
			{
				return;
			}

			// A single value goes to the spinner the menu was opened on, and a full vector goes to
			// all spinners; TryParse rejects any other count.
			if(value.Length == 1)
			{
				var spinner = GetSpinnerFromContextMenu(sender);
				if (spinner != null)
				{
					spinner.Value = value.First();
				}
			}
			else if(value.Length == SpinnerCount)
			{
				Value = value;
			}
		}

		private NumericSpinner GetSpinnerFromContextMenu(object sender)
		{
			var menuItem = sender as ToolStripMenuItem;
			if (menuItem != null)
			{
				var menu = menuItem.Owner as ContextMenuStrip;
				if (menu != null)
				{
					// The menu opens on a spinner's inner TextBox, so the spinner is that
					// TextBox's parent; a null result leaves a single-value paste with no effect.
					var textbox = menu.SourceControl as TextBox;
					if (textbox != null)
					{
						return textbox.Parent as NumericSpinner;
					}
				}
			}
			return null;
		}

		private bool TryGetValuesFromClipboard(out decimal[] value)
		{
			value = null;
			// Text is fetched and parsed only when the clipboard reports text, because && stops at
			// the first false.
			return
				ClipboardUtil.SafeQuietContainsText(this) &&
				TryParse(ClipboardUtil.SafeQuietGetText(this, string.Empty), out value);
		}

		#endregion

		private bool TryParse(string text, out decimal[] value)
		{
			// Splitting on ',' means a thousands separator such as "1,000" splits into two tokens.
			var tokens = text.Split(',');
			value = new decimal[tokens.Length];

			// only accept a single value or one value per spinner
			if (tokens.Length != 1 && tokens.Length != SpinnerCount)
			{
				return false;
			}

			for (int i = 0; i < tokens.Length; i++)
			{
				// NumberStyles.Number accepts the space left after each comma, a sign and a '.'
				// decimal point in invariant culture. The first token that does not parse makes
				// the whole text fail.
				if (!decimal.TryParse(tokens[i], NumberStyles.Number, CultureInfo.InvariantCulture, out value[i]))
				{
					return false;
				}
			}

			return true;
		}

		#endregion

	}
}
