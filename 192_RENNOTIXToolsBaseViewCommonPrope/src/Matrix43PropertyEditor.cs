/*
 * Shows a Matrix43 property as one line of text in the property grid, formatted as Euler angles
 * plus translation, and parses typed or pasted text back into a matrix. TryParse accepts, in this
 * order: the Euler format, "id" or "identity", a Vector3 (which gives an identity matrix with that
 * translation) and a full Matrix43 text. The context menu gains a "Copy as matrix" item, which
 * copies matrix.ToString() rather than the Euler text that Copy produces.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Renders a <see cref="Matrix43"/> property in the property grid.
	/// </summary>
	internal sealed class Matrix43PropertyEditor : TextualPropertyEditor, IPropertyCopyPaste, IPropertyContextMenuExtender
	{
		public Matrix43PropertyEditor()
		{
		}

		public void ExtendContextMenu(IPropertyWrapper target, ContextMenuStrip menu)
		{
			// Adds a "Copy as matrix" option to the context menu
			ToolStripMenuItem mi = new ToolStripMenuItem("Copy as matrix", null, CopyAsMatrix);
			// The item is enabled only when the target holds a single value. Tag carries the
			// target to CopyAsMatrix.
			mi.Enabled = target.SingleValue;
			mi.Tag = target;
			// Insert as first item
			menu.Items.Insert(0, mi);
		}

		private void CopyAsMatrix(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			IPropertyWrapper target = (IPropertyWrapper)mi.Tag;
			var matrix = (Matrix43)target.Get();
			ClipboardUtil.SafeSetText(TextBox, matrix.ToString());
		}

		#region IPropertyCopyPaste

		public string Copy()
		{
			Matrix43 matrix = (Matrix43)Target.Get();
			return ConvertMatrixToString(matrix);
		}

		public void Paste(string text)
		{
			Matrix43 matrix;
			TryParse(text, out matrix);
			Target.Set(matrix);
		}

		/// <summary>
		/// Uses the same parser as Paste, so paste is offered only for text that Paste can read.
		/// </summary>
		public bool CanPasteFrom(string text)
		{
			Matrix43 matrix;
			return TryParse(text, out matrix);
		}
		#endregion

		#region Utility methods
		public static string ConvertMatrixToString(Matrix43 m)
		{
			return m.ToEulerFormat(true);
		}

		public static bool TryParse(string text, out Matrix43 m)
		{
			if (Matrix43.TryParseFromEulerFormat(text, out m)) {
				return true;
			}

			// Allow the old format also
			m = Matrix43.Identity;
			if (text.Equals("id", StringComparison.InvariantCultureIgnoreCase) ||
				text.Equals("identity", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			else
			{
				// Try to convert a vector to an identity with that translation
				try
				{
					System.ComponentModel.TypeConverter converter = TypeConverters.GetTypeConverter(typeof(Vector3));
					// Only FormatException is caught, so any other converter exception propagates
					// to the caller.
					var v = (Vector3)converter.ConvertFromString(null, Culture.NeutralCulture, text);
					m.Trans = v;
					return true;
				}
				catch (FormatException)
				{
					// Skip
				}
				// Otherwise try to convert to a full matrix
				try
				{
					System.ComponentModel.TypeConverter converter = TypeConverters.GetTypeConverter(typeof(Matrix43));
					m = (Matrix43)converter.ConvertFromString(null, Culture.NeutralCulture, text);
					return true;
				}
				catch (FormatException)
				{
					// Skip
				}
			}
			return false;
		}
		#endregion

		#region TextualPropertyEditor

		protected override bool ValidateDuringTyping {
			get {
				return true;
			}
		}

		protected override object ConvertStringToValue(string text)
		{
			Matrix43 m;
			if (TryParse(text, out m))
			{
				return m;
			}
			// Throwing marks the text as invalid to the base editor, which validates during
			// typing.
			throw new FormatException("Invalid Matrix43 format");
		}

		protected override string ConvertValueToString(object value, bool editing)
		{
			var matrix = (Matrix43)value;
			return ConvertMatrixToString(matrix);
		}

		protected override void InitTextBox(TextBox textBox)
		{
			base.InitTextBox(textBox);
			textBox.WordWrap = false;
			// The box is multiline, but Return is swallowed in textBox_KeyDown, so the text never
			// gains a line break.
			textBox.Multiline = true;
			textBox.AcceptsReturn = false;
			textBox.SizeChanged += textBox_SizeChanged;
			textBox.KeyDown += textBox_KeyDown;
		}

		private void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return) {
				// Setting both flags stops the key from reaching the box, so no newline is
				// inserted.
				e.Handled = true;
				e.SuppressKeyPress = true;
			}
		}

		private void textBox_SizeChanged(object sender, EventArgs e)
		{
			System.Drawing.Size clientSize = TextBox.ClientSize;
			// Tab stops are placed at 0, at half the client width, and then every 20 units after
			// that. For example, a width of 200 gives 0, 100, 120, 140 and 160.
			int halfWidth = clientSize.Width / 2;
			TextBox.SetTabStops(new[] { 0, halfWidth, halfWidth + 20, halfWidth + 40, halfWidth + 60 });
			TextBox.Invalidate();
		}

		#endregion
	}
}
