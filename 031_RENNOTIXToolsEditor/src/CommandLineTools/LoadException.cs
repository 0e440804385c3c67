using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Base.CommandLineParser;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.Editor.CommandLineTools
{
	public sealed class LoadException : Exception
	{
		internal LoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
