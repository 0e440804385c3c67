using System.Collections.ObjectModel;

namespace RENNOTIX.Tools.WPF.DataSheet.ViewModels
{
    /// <summary>
    /// Supplies the properties of an object as an observable collection.
    /// </summary>
    public interface IPropertyProvider
    {
        /// <summary>
        ///     Represents a property of the underlying object
        /// </summary>
        ObservableCollection<Property> Properties { get; }
    }
}
