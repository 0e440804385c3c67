/*
 * A text box that, while the Ctrl+Enter-for-newline preference is on, answers a plain Return key
 * press by sending a Tab keystroke instead of handling Return itself.
 */
using System.Security.Permissions;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView
{
    public class CustomizedTextBox : TextBox
    {
        [SecurityPermission(SecurityAction.LinkDemand,Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            // Comparing keyData to Keys.Return only matches Return with no modifier, so
            // Ctrl+Return fails this test and falls through to the base handling; returning true
            // marks the Return as handled.
            if (Core.Settings.UserPrefCtrlEnterForNewline && m.Msg == 0x100 && keyData == Keys.Return)
            {
                SendKeys.Send("\t");
                return true;
            }
            return base.ProcessCmdKey(ref m, keyData);
        }
    }
}
