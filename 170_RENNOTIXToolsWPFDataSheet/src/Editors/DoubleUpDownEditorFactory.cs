/*
 * Configures a DoubleUpDown editor for double properties from the property's string attributes.
 * Minimum, maximum, increment, decimal places and default are each applied only when present and
 * parseable. The read-only flag is copied from the data item, and the base binding is resolved
 * after all of this.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class DoubleUpDownEditorFactory : PropertyTypeEditorFactory<DoubleUpDown>
    {
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(double) }; } }
        public override string Name { get { return "DoubleUpDown"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = DoubleUpDown.ValueProperty;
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

            double d;

            // Attribute values are strings, and double.TryParse reads them in the current culture.
            // A missing or unparseable attribute leaves the editor's existing setting unchanged.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MinimumAttributeName, out minimum) && double.TryParse(minimum, out d))
            {
                Editor.Minimum = d;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MaximumAttributeName, out maximum) && double.TryParse(maximum, out d))
            {
                Editor.Maximum = d;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.IncrementAttributeName, out increment) && double.TryParse(increment, out d))
            {
                Editor.Increment = d;
            }

            string s;

            // Builds a 15-place format string in which the first n places are required zeros and
            // the rest are optional '#'. For example, n = 2 gives "0.00#############", and n of 15
            // or more gives fifteen zeros. An unparseable value counts as 0, which makes every
            // place optional.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.DecimalsAttributeName, out s))
            {
                uint n;
                if (!uint.TryParse(s, out n))
                {
                    n = 0;
                }
                var builder = new System.Text.StringBuilder("0.");
                for(int i = 0; i < 15; i++)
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

            // The default has no presence check; a null, empty or non-double value is skipped.
            defaultValue = dataItem.Property.GetAttributeValue(PropertyAttribute.DefaultAttributeName);

            if (!string.IsNullOrEmpty(defaultValue) && double.TryParse(defaultValue, out d))
            {
                Editor.DefaultValue = d;
            }

            Editor.IsReadOnly = dataItem.IsReadOnly;

            base.ResolveValueBinding(dataItem);
        }
    }
}
