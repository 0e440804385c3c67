/*
 * Singleton factory that supplies the inline NamePropertyEditor for string-typed properties and
 * offers no external or fly-out editing.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// Implements an IPropertyEditorFactory for entity names.
    /// </summary>
    public sealed class NamePropertyEditorFactory : Singleton<NamePropertyEditorFactory>, IPropertyEditorFactory
    {
        #region Constructors

        /// <summary>
        /// Private, so no code outside the class can construct it.
        /// </summary>
        private NamePropertyEditorFactory()
        {
        }

        #endregion

        public IEnumerable<Type> SupportedTypes
        {
            // Allocates a new array on each access; string is the only type listed.
            get { return new Type[] {typeof(string)}; }
        }

        public string Name
        {
            get { return "Name"; }
        }

        /// <summary>
        /// All three capability flags are false, matching the Invoke and CreateFlyOut members
        /// below, which throw.
        /// </summary>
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

        /// <summary>
        /// Throws on every call, in line with SupportsExternalPropertyEditor returning false.
        /// </summary>
        public void InvokeExternalPropertyEditor(IPropertyWrapper target)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            // Returns a new editor on each call, so editors share no state through the factory.
            return new NamePropertyEditor();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
