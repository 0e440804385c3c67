using System;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Callers should consult the Supports flags before invoking the matching Invoke or Create
    /// method, since a factory need not implement every kind of editor or viewer. SupportedTypes
    /// lists the property types a factory handles and Name identifies it. External editors may
    /// receive a wrapper targeting several entities at once, so they must handle multiple
    /// selection.
    /// </summary>
    public interface IPropertyEditorFactory
    {
        /// <summary>
        /// The full set of types supported by this factory.
        /// </summary>
        IEnumerable<Type> SupportedTypes { get; }

        /// <summary>
        /// A short name that identifies this factory.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True if the factory supports calling an external property editor.
        /// </summary>
        bool SupportsExternalPropertyEditor { get; }

        /// <summary>
        /// True if the factory supports calling an external property viewer.
        /// </summary>
        bool SupportsExternalPropertyViewer { get; }

        /// <summary>
        /// True if the factory supports building a flyout property editor.
        /// </summary>
        bool SupportsFlyOutPropertyEditor { get; }

        /// <summary>
        /// Invokes an external property editor, which is capable of editing one or more
        /// entities.
        /// </summary>
        void InvokeExternalPropertyEditor(IPropertyWrapper target);

        /// <summary>
        /// The external property viewer is comparable to the like-named method of IActiveEditor.
        /// </summary>
        void InvokeExternalPropertyViewer(IPropertyWrapper target);

        /// <summary>
        /// Creates an inline property editor.
        /// </summary>
        IPropertyEditorControl CreateInlinePropertyEditor();

        /// <summary>
        /// Creates a flyout property editor.
        /// </summary>
        IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor();
    }
}
