/*
 * Supplies inline spinner editors for Vector2 and Vector3 properties under the name
 * "VectorSpinners". Only inline editing is offered: all three capability flags report false, and
 * the matching external and fly-out methods throw instead of opening anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public sealed class VectorSpinnersPropertyEditorFactory : IPropertyEditorFactory
    {
        #region IPropertyEditorFactory Members

        public IEnumerable<Type> SupportedTypes
        {
            // An iterator, so each enumeration yields exactly these two types in order, with no
            // list stored.
            get
            {
                yield return typeof(Vector2);
                yield return typeof(Vector3);
            }
        }

        public string Name
        {
            get { return "VectorSpinners"; }
        }
        
        /// <summary>
        /// Callers should check these flags before invoking the related methods below, which throw
        /// InvalidOperationException.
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

        public void InvokeExternalPropertyEditor(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property editor.");
        }

        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        /// <summary>
        /// Returns a fresh editor instance on each call, so no editor state is shared between uses.
        /// </summary>
        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new VectorSpinnersPropertyEditor();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }

        #endregion
    }
}
