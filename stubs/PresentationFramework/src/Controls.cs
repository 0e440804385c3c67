// Stand in for WPF's elements, controls, styles, data views and their event arguments
// (PresentationFramework), which Mono does not ship. Without WPF none can be built or shown; the
// types are here so that the classes of an assembly that derive from them, keep them in fields or
// take them as arguments still load: MEF reads every type and method of the Animation Tool 2's
// view models' assembly (029) when it composes its view models.
namespace System.Windows
{
	public class FrameworkElement : DependencyObject
	{
	}

	public class Window
	{
	}

	public class Style
	{
	}

	public class DataTemplate
	{
	}

	public class SizeChangedEventArgs : EventArgs
	{
	}

	public class RoutedPropertyChangedEventArgs<T> : EventArgs
	{
	}
}

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
	}

	public class ContentControl : Control
	{
	}

	public class ItemsControl : Control
	{
	}

	public class TextBox : Control
	{
	}

	public class TreeView : ItemsControl
	{
	}

	public class TabControl : ItemsControl
	{
	}

	public class TabItem : ContentControl
	{
	}

	public class Border : FrameworkElement
	{
	}

	public class StackPanel : FrameworkElement
	{
	}

	public class Canvas : FrameworkElement
	{
	}

	public class Grid : FrameworkElement
	{
	}

	public class Image : FrameworkElement
	{
	}

	public class SelectionChangedEventArgs : EventArgs
	{
	}
}

namespace System.Windows.Shapes
{
	public class Rectangle : FrameworkElement
	{
	}
}

namespace System.Windows.Data
{
	public class CollectionViewSource
	{
	}

	public class FilterEventArgs : EventArgs
	{
	}

	public interface IMultiValueConverter
	{
	}

	/// <summary>
	/// The types a value converter converts between.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ValueConversionAttribute : Attribute
	{
		public ValueConversionAttribute(Type sourceType, Type targetType)
		{
			SourceType = sourceType;
			TargetType = targetType;
		}

		public Type SourceType { get; private set; }

		public Type TargetType { get; private set; }
	}
}
