/*
 * Exception type for a target manager that is not installed; both constructors pass their
 * arguments unchanged to TargetException.
 */
using System;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
	public sealed class TargetManagerNotInstalledException : TargetException
	{
		public TargetManagerNotInstalledException(string message) : base (message)
		{
		}

		public TargetManagerNotInstalledException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
