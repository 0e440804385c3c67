// Stand in for WPF's visuals, Direct3D image and input event arguments (PresentationCore), which
// Mono does not ship. Without WPF none is ever made; the types are here so that the classes that
// keep them in fields or take them as arguments still load: MEF reads every type and method of the
// Animation Tool 2's view models' assembly (029) when it composes its view models.
namespace System.Windows
{
	public class RoutedEventArgs : EventArgs
	{
	}

	public class DragEventArgs : RoutedEventArgs
	{
	}
}

namespace System.Windows.Media
{
	public class Visual : DependencyObject
	{
	}
}

namespace System.Windows.Interop
{
	public class D3DImage
	{
	}
}

namespace System.Windows.Input
{
	public class KeyEventArgs : RoutedEventArgs
	{
	}

	public class MouseEventArgs : RoutedEventArgs
	{
	}

	public class MouseButtonEventArgs : MouseEventArgs
	{
	}

	public class MouseWheelEventArgs : MouseEventArgs
	{
	}

	public class CanExecuteRoutedEventArgs : RoutedEventArgs
	{
	}

	public class ExecutedRoutedEventArgs : RoutedEventArgs
	{
	}
}
