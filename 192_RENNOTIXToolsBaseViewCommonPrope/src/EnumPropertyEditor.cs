/*
 * Creates inline combo-style editors for enum-typed entity properties. CreateInlinePropertyEditor
 * returns an EnumPropertyEditor. Its CreateItems resolves the target's data type ID to an EnumType
 * through TypeInfoManager and pairs each enum item with its display name. The factory reports no
 * supported CLR types. It reports no external editor, external viewer or fly-out support, and
 * those entry points throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// Lists the items of the target's EnumType under their display names; the rest of the list
    /// behaviour comes from ChoosablePropertyEditor.
    /// </summary>
    sealed class EnumPropertyEditor
        : ChoosablePropertyEditor
    {
        public EnumPropertyEditor() { }

        protected override List<ComboItem> CreateItems()
        {
            // Requires the target to be an EntityPropertyWrapper whose data type resolves to an
            // EnumType; otherwise a cast throws InvalidCastException.
            EnumType type = (EnumType)TypeInfoManager.GetDynamicType(((EntityPropertyWrapper)Target).PropertyInfo.DataTypeID);
            // Pairs by position: items [A, B] with display names ["Alpha", "Beta"] give
            // ComboItem(A, "Alpha") and ComboItem(B, "Beta"). ItemDisplayNames needs at least as
            // many entries as Items, or the index lookup throws.
            return type.Items.Select((item, i) => new ComboItem(item, type.ItemDisplayNames[i])).ToList();
        }
    }

    public sealed class EnumPropertyEditorFactory
        : Tools.G2Utility.Singleton<EnumPropertyEditorFactory>, IPropertyEditorFactory
    {
        private EnumPropertyEditorFactory()
        {
        }

        public IEnumerable<Type> SupportedTypes
        {
            // Returns an empty array.
            get { return Type.EmptyTypes; }
        }

        public string Name
        {
            get { return "Enum"; }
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
            throw new InvalidOperationException("This factory does not support external property editor.");
        }

        public void InvokeExternalPropertyViewer(IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        public IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new EnumPropertyEditor();
        }

        public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }
    }
}
