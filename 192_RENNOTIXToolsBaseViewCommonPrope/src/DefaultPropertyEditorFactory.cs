/*
 * Provides the fallback inline property editor: SupportedTypes yields no types, so nothing maps to
 * it by type, and each inline cell it creates is a new DefaultPropertyEditor. Its three Supports
 * flags are false, and the external editor, external viewer and fly-out methods throw
 * InvalidOperationException, so callers must check those flags before invoking them.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// The fallback factory for properties no other factory claims: a text cell whose parsing and
    /// display come from the type's converter (DefaultPropertyEditor).
    /// </summary>
    public sealed class DefaultPropertyEditorFactory
        : Tools.G2Utility.Singleton<DefaultPropertyEditorFactory>, IPropertyEditorFactory
    {
        /// <summary>
        /// Private, so no code outside the class can construct one; the instance comes through the
        /// Singleton base.
        /// </summary>
        private DefaultPropertyEditorFactory()
        {
        }

        public IEnumerable<Type> SupportedTypes
        {
            // Used as the fallback, not picked by type.
            get { yield break; }
        }

        public string Name
        {
            get { return "Default"; }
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

        /// <summary>
        /// Returns a fresh editor on every call, so no two cells share editor state.
        /// </summary>
        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new DefaultPropertyEditor();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support external fly-outs");
        }
    }
}
