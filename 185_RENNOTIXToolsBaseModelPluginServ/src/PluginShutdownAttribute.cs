using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Apply this attribute to a method to have it called when your IPluginService will be destroyed.
	/// The method must not take any parameters and must not return a value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class PluginShutdownAttribute : Attribute
	{
	}
}
