/*
 * Builds a modal form on the fly that shows one text box prefilled with the first target's editor
 * type. On OK the text is trimmed, parsed as a ResourceID and checked with
 * EntityTypeOverridePropertyWrapper.IsOverrideTypeValid, then set on each target entity inside one
 * CompositeCommandScope. Cancel or an invalid type leaves every entity unchanged.
 */
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;

namespace RENNOTIX.ToolsBase.Controls.PropertyEditors.EditTypes
{
    /// <summary>
    /// Asks for the editor type (an enum type resource) a numeric property is shown with, and sets
    /// it on every target entity in one command.
    /// </summary>
    public static class EditorTypeDialog
    {
        public static void Show(EntityPropertyWrapper propertyWrapper)
        {
            // Only the first target is read, so when the targets differ the others' types are not
            // shown.
            ResourceID current = propertyWrapper.FirstTargetEntity.GetPropertyEditorType(propertyWrapper.Name);

            // Disposing the form also disposes the controls added to it.
            using (var form = new Form())
            {
                form.Text = "Editor type of '" + propertyWrapper.Name + "'";
                form.ClientSize = new Size(460, 78);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                var label = new Label { Text = "Enum type" };
                label.SetBounds(12, 15, 70, 20);
                var typeTextBox = new TextBox { Text = current != null ? current.ToString() : "" };
                typeTextBox.SetBounds(88, 12, 360, 21);
                var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
                okButton.SetBounds(292, 44, 75, 25);
                var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                cancelButton.SetBounds(373, 44, 75, 25);
                form.Controls.AddRange(new Control[] { label, typeTextBox, okButton, cancelButton });
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                // Cancel, Escape or closing the window all return without changes.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string text = typeTextBox.Text.Trim();
                // Text that is not a valid ResourceID, including empty text, becomes null; whether
                // null is acceptable is left to IsOverrideTypeValid.
                ResourceID editorType = ResourceID.IsValidResourceID(text) ? new ResourceID(text) : null;
                if (!EntityTypeOverridePropertyWrapper.IsOverrideTypeValid(editorType))
                {
                    // The form is already closed here, so a wrong entry means opening the dialog
                    // again.
                    Dialog.ShowError("'" + text + "' is not a known type.");
                    return;
                }

                // Groups the per-entity commands into one named command. Commit runs only after
                // every entity has been set; if the loop throws, the scope is disposed without
                // Commit.
                using (var scope = new CompositeCommandScope("Set property editor type"))
                {
                    foreach (Entity entity in propertyWrapper.TargetEntities)
                    {
                        CoreEntityCommands.SetPropertyEditorType(entity, propertyWrapper.Name, editorType);
                    }
                    scope.Commit();
                }
            }
        }
    }
}
