using System;

namespace RENNOTIX.Base.CommandLineParser
{
	/// <summary>
	/// Represents a command line exception.
	/// </summary>
	[Serializable]
	public class CommandLineException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CommandLineException"/> class.
		/// </summary>
		public CommandLineException(string message)
			: base(message)
		{
		}
	}
}
