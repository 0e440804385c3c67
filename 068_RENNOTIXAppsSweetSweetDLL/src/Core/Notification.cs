/*
 * Static WinForms helpers that format a message with string.Format and show it in a modal
 * MessageBox owned by the application's first open form. The question methods reduce the dialog
 * result to a bool, and the informational ones return nothing. Captions come from the two
 * constants unless a title is passed in.
 */
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public static class Notification
    {
        private const string ERROR_CAPTION = "Error";
        private const string DEFAULT_CAPTION = "Sweet";

        /// <summary>
        /// Null when no form is open, and MessageBox.Show then shows the box without an owner.
        /// </summary>
        public static IWin32Window ApplicationWindow => Application.OpenForms.OfType<Form>().FirstOrDefault();

        public static void Inform(string format, params object[] args)
        {
            // The message goes through string.Format even when args is empty, so literal braces in
            // it must be written as {{ or }}.
            var message = string.Format(format, args);

            ShowInformation(message);
        }

        public static void ShowError(string format, params object[] args)
        {
            var message = string.Format(format, args);

            ShowErrorMessage(message);
        }

        public static bool AskWithTitle(string title, string format, params object[] args)
        {
            var message = string.Format(format, args);

            var result = PromptYesNo(message, title);

            return result == DialogResult.Yes;
        }

        public static bool Ask(string format, params object[] args)
        {
            return AskWithTitle(DEFAULT_CAPTION, format, args);
        }

        /// <summary>
        /// Same as AskWithTitle but with a warning icon instead of the question icon.
        /// </summary>
        public static bool AskWarning(string title, string format, params object[] args)
        {
            var message = string.Format(format, args);
            var result = PromptYesNo(message, title, MessageBoxIcon.Warning);
            return result == DialogResult.Yes;
        }

        public static bool GetConfirmationWithTitle(string title, string format, params object[] args)
        {
            var message = string.Format(format, args);

            var result = PromptOkCancel(message, title);

            return result == DialogResult.OK;
        }

        public static bool GetConfirmation(string format, params object[] args)
        {
            return GetConfirmationWithTitle(DEFAULT_CAPTION, format, args);
        }

        private static void ShowInformation(string message)
        {
            MessageBox.Show(ApplicationWindow, message, DEFAULT_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static void ShowErrorMessage(string message)
        {
            MessageBox.Show(ApplicationWindow, message, ERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static DialogResult PromptYesNo(string message, string caption, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            // Button2 makes No the default, so pressing Enter declines.
            return MessageBox.Show(ApplicationWindow, message, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button2);
        }

        private static DialogResult PromptOkCancel(string message, string caption)
        {
            // Cancel is the default button, so Enter returns false.
            return MessageBox.Show(ApplicationWindow, message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
        }
    }
}
