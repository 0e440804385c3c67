using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Provides methods to interact with a service manager.
	/// </summary>
	public interface IServiceManager
	{
		/// <summary>
		/// Retrieves the descriptor for a given service.
		/// </summary>
		/// <param name="name">A string specifying the name of the plug-in.</param>
		/// <returns>An instance of <see cref="PluginServiceDescriptor"/> for the specified plug-in.</returns>
		PluginServiceDescriptor GetDescriptorForService(string name);

		/// <summary>
		/// Indicates whether or not a service is loaded.
		/// </summary>
		/// <param name="name">A string specifying the name of the plug-in.</param>
		/// <returns><b>true</b> if the service has been loaded, <b>false</b> otherwise.</returns>
		bool IsServiceLoaded(string name);

		/// <summary>
		/// Indicates whether or not a service is running.
		/// </summary>
		/// <param name="name">A string specifying the name of the plug-in.</param>
		/// <returns><b>true</b> if the service has been started, <b>false</b> otherwise.</returns>
		bool IsServiceRunning(string name);

		/// <summary>
		/// Retrieves the instance of a service for a given type and name.
		/// </summary>
		/// <typeparam name="T">The service to retrieve.</typeparam>
		/// <param name="name">A string specifying the name of the plug-in.</param>
		/// <returns>An instance of type T, corresponding to the instance of the plug-in service.</returns>
		T GetNamedServiceInstance<T>(string name);

		/// <summary>
		/// Retrieves the instance of a service for a given type with an automatic name.
		/// </summary>
		/// <remarks>
		/// The name will be derived from the name of the class.
		/// </remarks>
		/// <typeparam name="T">The service to retrieve.</typeparam>
		/// <returns>An instance of type T, corresponding to the instance of the plug-in service.</returns>
		T GetServiceInstance<T>() where T : IPlugin;

		/// <summary>
		/// Yields the services that this service manager knows about.
		/// </summary>
		IEnumerable<PluginServiceDescriptor> LoadedServices { get; }
	}
}
