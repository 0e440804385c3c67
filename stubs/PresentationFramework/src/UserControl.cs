// Stands in for System.Windows.Controls.UserControl of WPF (PresentationFramework), which Mono
// does not ship. Without WPF no such control can be built or shown; the type is here so that
// classes naming WPF views (e.g. as fields or type arguments) still load.
namespace System.Windows.Controls
{
	/// <summary>
	/// A WPF control made of other controls.
	/// </summary>
	public class UserControl
	{
	}
}
