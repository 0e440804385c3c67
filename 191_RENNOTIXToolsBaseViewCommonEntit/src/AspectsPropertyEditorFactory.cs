using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// A factory creating property editors for the Aspects property.
    /// </summary>
    public sealed class AspectsPropertyEditorFactory : Singleton<AspectsPropertyEditorFactory>, IPropertyEditorFactory
    {
        /// <summary>
        /// See <see cref="IPropertyEditorFactory.SupportedTypes"/>
        /// </summary>
        public IEnumerable<Type> SupportedTypes
        {
            // This factory is selected by Name rather than by value type, so asking for its types
            // throws.
            get { throw new InvalidOperationException("SupportedTypes must not be accessed on this factory"); }
        }

        /// <summary>
        /// See <see cref="IPropertyEditorFactory.Name"/>
        /// </summary>
        public string Name
        {
            get { return "Aspects"; }
        }

        /// <summary>
        /// <c>True</c>, since this factory does support an external property editor.
        /// </summary>
        public bool SupportsExternalPropertyEditor
        {
            // Only the inline editor and the external dialog are provided; the viewer and flyout
            // members throw.
            get { return true; }
        }

        /// <summary>
        /// <c>False</c>, since this factory does not support an external property viewer.
        /// </summary>
        public bool SupportsExternalPropertyViewer
        {
            get { return false; }
        }

        /// <summary>
        /// <c>False</c>, since this factory does not support a flyout property editor.
        /// </summary>
        public bool SupportsFlyOutPropertyEditor
        {
            get { return false; }
        }

        /// <summary>
        /// See <see cref="IPropertyEditorFactory.InvokeExternalPropertyEditor"/>
        /// </summary>
        public void InvokeExternalPropertyEditor(IPropertyWrapper target)
        {
            // The cast further down relies on this; any other wrapper type throws
            // InvalidCastException there in release builds.
            G2Debug.Assert(target is RENNOTIX.ToolsBase.Model.EntityPropertyGrid.EntityAspectsPropertyWrapper);

            // The list is built from the first selected entity only, yet the dialog result
            // replaces the aspects on every selected entity.
            IList<ResourceID> typeList = AspectUtil.GetTypeList(target.FirstTargetEntity.TypeResource, false);

            // Remove the entity level.
            typeList.RemoveAt(0);

            // Index 0 has already been removed, so the dialog sees only the aspects and never the
            // entity level.
            using (EntityTypeListView view = new EntityTypeListView(typeList))
            {
                // Nothing is changed if the dialog is cancelled.
                if (view.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ((RENNOTIX.ToolsBase.Model.EntityPropertyGrid.EntityAspectsPropertyWrapper)target).ReplaceAspectTypes(target.TargetEntities, view.TypeList);
                }
            }
        }

        /// <summary>
        /// See <see cref="IPropertyEditorFactory.InvokeExternalPropertyViewer"/>
        /// </summary>
        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new InvalidOperationException("Factory does not support external property viewer.");
        }

        /// <summary>
        /// See <see cref="IPropertyEditorFactory.CreateInlinePropertyEditor"/>
        /// </summary>
        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new AspectsPropertyEditor();
        }

        /// <summary>
        /// See <see cref="IPropertyEditorFactory.CreateFlyOutPropertyEditor"/>
        /// </summary>
        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Ensure a single instance of this type.
        /// </summary>
        private AspectsPropertyEditorFactory()
        {
        }
    }
}
