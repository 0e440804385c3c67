using System;

namespace RENNOTIX.Tools.Moduleinfo
{
	/// <summary>
	/// Thrown when module info of a class cannot be converted to an entity type.
	/// </summary>
	public class ConvertException : Exception
	{
		public ConvertException(string message)
			: base(message)
		{
		}
	}
}
