namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Marker interface of plug-in services. Every service interface derives from it; the interface
	/// one level below it names the service (see <see cref="ServiceIdentifier"/>).
	/// </summary>
	public interface IPlugin
	{
	}
}
