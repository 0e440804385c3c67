using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// Dialog that edits a List&lt;string&gt; property as text, one string a line. It shows the
	/// target's value when the selection holds a single one; GetStrings returns the edited lines.
	/// </summary>
	internal sealed class StringArrayView : Form
	{
		private readonly TextBox textBox = new TextBox();

		public StringArrayView( IPropertyWrapper target )
		{
			Text = PropertyWrapperUtil.GetDisplayName( target ) ?? target.Name;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size( 320, 260 );

			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.WordWrap = false;
			textBox.ReadOnly = target.ReadOnly;
			textBox.SetBounds( 8, 8, 304, 210 );
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			var strings = target.SingleValue ? target.Get() as List< string > : null;
			if( strings != null )
				textBox.Lines = strings.ToArray();
			Controls.Add( textBox );

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = !target.ReadOnly };
			ok.SetBounds( 156, 228, 75, 25 );
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			cancel.SetBounds( 237, 228, 75, 25 );
			cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add( ok );
			Controls.Add( cancel );
			CancelButton = cancel;
		}

		/// <summary>
		/// The edited strings, one a line; blank lines are kept as empty strings.
		/// </summary>
		public List< string > GetStrings()
		{
			var lines = new List< string >( textBox.Lines );
			// A trailing line break leaves no extra empty entry.
			if( lines.Count > 0 && lines[ lines.Count - 1 ].Length == 0 )
				lines.RemoveAt( lines.Count - 1 );
			return lines;
		}
	}
}
