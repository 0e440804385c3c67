using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Handles the dynamic loading, unloading, and starting and stopping of plugin services.
	/// </summary>
	public class ServiceManager : IServiceManager
	{
		private const string LOADING_PLUGIN_FAILED = "Could not load Plugin '{0}': {1}";

		/// <summary>
		/// Represents the method that will handle the event <see cref="UserWarning"/>.
		/// </summary>
		public delegate void UserWarningDelegate(string title, string message);

		// Fires when there's a reportable event that should also be reported externally.
		public event UserWarningDelegate UserWarning
		{
			add
			{
				UserWarningDelegate initialValue;
				UserWarningDelegate desiredValue;
				do
				{
					// Lock-free subscribe: retry until no other thread has changed the delegate
					// between the read and the swap.
					initialValue = this.UserWarningInternal;
					desiredValue = (UserWarningDelegate)Delegate.Combine(initialValue, value);
				}
				while (Interlocked.CompareExchange(ref this.UserWarningInternal, desiredValue, initialValue) != initialValue);
			}

			remove
			{
				UserWarningDelegate initialValue;
				UserWarningDelegate desiredValue;

				do
				{
					// Same compare-and-swap loop as add, so concurrent removes never lose another
					// subscription.
					initialValue = this.UserWarningInternal;
					desiredValue = (UserWarningDelegate)Delegate.Remove(initialValue, value);
				}
				while (Interlocked.CompareExchange(ref this.UserWarningInternal, desiredValue, initialValue) != initialValue);
			}
		}	

		// The following is used (only) for hooking various internal services.
		private readonly SortedDictionary<string, PluginServiceDescriptor> loadedServices = 
			new SortedDictionary<string, PluginServiceDescriptor>();

		// Guards access to loadedServices; we're never going to hand out locks
		// so this can be any object.
		private readonly object loadedServicesLock = new object();
		
		private UserWarningDelegate UserWarningInternal;

		// Gets the current instance of the service manager.
		private static ServiceManager instance;

		/// <summary>
		/// Initializes a new instance of <see cref="ServiceManager"/>.
		/// </summary>
		public ServiceManager()
		{
			// The most recently constructed manager becomes the static Instance.
			instance = this;
		}

		/// <summary>
		/// Gets the instance of the current service manager.
		/// </summary>
		public static IServiceManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Loads any plugin services from the specified path.
		/// </summary>
		/// <param name="path">The base path from which to find plug-ins.</param>
		/// <param name="pattern">A pattern that will be used to pick out files.</param>
		public void LoadServicesInFolder(string path, string pattern)
		{
			// Searches subfolders too; a missing path throws from Directory.GetFiles before
			// anything is added.
			var files = System.IO.Directory.GetFiles(path, pattern, System.IO.SearchOption.AllDirectories);
			// All files are loaded before any are added, so one failing file throws and adds none
			// from this call.
			AddServices(files.SelectMany(LoadService).ToList());
		}

		/// <summary>
		/// Loads any plugin services from the specified path, using the
		/// specified names and filename suffix.
		/// </summary>
		/// <param name="path">The base path from which to find plug-ins.</param>
		/// <param name="names">A list of filenames to load as plug-ins.</param>
		/// <param name="suffix">A pattern that will be used to complete each name in <paramref name="names"/> to determine a filename.</param>
		public void LoadServicesInFolder(string path, string[] names, string suffix)
		{
			// Names are not checked for existence here; a missing file surfaces as a
			// ServiceException from LoadService.
			var files = names.Select(name => System.IO.Path.Combine(path, name + suffix));
			var plugins = files.SelectMany(LoadService).ToList();
			AddServices(plugins);
		}

		/// <summary>
		/// Add a list of services to the loaded services container.
		/// </summary>
		/// <param name="loadedServices">A list of plugin service descriptors.</param>
		private void AddServices(List<PluginServiceDescriptor> loadedServices)
		{
			loadedServices.ForEach(
				descriptor =>
				{
					// The first descriptor with a given name wins; later ones only raise a
					// warning.
					if (!AddService(descriptor))
					{
						ReportUserWarning(
							"Duplicate plug-in found",
							string.Format(
								"Duplicate plug-in found: '{0}'.\nThe duplicate will not be loaded.",
								descriptor.ServiceName));
					}
				});
		}

		// Loads the service 
		private static IEnumerable<PluginServiceDescriptor> LoadService(string file)
		{
			using (var g2operation = RENNOTIX.Tools.G2Utility.Operation.Start((string.Format("Loading plug-in service {0}", System.IO.Path.GetFileNameWithoutExtension(file)))))
			{
				Assembly assembly;

				try
				{
					// Loading by assembly name lets the runtime resolve an already-loaded assembly
					// of the same identity.
					assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
				}
				catch (System.IO.FileNotFoundException ex)
				{
					throw new ServiceException(string.Format("Service '{0}' not found.", file), ex);
				}

				var descriptors = new List<PluginServiceDescriptor>();

				foreach (Type type in assembly.GetExportedTypes())
				{
					// One type may declare several service attributes, yielding one descriptor per
					// attribute.
					foreach (PluginServiceAttribute attribute in type.GetCustomAttributes(typeof(PluginServiceAttribute), false).OfType<PluginServiceAttribute>())
					{
						var descriptor = GetPluginDescriptor(type, attribute);
						// Any invalid descriptor aborts the whole file rather than skipping just
						// that type.
						if (descriptor.IsInvalid)
						{
							throw new ServiceException(string.Format(LOADING_PLUGIN_FAILED, file, descriptor.Information));
						}

						descriptors.Add(descriptor.Payload);
					}
				}

				return descriptors;
			}
		}
		
		// GetPluginDescriptor is used when a plugin is loaded, as well as when it is registered via add
		// service, so that a plugin can be hooked dynamically, or after startup.
		private static Result<PluginServiceDescriptor> GetPluginDescriptor(
			Type type,
			PluginServiceAttribute attribute)
		{
			var pluginName = attribute.Name;
			// Without an explicit name the identifier is derived from the type's interfaces.
			if (RENNOTIX.Tools.G2Utility.EnumerableUtil.IsNullOrEmpty(pluginName))
			{
				var identifier = ServiceIdentifier.Of(type);
				if (identifier.IsValid)
				{
					pluginName = identifier.Payload;
				}
				else
				{
					return Result.ConvertFailure(identifier);
				}
			}

			var descriptor = new PluginServiceDescriptor(pluginName)
			{
				Version = attribute.GetVersion(),
				Description = attribute.Description,
			};

			// These helpers throw ServiceException on malformed hooks instead of returning a
			// failure result.
			GetDependencies(type, descriptor);
			descriptor.Creator = GetCreator(type);
			descriptor.ShutdownMethod = GetShutdownMethod(type);
			descriptor.CanCloseMethod = GetCanCloseMethod(type);

			return Result.Success(descriptor);
		}

		// Internal helper method to find the "can close?" method of the plug-in.
		private static MethodInfo GetCanCloseMethod(Type type)
		{
			const BindingFlags AllPublicInstanceMembers = BindingFlags.Instance | BindingFlags.Public;
			var canCloseMethods = new List<MethodInfo>();
			foreach (MethodInfo method in type.GetMethods(AllPublicInstanceMembers))
			{
				var hooks = method.GetCustomAttributes(typeof(PluginCanCloseAttribute), false) as PluginCanCloseAttribute[];
				// AllowMultiple is false, so a method carries at most one such attribute.
				if (hooks.Length == 1)
				{
					canCloseMethods.Add(method);
				}
			}

			// More than one marked method is rejected; zero is allowed and means closing is always
			// permitted.
			if (canCloseMethods.Count > 1)
			{
				throw new ServiceException(string.Format(
					"Expected 1 public method marked with [PluginCanClose], found {0}",
					canCloseMethods.Count));
			}
			else if (canCloseMethods.Count != 0)
			{
				return canCloseMethods[0];
			}

			// Not marked with attribute, so no method found.
			return null;
		}

		// Internal helper method to find the shutdown method of the plug-in.
		private static MethodInfo GetShutdownMethod(Type type)
		{
			var shutdownMethods = new List<MethodInfo>();
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				var hooks = method.GetCustomAttributes(typeof(PluginShutdownAttribute), false) as PluginShutdownAttribute[];
				if (hooks.Length == 1)
				{
					shutdownMethods.Add(method);
				}
			}

			// Zero marked methods is allowed; Shutdown then only clears the instance.
			if (shutdownMethods.Count > 1)
			{
				throw new ServiceException(string.Format(
					"Expected 1 public method marked with [PluginShutdown], found {0}",
					shutdownMethods.Count));
			}
			else if (shutdownMethods.Count != 0)
			{
				return shutdownMethods[0];
			}

			// Not marked with attribute, so no method found.
			return null;
		}

		// Try to get the plugin service constructor
		private static ConstructorInfo GetCreator(Type type)
		{
			var creators = new List<ConstructorInfo>();
			foreach (ConstructorInfo constructor in type.GetConstructors())
			{
				var hooks = constructor.GetCustomAttributes(typeof(PluginStartupAttribute), false) as PluginStartupAttribute[];
				if (hooks.Length == 1)
				{
					creators.Add(constructor);
				}
			}

			// Exactly one marked constructor is required because startup has no other way to
			// create the instance.
			if (creators.Count != 1)
			{
				throw new ServiceException(string.Format(
					"Expected 1 public constructor marked with [PluginStart], found {0}",
					creators.Count));
			}

			// Check that the constructor takes a single IServiceManager parameter.
			ParameterInfo[] parameters = creators[0].GetParameters();
			if (parameters.Length != 1)
			{
				throw new ServiceException(string.Format(
					"Expected 1 parameter to [PluginStart] constructor, found {0}",
					parameters.Length));
			}

			// The type must be exactly IServiceManager; a derived or out parameter is rejected.
			if (parameters[0].ParameterType != typeof(IServiceManager) || parameters[0].IsOut)
			{
				throw new ServiceException("[PluginStartup] constructor does not take a single IServiceManager parameter");
			}

			return creators[0];
		}	

		// Get all plugin dependencies for a plugin.
		private static void GetDependencies(Type type, PluginServiceDescriptor descriptor)
		{
			object[] hooks = type.GetCustomAttributes(typeof(PluginDependencyAttribute), false);
			foreach (PluginDependencyAttribute attribute in hooks)
			{
				descriptor.AddDependency(attribute.DependsOnService);
			}
		}

		/// <summary>
		/// Adds a new service to the service manager.
		/// </summary>
		/// <param name="descriptor">A valid <see cref="PluginServiceDescriptor"/>.</param>
		/// <returns><b>true</b> if the service was added successfully, <b>false</b> otherwise.</returns>
		public bool AddService(PluginServiceDescriptor descriptor)
		{
			lock (this.loadedServicesLock)
			{
				// Names are unique keys; the check prevents Add throwing on a duplicate.
				if (this.loadedServices.ContainsKey(descriptor.ServiceName))
				{
					// Not unique, don't add it or else we'll blow up:
					return false;
				}

				this.loadedServices.Add(descriptor.ServiceName, descriptor);
			}

			return true;
		}

		/// <summary>
		/// Registers the specified .NET type with the service manager and adds
		/// a service for later starting.
		/// </summary>
		/// <param name="type">The .NET type to register as a plugin service.</param>
		public void AddService(Type type)
		{
			// Unlike file loading, a failing attribute throws here after earlier attributes of the
			// same type may already be added.
			object[] types = type.GetCustomAttributes(typeof(PluginServiceAttribute), false) as PluginServiceAttribute[];
			foreach (PluginServiceAttribute attribute in types)
			{
				var descriptor = GetPluginDescriptor(type, attribute);
				if (descriptor.HasSucceeded)
				{
					// A duplicate name here is silently ignored; no warning is raised.
					AddService(descriptor.Payload);
				}
				else
				{
					throw new ServiceException(string.Format(LOADING_PLUGIN_FAILED, type, descriptor.Information));
				}
			}
		}
		
		/// <summary>
		/// Retrieves the <see cref="PluginServiceDescriptor"/> for a running or loaded service.
		/// </summary>
		/// <param name="name">The name of the plugin, usually the assembly name.</param>
		/// <returns>The <see cref="PluginServiceDescriptor"/> for the plugin specified by <paramref name="name"/>.</returns>
		public PluginServiceDescriptor GetDescriptorForService(string name)
		{
			PluginServiceDescriptor descriptor;

			lock (this.loadedServicesLock)
			{
				if (this.loadedServices.TryGetValue(name, out descriptor))
				{
					return descriptor;
				}
			}

			// Thrown outside the lock so the exception is built without holding it.
			throw new ServiceException(string.Format(
				"Could not find the descriptor for a service called '{0}'",
				name));
		}

		/// <summary>
		/// Indicates whether or not the specified plug-in service has been loaded.
		/// </summary>
		/// <param name="name">The name of the plug-in.</param>
		/// <returns><b>true</b> if the service has been loaded, <b>false</b> otherwise.</returns>
		public bool IsServiceLoaded(string name)
		{
			lock (this.loadedServicesLock)
			{
				return this.loadedServices.ContainsKey(name);
			}
		}

		/// <summary>
		/// Indicates whether or not the specified plug-in service is running.
		/// </summary>
		/// <param name="name">The name of the plug-in.</param>
		/// <returns><b>true</b> if the specified plug-in service is running, <b>false</b> otherwise.</returns>
		public bool IsServiceRunning(string name)
		{
			lock (this.loadedServicesLock)
			{
				PluginServiceDescriptor service;
				if (!this.loadedServices.TryGetValue(name, out service))
				{
					return false;
				}

				return service.Instance != null;
			}
		}

		/// <summary>
		/// Allocates and runs the specified service, after starting all services that the specified service has been declared as depending on.
		/// </summary>
		/// <param name="name">The name of the plug-in service.</param>
		public void StartupService(string name)
		{
			var descriptor = GetDescriptorForService(name);
			// Ordering detects cycles, so a circular dependency throws before any service starts.
			this.GetDependencyOrderedList(new[] { descriptor });
			StartupService(descriptor);
		}

		private void StartupService(PluginServiceDescriptor descriptor)
		{
			// Already running, so dependencies are assumed already started and nothing is
			// repeated.
			if (descriptor.Instance != null)
			{
				return;
			}

			// Start all dependencies.
			using(var operation = RENNOTIX.Tools.G2Utility.Operation.Start(string.Format("Starting {0}", descriptor.Description)))
			{
				foreach (string dependency in descriptor.Dependencies)
				{
					// Dependencies start first, recursively; an unknown dependency name throws
					// before this service starts.
					StartupService(dependency);
				} 

				// Start the service.
				descriptor.Startup(this);
			}
		}

		/// <summary>
		/// Shuts down a running service.
		/// </summary>
		/// <param name="name">The name of the plug-in service.</param>
		public void ShutdownService(string name)
		{
			ShutdownService(GetDescriptorForService(name));
		}

		private static void ShutdownService(PluginServiceDescriptor descriptor)
		{
			descriptor.Shutdown();
		}

		/// <summary>
		/// Retrieves an instance of a plug-in.
		/// </summary>
		/// <typeparam name="T">An interface type that identifies the plug-in.</typeparam>
		/// <param name="name">The well-known plug-in name.</param>
		/// <returns>An instance of T if the specified service has been instantiated, throws an exception otherwise.</returns>
		public T GetNamedServiceInstance<T>(string name)
		{
			var descriptor = GetDescriptorForService(name);
			if (descriptor.Instance == null)
			{
				throw new ServiceNotStartedException(name);
			}

			return (T)descriptor.Instance;
		}

		/// <summary>
		/// Adds the IPlugin constraint to the unconstrained public lookup.
		/// </summary>
		private T GetNamedServiceInstance_Internal<T>(string name)
			where T : IPlugin
		{
			return GetNamedServiceInstance<T>(name);
		}

		/// <summary>
		/// Retrieves an instance of a plug-in.  This service follows the default convention
		/// that the plug-in name is encoded in the interface itself.
		/// </summary>
		/// <typeparam name="T">An object of type IPlugin-derived interface.</typeparam>
		/// <returns>An instance of T if the specified service has been instantiated, throws an exception otherwise.</returns>
		public T GetServiceInstance<T>() where T : IPlugin
		{
			return GetNamedServiceInstance_Internal<T>(ServiceIdentifier.Of<T>());
		}

		/// <summary>
		/// Indicates the plug-ins loaded by this service manager.
		/// </summary>
		public IEnumerable<PluginServiceDescriptor> LoadedServices
		{
			get
			{
				lock (this.loadedServicesLock)
				{
					// A copy is returned so callers can enumerate without holding the lock.
					return this.loadedServices.Values.ToList();
				}
			}
		}

		/// <summary>
		/// Used internally to start up all services.
		/// </summary>
		public void StartAllServices()
		{
			// Ordering also detects cycles, so a circular dependency throws before any service
			// starts.
			foreach (PluginServiceDescriptor descriptor in this.GetDependencyOrderedList(this.LoadedServices))
			{
				this.StartupService(descriptor);
			}
		}

		/// <summary>
		/// Used internally to shut down any services that are running.
		/// </summary>
		public void ShutdownAllServices()
		{
			using(var operation = RENNOTIX.Tools.G2Utility.Operation.Start("Shutting down plug-in services"))
			{
				var services = this.GetDependencyOrderedList(this.LoadedServices);
				// Reversed so each service shuts down before the services it depends on.
				services.Reverse();

				foreach (var descriptor in services)
				{
					ShutdownService(descriptor);
				}
			}
		}

		// Sorts a list of plugins to try to match ordering with declared dependencies.
		private List<PluginServiceDescriptor> GetDependencyOrderedList(IEnumerable<PluginServiceDescriptor> services)
		{
			var result = new List<PluginServiceDescriptor>();
			var stackGuard = new Stack<PluginServiceDescriptor>();

			foreach (var service in services)
			{
				AddServicesInDependencyOrder(result, service, stackGuard);
			}

			return result;
		}

		// This method first processes all dependencies and emits a descriptor first.
		private void AddServicesInDependencyOrder(ICollection<PluginServiceDescriptor> list, PluginServiceDescriptor service, Stack<PluginServiceDescriptor> stack)
		{
			// Skip anything already in the list:
			if (list.Contains(service))
			{
				return;
			}

			// The stack holds the current dependency path; reaching a service already on it means
			// a cycle.
			stack.Push(service);
			foreach(var dependencyName in service.Dependencies)
			{
				// Check for circular dependencies:
				var dependency = GetDescriptorForService(dependencyName);

				if (stack.Contains(dependency))
				{
					var errorMessage = string.Empty;
					// Stack enumerates newest first, so the chain is printed from the deepest
					// service back to the start.
					foreach (var descriptor in stack)
					{
						if (!string.IsNullOrEmpty(errorMessage))
						{
							errorMessage += " => \r\n";
						}

						errorMessage += descriptor.ServiceName;
					}

					throw new ServiceException(string.Format(
						"Circular plug-in service dependency found.\r\nDependency chain: " + errorMessage));
				}

				AddServicesInDependencyOrder(list, dependency, stack);
			}

			// Added only after all dependencies, e.g. A depends on B gives order B, A.
			list.Add(service);
			stack.Pop();
		}

		/// <summary>
		/// Indicates whether or not all plugins can be closed.
		/// </summary>
		/// <returns><b>true</b> if all plug-ins can be closed, <b>false</b> otherwise.</returns>
		public bool CanClose()
		{
			// Stops at the first service that refuses; services never started are still asked.
			return this.LoadedServices.All(descriptor => descriptor.CanClose());
		}

		private void ReportUserWarning(string title, string message)
		{
			// Read once may race with unsubscription; with no subscribers the warning is dropped.
			if (this.UserWarningInternal != null)
			{
				this.UserWarningInternal(title, message);
			}
		}
	}
}
