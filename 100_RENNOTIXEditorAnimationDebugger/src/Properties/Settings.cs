namespace RENNOTIX.Editor.AnimationDebugger.Properties
{
	/// <summary>
	/// User settings of the debugger window, saved when it closes.
	/// </summary>
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}
	}
}
