/*
 * Builds its editor through the factory's fly-out method and passes the editor's end-of-edit
 * signal on as EditEnded; its size limits follow the hosted editor control.
 */
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// Panel filled by the fly-out editor of its factory, as shown in the fly-out drop-down or a
    /// torn-off tool window. EditEnded tells that the editor has finished.
    /// </summary>
    internal sealed class FlyOutPropertyEditorPanel : PropertyEditorPanel
    {
        public event System.Action EditEnded;

        /// <summary>
        /// The setter ignores values, so the limit always follows the editor control, and is
        /// Size.Empty, meaning no limit, while no editor is set.
        /// </summary>
        public override Size MinimumSize
        {
            get { return EditorControl != null ? EditorControl.MinimumSize : Size.Empty; }
            set { }
        }

        public override Size MaximumSize
        {
            get { return EditorControl != null ? EditorControl.MaximumSize : Size.Empty; }
            set { }
        }

        public void EndEdit()
        {
            CommitEdit();
        }

        protected override IPropertyEditorControl CreatePropertyEditor()
        {
            return Factory.CreateFlyOutPropertyEditor();
        }

        /// <summary>
        /// Runs before the base Factory setter removes and disposes the old editor, so a discarded
        /// editor can't raise EditEnded here; the cast expects a fly-out editor.
        /// </summary>
        protected override void WhenPropertyEditorControlChanging()
        {
            ((IFlyOutPropertyEditorControl)PropertyEditor).EditEnded -= editor_EditEnded;
        }

        protected override void WhenPropertyEditorControlChanged()
        {
            ((IFlyOutPropertyEditorControl)PropertyEditor).EditEnded += editor_EditEnded;
            EditorControl.Dock = DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing Factory disposes the editor through the base setter, and clearing
                // Target unhooks ReadOnlyStateChanged from the wrapper.
                Factory = null;
                Target = null;
            }
            base.Dispose(disposing);
        }

        private void editor_EditEnded(IFlyOutPropertyEditorControl source)
        {
            if (EditEnded != null)
            {
                EditEnded();
            }
        }
    }
}
