// Stands in for System.Windows.Data.IValueConverter of WPF (PresentationFramework), which Mono
// does not ship.
using System.Globalization;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Data
{
	/// <summary>
	/// Converts a bound value to the target's type and back.
	/// </summary>
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}
}
