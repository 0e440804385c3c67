using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Apply this attribute to a method to have it called to determine whether your IPluginService can be closed.
	/// The method must not take any parameters and must return a boolean.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class PluginCanCloseAttribute : Attribute
	{
	}
}
