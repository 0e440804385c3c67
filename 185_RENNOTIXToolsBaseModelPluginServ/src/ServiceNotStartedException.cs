namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Thrown when the instance of a loaded plug-in service is asked for before the service was started.
	/// </summary>
	public class ServiceNotStartedException : ServiceException
	{
		public ServiceNotStartedException(string serviceName)
			: base(string.Format("The plug-in service '{0}' has not been started.", serviceName))
		{
		}
	}
}
