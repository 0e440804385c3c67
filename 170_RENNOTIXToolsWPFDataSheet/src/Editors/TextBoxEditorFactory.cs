/*
 * Edits string properties in a borderless TextBox bound through its Text property. Whether it is
 * editable follows the data item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class TextBoxEditorFactory : PropertyTypeEditorFactory<TextBox>
    {
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(string) }; } }
        public override string Name { get { return "TextBox"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = TextBox.TextProperty;
        }
        protected override void SetControlProperties()
        {
            Editor.BorderThickness = new System.Windows.Thickness(0);
        }
        protected override void ResolveValueBinding(DataItem dataItem)
        {
            // Applied per item before binding. This distinguishes it from the TextBlock factory,
            // which is always read-only.
            Editor.IsReadOnly = dataItem.IsReadOnly;
            base.ResolveValueBinding(dataItem);
        }
    }
}
