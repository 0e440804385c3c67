/*
 * Configures an int-valued IntegerUpDown editor for short and int properties. The minimum,
 * maximum, increment and default attributes are parsed as int and applied only when they parse.
 * Read-only comes from the data item, and there is no decimals handling.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class IntegerUpDownEditorFactory : PropertyTypeEditorFactory<IntegerUpDown>
    {
        /// <summary>
        /// Both short and int properties map to this one int-valued editor.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(short), typeof(int) }; } }
        public override string Name { get { return "Integer"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = IntegerUpDown.ValueProperty;
        }
        protected override void SetControlProperties()
        {
            Editor.BorderThickness = new System.Windows.Thickness(0);
        }
        protected override void ResolveValueBinding(DataItem dataItem)
        {
            var minimum = string.Empty;
            var maximum = string.Empty;
            var increment = string.Empty;
            var defaultValue = string.Empty;

            int i;

            // int.TryParse rejects fractional text such as "1.5", so such an attribute is ignored
            // and the editor keeps its current limit.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MinimumAttributeName, out minimum) && int.TryParse(minimum, out i))
            {
                Editor.Minimum = i;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MaximumAttributeName, out maximum) && int.TryParse(maximum, out i))
            {
                Editor.Maximum = i;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.IncrementAttributeName, out increment) && int.TryParse(increment, out i))
            {
                Editor.Increment = i;
            }

            // GetAttributeValue may yield null or empty, both of which skip the default.
            defaultValue = dataItem.Property.GetAttributeValue(PropertyAttribute.DefaultAttributeName);

            if (!string.IsNullOrEmpty(defaultValue) && int.TryParse(defaultValue, out i))
            {
                Editor.DefaultValue = i;
            }

            // Set after the limits and before the base call, so it reflects the item's current
            // read-only state.
            Editor.IsReadOnly = dataItem.IsReadOnly;

            base.ResolveValueBinding(dataItem);
        }
    }
}
