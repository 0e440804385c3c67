// Stands in for System.Windows.Application of WPF (PresentationFramework), which Mono does not
// ship, with the window state and theme attribute that an application's assemblies name. Without
// WPF no application runs, so it is never activated, deactivated or ended; the type is here so that
// the view models that follow the application's focus and exit still load and start.
namespace System.Windows
{
	/// <summary>
	/// The application of this process: the last one made.
	/// </summary>
	public class Application
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; private set; }

		public event EventHandler Activated;

		public event EventHandler Deactivated;

		public event ExitEventHandler Exit;
	}

	public delegate void ExitEventHandler(object sender, ExitEventArgs e);

	public class ExitEventArgs : EventArgs
	{
		public int ApplicationExitCode { get; set; }
	}

	/// <summary>
	/// Whether a window is normal, minimized or maximized.
	/// </summary>
	public enum WindowState
	{
		Normal,
		Minimized,
		Maximized
	}

	/// <summary>
	/// Where an assembly's theme and generic resource dictionaries lie.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ThemeInfoAttribute : Attribute
	{
		public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
		{
			ThemeDictionaryLocation = themeDictionaryLocation;
			GenericDictionaryLocation = genericDictionaryLocation;
		}

		public ResourceDictionaryLocation ThemeDictionaryLocation { get; private set; }

		public ResourceDictionaryLocation GenericDictionaryLocation { get; private set; }
	}

	public enum ResourceDictionaryLocation
	{
		None,
		SourceAssembly,
		ExternalAssembly
	}
}
