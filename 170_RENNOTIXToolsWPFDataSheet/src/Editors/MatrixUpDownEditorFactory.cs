/*
 * Configures a MatrixUpDown editor for Matrix43 properties. Only the increment, as the step, and
 * the decimal-place count are taken from attributes; minimum, maximum and default are not read.
 * Read-only comes from the data item before the base binding is resolved.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Base;
using RENNOTIX.Tools.WPF.DataSheet.Editors.Controls;
using RENNOTIX.Tools.WPF.DataSheet.ViewModels;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors
{
    public class MatrixUpDownEditorFactory : PropertyTypeEditorFactory<MatrixUpDown>
    {
        public override IEnumerable<Type> SupportedTypes { get { return new Type[] { typeof(Matrix43) }; } }
        public override string Name { get { return "Matrix"; } }

        protected override void SetValueDependencyProperty()
        {
            ValueProperty = MatrixUpDown.ValueProperty;
        }
        protected override void SetControlProperties()
        {
            Editor.BorderThickness = new System.Windows.Thickness(0);
        }
        protected override void ResolveValueBinding(DataItem dataItem)
        {
            var increment = string.Empty;

            float f;

            // The increment attribute maps to the control's Step and is parsed as float; missing
            // or invalid text keeps the current step.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.IncrementAttributeName, out increment) && float.TryParse(increment, out f))
            {
                Editor.Step = f;
            }

            string s;

            // Unlike the float editor, the count goes straight to DecimalPlaces rather than into a
            // format string. Unparseable text becomes 0.
            if (dataItem.Property.TryGetAttributeValue(PropertyAttribute.DecimalsAttributeName, out s))
            {
                uint n;
                if (!uint.TryParse(s, out n))
                {
                    n = 0;
                }
                Editor.DecimalPlaces = n;
            }

            Editor.IsReadOnly = dataItem.IsReadOnly;

            base.ResolveValueBinding(dataItem);
        }
    }
}
