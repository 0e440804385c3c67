/*
 * Configures a SingleUpDown editor for float properties from the property's string attributes.
 * Minimum, maximum, increment, decimal places and default are each applied only when present and
 * parseable. The read-only flag is copied from the data item before the base binding is resolved.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class FloatUpDownEditorFactory : PropertyTypeEditorFactory<SingleUpDown>
    {
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(float) }; } }
        public override string Name { get { return "SingleUpDown"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = SingleUpDown.ValueProperty;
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

            float f;

            // Each limit is parsed with float.TryParse in the current culture. A missing attribute
            // or a parse failure keeps the editor's current value.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MinimumAttributeName, out minimum) && float.TryParse(minimum, out f))
            {
                Editor.Minimum = f;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MaximumAttributeName, out maximum) && float.TryParse(maximum, out f))
            {
                Editor.Maximum = f;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.IncrementAttributeName, out increment) && float.TryParse(increment, out f))
            {
                Editor.Increment = f;
            }

            string s;

            // Uses the same scheme as the double editor but with 7 places. n = 2 gives
            // "0.00#####", n of 7 or more gives seven zeros, and text that isn't a uint gives n =
            // 0, so all places are optional.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.DecimalsAttributeName, out s))
            {
                uint n;
                if (!uint.TryParse(s, out n))
                {
                    n = 0;
                }
                var builder = new System.Text.StringBuilder("0.");
                for(int i = 0; i < 7; i++)
                {
                    if (i < n)
                    {
                        builder.Append("0");
                    }
                    else
                    {
                        builder.Append('#');
                    }
                }
                Editor.FormatString = builder.ToString();
            }

            // Null, empty or non-float defaults are ignored rather than reported.
            defaultValue = dataItem.Property.GetAttributeValue(PropertyAttribute.DefaultAttributeName);

            if (!string.IsNullOrEmpty(defaultValue) && float.TryParse(defaultValue, out f))
            {
                Editor.DefaultValue = f;
            }

            Editor.IsReadOnly = dataItem.IsReadOnly;

            base.ResolveValueBinding(dataItem);
        }
    }
}
