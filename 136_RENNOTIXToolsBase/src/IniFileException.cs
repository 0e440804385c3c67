/*
 * Carries a message and, optionally, the inner exception that caused the failure.
 */
using System;

namespace RENNOTIX.Tools.Base
{
	public class IniFileException : Exception
	{
		public IniFileException(string message)
			: base(message)
		{
		}

		public IniFileException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
