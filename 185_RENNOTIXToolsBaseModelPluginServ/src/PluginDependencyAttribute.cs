using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Used to declare dependencies on other plugin services.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PluginDependencyAttribute : Attribute
	{
		/// <summary>
		/// Indicates that the plugin depends on the plugin that implements <paramref name="serviceInterfaceType"/>.
		/// </summary>
		/// <param name="serviceInterfaceType">A <see cref="Type"/> that is assignable to <see cref="IPlugin"/> that a plugin depends on.</param>
		public PluginDependencyAttribute(Type serviceInterfaceType)
			: this(ServiceIdentifier.OfKnownInterface(serviceInterfaceType))
		{
		}

		/// <summary>
		/// Indicates that the plugin depends on plugin with the name <paramref name="namedServiceIdentifierOrFullyQualifiedTypeName"/>.
		/// </summary>
		/// <param name="namedServiceIdentifierOrFullyQualifiedTypeName">A string that identifies a plug-in.</param>
		public PluginDependencyAttribute(string namedServiceIdentifierOrFullyQualifiedTypeName)
		{
			// The string is stored as given, so a full type name and a named identifier are
			// matched against service names the same way.
			dependsOnService = namedServiceIdentifierOrFullyQualifiedTypeName;
		}

		/// <summary>
		/// Indicates the name of plugin that this plugin depends on.
		/// </summary>
		public string DependsOnService
		{
			get
			{
				// Never null when built from a type, since the type constructor passes the type's
				// full name.
				return dependsOnService;
			}
		} 
		private readonly string dependsOnService;
	}
}
