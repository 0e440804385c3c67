/*
 * Configures a UIntegerUpDown editor for ushort and uint properties. The minimum, maximum,
 * increment and default attributes are parsed as uint and applied only when valid. Read-only is
 * copied from the data item before the base binding.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Controls;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class UnsignedIntegerUpDownEditorFactory : PropertyTypeEditorFactory<UIntegerUpDown>
    {
        /// <summary>
        /// Both ushort and uint properties map to the uint-valued control.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(ushort), typeof(uint) }; } }
        public override string Name { get { return "Integer"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = UIntegerUpDown.ValueProperty;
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

            uint u;

            // uint.TryParse rejects negative text such as "-1", so a negative limit is ignored and
            // the control's registered range of 0 to 4294967295 stays in place.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MinimumAttributeName, out minimum) && uint.TryParse(minimum, out u))
            {
                Editor.Minimum = u;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.MaximumAttributeName, out maximum) && uint.TryParse(maximum, out u))
            {
                Editor.Maximum = u;
            }

            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.IncrementAttributeName, out increment) && uint.TryParse(increment, out u))
            {
                Editor.Increment = u;
            }

            // A null, empty or non-uint default leaves the editor's default untouched.
            defaultValue = dataItem.Property.GetAttributeValue(PropertyAttribute.DefaultAttributeName);

            if (!string.IsNullOrEmpty(defaultValue) && uint.TryParse(defaultValue, out u))
            {
                Editor.DefaultValue = u;
            }

            Editor.IsReadOnly = dataItem.IsReadOnly;

            base.ResolveValueBinding(dataItem);
        }
    }
}
