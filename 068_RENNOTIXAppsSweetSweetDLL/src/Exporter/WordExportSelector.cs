/*
 * Base dialog for choosing one actor or character before a Word export. Subclasses fill
 * choiceListView in DoInit when the form loads, map the chosen name to the characters it speaks
 * as, and set up the export window. On OK the selected name becomes a set of characters, the
 * conversations with at least one line by any of them are collected, and the export window is
 * shown with them; its result becomes this dialog's result, which closes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
	/// <summary>
	/// Lists the choices (actors or characters) of a Word export. On OK the conversations where
	/// the chosen one speaks go to the export window.
	/// </summary>
	public abstract class WordExportSelector : Form
	{
		protected readonly ListView choiceListView = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false, HideSelection = false };
		readonly MainForm mainForm;

		protected WordExportSelector(MainForm form)
		{
			mainForm = form;
			ClientSize = new Size(300, 400);
			StartPosition = FormStartPosition.CenterParent;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			// OK has no DialogResult, so with nothing selected the click does nothing and the
			// dialog stays open.
			var okButton = new Button { Text = "OK" };
			okButton.Click += OkButtonClick;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			Controls.Add(choiceListView);
			Controls.Add(buttons);
			CancelButton = cancelButton;
			Load += (s, e) => DoInit();
		}

		protected ScriptModel LoadedScript
		{
			get { return mainForm.LoadedScript; }
		}

		protected abstract void DoInit();

		protected abstract void DoInitExportWindow(ExportWindow exportWindow, List<ConversationModel> conversations);

		/// <summary>The characters the chosen actor or character speaks as.</summary>
		protected abstract IEnumerable<string> GetCharacters(string actorOrCharacterName);

		void OkButtonClick(object sender, EventArgs e)
		{
			if (choiceListView.SelectedItems.Count == 0)
			{
				return;
			}
			// Duplicate names from GetCharacters collapse in the set, and each line's character is
			// looked up in it.
			var characters = new HashSet<string>(GetCharacters(choiceListView.SelectedItems[0].Text));
			var conversations = LoadedScript.Conversations
				.Where(conversation => conversation.DialogItems.Any(item => characters.Contains(item.CharacterName)))
				.ToList();
			using (var exportWindow = new ExportWindow(mainForm))
			{
				DoInitExportWindow(exportWindow, conversations);
				DialogResult = exportWindow.ShowDialog(this);
			}
		}
	}
}
