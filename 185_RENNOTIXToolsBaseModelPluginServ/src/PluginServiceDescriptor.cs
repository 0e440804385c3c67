using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Encapsulates all the information about a dynamically
	/// loaded plugin service, and provides the code needed to
	/// interact with it.
	/// </summary>
	public class PluginServiceDescriptor
	{
		private string m_description = string.Empty;

		private string m_serviceName;
		private Version m_version = new Version(1, 0);

		// The services depended upon by this one:
		private readonly List< string> m_dependencies = new List<string>();

		/// <summary>
		/// Null means not started; Startup, Shutdown and Instance all rely on that.
		/// </summary>
		private object m_instance;

		// Details from methods with attributes within the class:
		private ConstructorInfo m_creator;
		private MethodInfo m_shutdownMethod;
		private MethodInfo m_canCloseMethod;

		/// <summary>
		/// Initializes a new instance of <see cref="PluginServiceDescriptor"/> for
		/// a service with identifier <paramref name="serviceName"/>.
		/// </summary>
		/// <param name="serviceName">A string identifying the service.</param>
		public PluginServiceDescriptor(string serviceName)
		{
			m_serviceName = serviceName;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PluginServiceDescriptor"/> for
		/// a service with identifier <paramref name="serviceName"/>, using <paramref name="instance"/>
		/// as the runtime instance of the plugin.
		/// </summary>
		/// <param name="serviceName">A string identifying the service.</param>
		/// <param name="instance">The instance of <see cref="IPlugin"/>.</param>
		public PluginServiceDescriptor(string serviceName, object instance)
			: this(serviceName)
		{
			m_instance = instance;
		}

		/// <summary>
		/// Sets the startup constructor for the plugin service.
		/// </summary>
		/// <value>The method that represents the plugin service's startup constructor.</value>
		public ConstructorInfo Creator
		{
			set { m_creator = value; }
		}

		/// <summary>
		/// Sets the shutdown method
		/// </summary>
		/// <value>The method that represents the plugin service's shutdown method.</value>
		public MethodInfo ShutdownMethod
		{
			set { m_shutdownMethod = value; }
		}

		/// <summary>
		/// Sets the "can close?" method.
		/// </summary>
		/// <value>The method that represents the plugin service's "can close" method.</value>
		public MethodInfo CanCloseMethod
		{
			set { m_canCloseMethod = value; }
		}

		/// <summary>
		/// Returns the instance of the plugin service if it has been started,
		/// null otherwise.
		/// </summary>
		public object Instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Returns the name of the plugin service.
		/// </summary>
		public string ServiceName
		{
			get { return m_serviceName; }
		}
		
		/// <summary>
		/// Gets/sets the description of the plugin.
		/// </summary>
		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		/// <summary>
		/// Gets/sets the version of the plugin.
		/// </summary>
		public System.Version Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

		/// <summary>
		/// Adds a new dependency to the plugin service.
		/// </summary>
		/// <param name="dependencyName">The name of the plugin dependency.</param>
		public void AddDependency(string dependencyName)
		{
			// Duplicate dependency names are dropped, so each dependency is visited once during
			// startup and ordering.
			if (!m_dependencies.Contains(dependencyName))
			{
				m_dependencies.Add(dependencyName);
			}
		}
		
		/// <summary>
		/// Gets a list of the plugin service dependencies.
		/// </summary>
		public List<string> Dependencies
		{
			get { return m_dependencies; }
		}

		/// <summary>
		/// Starts the plugin service.
		/// </summary>
		/// <param name="manager">The service manager where the plugin is service is managed.</param>
		public void Startup(IServiceManager manager)
		{
			// Startup is idempotent: a second call keeps the existing instance instead of
			// constructing another.
			if (m_instance != null)
			{
				return;
			}

			// Requires Creator to have been set; the constructor receives the manager as its one
			// argument.
			m_instance = m_creator.Invoke(new object[] { manager });
		}

		/// <summary>
		/// Shuts down and unloads the plugin service.
		/// </summary>
		public void Shutdown()
		{
			if (m_shutdownMethod != null && (m_instance != null || m_shutdownMethod.IsStatic))
			{
				// An instance shutdown method is only invoked if the service was started; a static
				// one is invoked regardless.
				m_shutdownMethod.Invoke(m_instance, null);
			}

			// Cleared even without a shutdown method, so the service reads as not running
			// afterwards.
			m_instance = null;
		}

		/// <summary>
		/// Indicates whether or not the plugin service can be shutdown.
		/// </summary>
		/// <returns>True if the plugin service can be shutdown, false otherwise.</returns>
		public bool CanClose()
		{
			// A missing method or a service never started means closing is allowed; otherwise the
			// method's result is cast to bool and must be one.
			return (m_canCloseMethod == null || m_instance == null || (bool)m_canCloseMethod.Invoke(m_instance, null));
		}
	}
}
