/*
 * Registers a dependency property of type T on an owner type, binding two-way by default, and
 * wraps reads and writes on a UserControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Apps.ResourceAnalyzer.Utility
{
    public class PropertyRegister<T>
    {
        public string Label;
        public Type UsedType;
        public Type ParentType;

        public DependencyProperty Property;

        public PropertyRegister(string label, Type parentType)
        {
            Label = label;
            UsedType = typeof(T);
            ParentType = parentType;

            // WPF rejects a second registration of the same name on the same owner type, so create
            // each instance only once per label and owner.
            Property = DependencyProperty.Register(Label, UsedType, ParentType,
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        /// <summary>
        /// Use this constructor when T is a value type, since the other one passes null as the
        /// default.
        /// </summary>
        public PropertyRegister(string label, Type parentType, T defaultValue)
        {
            Label = label;
            UsedType = typeof(T);
            ParentType = parentType;

            Property = DependencyProperty.Register(Label, UsedType, ParentType,
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        public T GetValue(UserControl control)
        {
            return (T)control.GetValue(Property);
        }

        /// <summary>
        /// The value is not checked against T here; WPF validates it.
        /// </summary>
        public void SetValue(object obj, UserControl control)
        {
            control.SetValue(Property, obj);
        }
    }
}
