using System;

namespace RENNOTIX.ToolsBase.Model.PluginServices
{
	/// <summary>
	/// Thrown when a plug-in service cannot be loaded, described, ordered or found.
	/// </summary>
	public class ServiceException : Exception
	{
		public ServiceException(string message)
			: base(message)
		{
		}

		public ServiceException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
