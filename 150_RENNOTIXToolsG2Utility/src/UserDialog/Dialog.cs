/*
 * Static entry points for dialogs. Ask shows a UserDialogForm for a DialogQuestion and returns the
 * index of the chosen button, and Show(DialogMessage) goes through Ask and discards that index.
 * ShowWarningNonModal shows a UserDialogForm without waiting, and the remaining methods use
 * MessageBox.
 */
using System.Windows.Forms;

namespace RENNOTIX.Tools.UserDialog
{
	/// <summary>
	/// Modal messages and questions to the user.
	/// </summary>
	public static class Dialog
	{
		public static int Ask(DialogQuestion question)
		{
			return Ask(null, question);
		}

		public static int Ask(IWin32Window owner, DialogQuestion question)
		{
			using (var form = new UserDialogForm(question))
			{
				form.ShowDialog(owner);
				// ShowDialog blocks until the form closes. Closing it without a button keeps the
				// default button's index, and the using block disposes the form only after Result
				// has been read.
				return form.Result;
			}
		}

		public static void Show(DialogMessage message)
		{
			Ask(message);
		}

		public static void Show(string text)
		{
			MessageBox.Show(text);
		}

		public static void ShowError(string text)
		{
			ShowError(null, text);
		}

		public static void ShowError(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowWarning(string text)
		{
			ShowWarning(null, text);
		}

		public static void ShowWarning(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void ShowWarningNonModal(string text)
		{
			var form = new UserDialogForm(new DialogQuestion("Warning", text, new[] { DialogQuestion.OK }, DialogQuestion.OK));
			// The form is not modal and Show returns at once, so it cannot be disposed here; this
			// handler disposes it when the user closes it.
			form.FormClosed += (sender, e) => form.Dispose();
			form.Show();
		}

		public static void ShowInformation(string text)
		{
			ShowInformation(null, text);
		}

		public static void ShowInformation(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool Confirm(string text)
		{
			return Confirm(null, text);
		}

		public static bool Confirm(IWin32Window owner, string text)
		{
			// Only OK gives true; Cancel, or closing the box with Esc or the title bar, gives
			// false.
			return MessageBox.Show(owner, text, "Confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
		}
	}
}
