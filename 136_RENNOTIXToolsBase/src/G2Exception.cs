using System;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// The tools' own exception for failures that carry only a message.
	/// </summary>
	public class G2Exception : Exception
	{
		public G2Exception(string message)
			: base(message)
		{
		}
	}
}
