/*
 * Declares something that can be named as the source of reported messages.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.G2Utility
{
	public interface IErrorMessageOrigin
	{
		string Name
		{
			get;
		}
	}
}
