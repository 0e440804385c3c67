/*
 * Supplies a placeholder property editor that shows nothing editable. The factory's only working
 * creation method returns a plain label that takes a target but never reads it and does nothing on
 * EndEdit. SupportedTypes yields no types, and the external editor, external viewer and fly-out
 * entry points throw InvalidOperationException, matching their false Supports flags, so callers
 * must check those flags before invoking them.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    sealed class EmptyPropertyEditorControl
        : Label, IPropertyEditorControl
    {
        public EmptyPropertyEditorControl()
        {
            // Gives the empty cell the standard control background.
            BackColor = SystemColors.Control;
        }

        public IPropertyWrapper Target
        {
            get;
            set;
        }

        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// The label holds no edited value, so there is nothing to commit.
        /// </summary>
        public void EndEdit()
        {
            // do nothing
        }
    }

    public sealed class EmptyPropertyEditorFactory
        : Tools.G2Utility.Singleton<EmptyPropertyEditorFactory>, IPropertyEditorFactory
    {
        /// <summary>
        /// Private, so code outside the class cannot construct the factory directly.
        /// </summary>
        private EmptyPropertyEditorFactory()
        {
        }

        public IEnumerable<Type> SupportedTypes
        {
            // Yields an empty sequence rather than null.
            get { yield break; }
        }

        public string Name
        {
            get { return "Empty"; }
        }

        public bool SupportsExternalPropertyEditor
        {
            get { return false; }
        }

        public bool SupportsExternalPropertyViewer
        {
            get { return false; }
        }

        public bool SupportsFlyOutPropertyEditor
        {
            get { return false; }
        }

        public void InvokeExternalPropertyEditor(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external editors");
        }

        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external viewers");
        }

        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new EmptyPropertyEditorControl();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support external fly-outs");
        }
    }
}
