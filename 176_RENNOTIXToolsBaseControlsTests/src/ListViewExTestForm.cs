using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls.Tests
{
	/// <summary>
	/// Holds one ListViewEx in details view filling the form, so the tests set the list's height
	/// through the form's.
	/// </summary>
	public class ListViewExTestForm : Form
	{
		public ListViewExTestForm()
		{
			ListView = new ListViewEx
			{
				Dock = DockStyle.Fill,
				View = View.Details,
			};
			Controls.Add(ListView);
			Text = "ListViewExTestForm";
		}

		public ListViewEx ListView { get; private set; }
	}
}
