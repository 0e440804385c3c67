/*
 * Supplies a combo box editor whose items are the property's enum value list. A default attribute,
 * when present, preselects its text before the base binding is resolved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class EnumComboBoxEditorFactory : ComboBoxEditorFactory
    {
        /// <summary>
        /// Lists no supported types, unlike the other factories here.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes { get { return Type.EmptyTypes; } }
        public override string Name { get { return "Enum"; } }

        protected override IEnumerable CreateItemsSource(DataItem dataItem)
        {
            return dataItem.Property.EnumValues;
        }
        protected override void ResolveValueBinding(DataItem dataItem)
        {
            var defaultValue = dataItem.Property.GetAttributeValue(PropertyAttribute.DefaultAttributeName);
            if (!string.IsNullOrEmpty(defaultValue))
            {
                // The raw attribute string becomes the selection, so it only matches an item that
                // equals that string.
                Editor.SelectedItem = defaultValue;
            }
            base.ResolveValueBinding(dataItem);
        }
    }
}
