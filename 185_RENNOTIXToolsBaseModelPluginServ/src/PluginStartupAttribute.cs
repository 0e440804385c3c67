using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Apply this attribute to a constructor to have it called when your IPluginService will be created.
	/// The constructor must take one parameter of type IServiceManager.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
	public class PluginStartupAttribute : Attribute
	{
	}
}
