using System.Collections;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors.Base
{
    /// <summary>
    /// Base class for editor factories that use combo boxes as their value editors
    /// </summary>
    public abstract class ComboBoxEditorFactory : PropertyTypeEditorFactory<ComboBox>
    {

        /// <summary>
        /// Method for creating the proper item collection for the ComboBox dependent on the underlying DataItem
        /// </summary>
        /// <param name="dataItem">the underlying DataItem</param>
        /// <returns>the items source</returns>
        protected abstract IEnumerable CreateItemsSource(DataItem dataItem);

        /// <summary>
        /// The <see cref="ComboBox"/> value dependency property is <see cref="Selector.SelectedItemProperty"/>
        /// </summary>
        protected override void SetValueDependencyProperty()
        {
            // The combo box edits its value through SelectedItem.
            ValueProperty = Selector.SelectedItemProperty;
        }

        /// <summary>
        /// Set combo box <see cref="Control.BorderThickness"/> to 0
        /// </summary>
        protected override void SetControlProperties()
        {
            Editor.BorderThickness = new System.Windows.Thickness(0);
        }

        /// <summary>
        /// Resolves binding, delegating <see cref="ItemsControl.ItemsSource"/> to <see cref="CreateItemsSource(DataItem)"/>
        /// </summary>
        /// <param name="dataItem"></param>
        protected override void ResolveValueBinding(DataItem dataItem)
        {
            // The items source must be set before the base binds SelectedItem, so the bound value
            // can be matched against the items.
            Editor.ItemsSource = CreateItemsSource(dataItem);
            // A read-only item disables the whole combo box, and the base binding is also made
            // OneWay.
            Editor.IsEnabled = !dataItem.IsReadOnly;
            base.ResolveValueBinding(dataItem);
        }
    }
}
