namespace RENNOTIX.Editor.View.SequenceEditor
{
    using System.Drawing;
    using System.Windows.Forms;

    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.SequenceEditorControl;

    /// <summary>
    ///   Dialog asking for the name of a new track group, which is then added at the top of the
    ///   sequence.
    /// </summary>
    internal sealed class AddGroupForm : Form
    {
        private readonly TextBox nameTextBox;

        private AddGroupForm()
        {
            Text = "Create new Track Group";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 80);

            var nameLabel = new Label { Text = "Group name:", Location = new Point(10, 14), AutoSize = true };
            nameTextBox = new TextBox { Location = new Point(90, 10), Width = 200 };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(134, 46) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 46) };
            Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        ///   Asks for a name and creates an empty named track group in the sequence. An empty name
        ///   keeps the group's generated name; cancelling creates nothing.
        /// </summary>
        public static void ShowDialog(ISequence sequence, SequenceEditorControl editor)
        {
            using (var form = new AddGroupForm())
            {
                if (form.ShowDialog(editor) != DialogResult.OK)
                {
                    return;
                }

                string name = form.nameTextBox.Text.Trim();
                using (var scope = new CompositeCommandScope("Sequence editor: Create track group"))
                {
                    ISequenceNode group = sequence.CreateTrackGroup(null, null);
                    if (group == null)
                    {
                        return;
                    }

                    if (name.Length > 0 && group.CanRename && group.CheckNewName(name))
                    {
                        group.Rename(name);
                    }
                    scope.Commit();
                }
            }
            editor.Invalidate();
        }
    }
}
