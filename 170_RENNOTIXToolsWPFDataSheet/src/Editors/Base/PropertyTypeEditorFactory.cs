/*
 * Defines the editor-factory contract and a base class that builds an editor through hooks run in
 * a fixed order. CreateEditor makes a new control, lets the subclass pick the dependency property
 * to bind, adjusts the control, then binds that property to the data item's Value. Editor and
 * ValueProperty carry state between these hooks and are replaced on every call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors.Base
{
    public interface IPropertyTypeEditorFactory
    {
        IEnumerable<Type> SupportedTypes { get; }

        string Name { get; }

        FrameworkElement CreateEditor(DataItem dataItem);
    }

    public abstract class PropertyTypeEditorFactory<T> : IPropertyTypeEditorFactory
        where T : FrameworkElement, new()
    {
        /// <summary>
        /// A list of types that are supported in DataSheet as editor source or target
        /// </summary>
        public abstract IEnumerable<Type> SupportedTypes { get; }

        public abstract string Name { get; }

        protected T Editor { get; set; }
        protected DependencyProperty ValueProperty { get; set; }

        public virtual FrameworkElement CreateEditor(DataItem dataItem)
        {
            Editor = new T();
            // Must run before ResolveValueBinding, which binds to whatever ValueProperty holds at
            // that point.
            SetValueDependencyProperty();
            SetControlProperties();
            ResolveValueBinding(dataItem);
            return Editor;
        }
        protected abstract void SetValueDependencyProperty();

        protected virtual void SetControlProperties()
        {
        }

        protected virtual IValueConverter CreateValueConverter()
        {
            return null;
        }

        protected virtual void ResolveValueBinding(DataItem dataItem)
        {
            // Read-only items bind OneWay so edits never reach the item; validation surfaces
            // setter exceptions and IDataErrorInfo errors.
            Binding b = new Binding("Value")
            {
                Source = dataItem,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                Mode = dataItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                Converter = CreateValueConverter()
            };
            BindingOperations.SetBinding(Editor, ValueProperty, b);
        }


    }
}
