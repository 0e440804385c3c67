/*
 * Shows a modal list with a no-template entry followed by the given templates, each displayed by
 * its folder path. It preselects the current template and exposes the choice as SelectedTemplate,
 * which is null for the no-template entry.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.TemplateBrowser
{
	/// <summary>
	/// Lets the user pick the template a folder is linked to, or none.
	/// </summary>
	public class TemplateBrowser : Form
	{
		const string NoTemplate = "<no template>";
		readonly ListBox templateListBox = new ListBox { Dock = DockStyle.Fill };

		public TemplateBrowser(IEnumerable<Template> templates, Template selectedTemplate)
		{
			Text = "Link to Template";
			ClientSize = new Size(400, 300);
			StartPosition = FormStartPosition.CenterParent;
			templateListBox.Items.Add(NoTemplate);
			templateListBox.Items.AddRange(templates.Cast<object>().ToArray());
			// Only Template items are reformatted; the no-template string keeps its own text.
			templateListBox.Format += (s, e) =>
			{
				var template = e.ListItem as Template;
				if (template != null)
				{
					e.Value = template.FolderPath;
				}
			};
			// A null current template selects the no-template entry.
			templateListBox.SelectedItem = (object)selectedTemplate ?? NoTemplate;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			// In a right-to-left flow the first button added sits at the right edge, so Cancel
			// ends up to the right of OK.
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			Controls.Add(templateListBox);
			Controls.Add(buttons);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>The chosen template; null for none.</summary>
		public Template SelectedTemplate
		{
			get { return templateListBox.SelectedItem as Template; }
		}
	}
}
