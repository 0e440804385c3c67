/*
 * Registers NumericPropertyEditor with the property grid for six integer and floating-point types.
 * It offers only the inline editor. Its Supports* flags are all false, and the external and
 * fly-out entry points throw InvalidOperationException, so callers must check the flags before
 * using them.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using PropertyGrid = RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// Factory for NumericPropertyEditor.
    /// </summary>
    public sealed class NumericPropertyEditorFactory : PropertyGrid.IPropertyEditorFactory
    {
        #region IPropertyEditorFactory Members

        public IEnumerable<Type> SupportedTypes
        {
            // A new array is returned on each read, so callers cannot change what this factory
            // reports.
            get { return new Type[] {
                typeof(ushort), typeof(uint),
                typeof(short), typeof(int),
                typeof(float), typeof(double)
            }; }
        }

        public string Name
        {
            get { return "Numeric"; }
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

        public void InvokeExternalPropertyEditor(PropertyGrid.IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property editor.");
        }

        public void InvokeExternalPropertyViewer(PropertyGrid.IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        /// <summary>
        /// Each call returns a new editor, so every grid row gets its own instance and state.
        /// </summary>
        public PropertyGrid.IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new NumericPropertyEditor();
        }

        public PropertyGrid.IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }

        #endregion
    }
}
