using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// Panel holding the property editor a factory creates for one property wrapper. Setting the
    /// Factory replaces the editor; setting the Target hands the wrapper to the editor.
    /// </summary>
    internal abstract class PropertyEditorPanel : UserControl
    {
        private IPropertyEditorFactory factory;
        private EntityPropertyWrapper target;

        public IPropertyEditorFactory Factory
        {
            get { return factory; }
            set
            {
                if (value == factory)
                {
                    return;
                }
                if (PropertyEditor != null)
                {
                    WhenPropertyEditorControlChanging();
                    Controls.Remove(EditorControl);
                    PropertyEditor.Target = null;
                    PropertyEditor.Dispose();
                    PropertyEditor = null;
                    EditorControl = null;
                }
                factory = value;
                if (factory != null)
                {
                    PropertyEditor = CreatePropertyEditor();
                    EditorControl = PropertyEditor.Control;
                    Controls.Add(EditorControl);
                    if (target != null)
                    {
                        PropertyEditor.Target = target;
                    }
                    WhenPropertyEditorControlChanged();
                }
            }
        }

        public EntityPropertyWrapper Target
        {
            get { return target; }
            set
            {
                if (target != null)
                {
                    target.ReadOnlyStateChanged -= target_ReadOnlyStateChanged;
                }
                target = value;
                if (PropertyEditor != null)
                {
                    PropertyEditor.Target = target;
                }
                if (target != null)
                {
                    target.ReadOnlyStateChanged += target_ReadOnlyStateChanged;
                }
                WhenTargetChanged();
            }
        }

        public IPropertyEditorControl PropertyEditor { get; private set; }

        public Control EditorControl { get; private set; }

        /// <summary>
        /// The grid row the panel edits; null while pooled.
        /// </summary>
        public ValueEditorControl.TreeNode TreeNode { get; set; }

        /// <summary>
        /// Writes the pending edit to the target.
        /// </summary>
        public void CommitEdit()
        {
            if (PropertyEditor != null)
            {
                PropertyEditor.EndEdit();
            }
        }

        /// <summary>
        /// Drops the pending edit: the editor is filled from the target again.
        /// </summary>
        public void CancelEdit()
        {
            if (PropertyEditor != null)
            {
                PropertyEditor.Target = null;
                PropertyEditor.Target = target;
            }
        }

        protected abstract IPropertyEditorControl CreatePropertyEditor();

        protected ValueEditorControl FindParentGrid()
        {
            return TreeNode != null ? TreeNode.Owner : null;
        }

        /// <summary>
        /// The editor is handed the target again so it shows the new read-only state.
        /// </summary>
        protected virtual void target_ReadOnlyStateChanged(EntityPropertyWrapper source)
        {
            if (PropertyEditor != null)
            {
                PropertyEditor.Target = source;
            }
        }

        protected virtual void WhenTargetChanged()
        {
        }

        protected virtual void WhenPropertyEditorControlChanging()
        {
        }

        protected virtual void WhenPropertyEditorControlChanged()
        {
        }
    }
}
