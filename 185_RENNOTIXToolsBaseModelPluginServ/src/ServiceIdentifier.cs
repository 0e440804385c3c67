using System;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Contains services for working with plug-in service identifiers.
	/// </summary>
	public static class ServiceIdentifier
	{
		private const string INTERFACE_DETERMINATION_FAILED =
			"Could not determine the IPluginService interface implemented by '{0}'. ";
		
		private const string USE_EXPLICIT_ATTRIBUTE_MULTIPLE =
			"Possible candidates are '{1}'. Use multiple '[PluginService(typeof(IInterface)]' " +
			"attributes to explicitly say which interfaces your plugin implements if " +
			"it does so with more than one interface.";
		
		private const string USE_EXPLICIT_ATTRIBUTE_SINGLE =
			"Have your plugin implement IPluginService directly or use '[PluginService(Identifier=\"<service name>\")]' " +
			"for plugins that don't implement a specific IPluginService-derived interface.";

		/// <summary>
		/// Determines and returns the identifier for the specified plug-in interface.
		/// </summary>
		/// <typeparam name="TServiceInterface">An interface derived from <see cref="IPlugin"/>; used to determine the plug-in identifier.</typeparam>
		/// <returns>A <see cref="String"/> value describing a unique plug-in interface.</returns>
		public static string Of<TServiceInterface>() where TServiceInterface : IPlugin
		{
			return OfKnownInterface(typeof(TServiceInterface));
		}

		/// <summary>
		/// Determines the identifier for the specified plug-in interface type.
		/// </summary>
		/// <param name="serviceInterfaceType">A <see cref="Type"/> that is assignable to <see cref="IPlugin"/> used to determine the service identifier.</param>
		/// <returns>A non-null <see cref="Result{T}"/> containing a service identifier if one was determined.</returns>
		internal static Result<string> Of(Type serviceInterfaceType)
		{
			Type pluginServiceType = typeof(IPlugin);
			// Only interfaces are inspected; the type's own base classes play no part in the
			// identifier.
			Type[] implementedInterfaces = serviceInterfaceType.GetInterfaces();
			// Candidates are interfaces that themselves derive from IPlugin, i.e. one level below
			// IPlugin in the hierarchy.
			var candidates = implementedInterfaces
				.Where(i => i.GetInterfaces().Contains(pluginServiceType))
				.ToList();

			// No candidate: the type may still implement IPlugin directly, which is checked next.
			if (candidates.Count < 1)
			{
				if (!implementedInterfaces.Contains(pluginServiceType))
				{
					// The top-level interface doesn't inherit from IPluginService, so it's an error. 
					return Result.Failure(
						INTERFACE_DETERMINATION_FAILED + USE_EXPLICIT_ATTRIBUTE_SINGLE,
						serviceInterfaceType);
				}
				
				// The interface is an IPluginService itself, for auto-hooking.
				return Result.Success(ServiceIdentifier.OfKnownInterface(serviceInterfaceType));
			}
			else if (candidates.Count > 1)
			{
				// For multiple candidates, we need an explicit attribute to say which: 
				return Result.Failure(
					INTERFACE_DETERMINATION_FAILED + USE_EXPLICIT_ATTRIBUTE_MULTIPLE,
					serviceInterfaceType.ToString(), string.Join(", ", candidates));
			}
			
			// For one candidate, use it:
			return Result.Success(ServiceIdentifier.OfKnownInterface(candidates.Single()));
		}

		/// <summary>
		/// Determines the identifier for the specified plug-in interface type under to the assumption that the
		/// specified type identifies a plug-in service.
		/// </summary>
		/// <param name="serviceInterfaceType">A <see cref="Type"/> that is assignable to <see cref="IPlugin"/>.</param>
		/// <returns>A <see cref="String"/> value identifying the plug-in service.</returns>
		internal static string OfKnownInterface(Type serviceInterfaceType)
		{
			// Full name includes the namespace, e.g. "A.B.IFoo", which keeps identifiers distinct
			// across namespaces.
			return serviceInterfaceType.FullName;
		}
	}
}
