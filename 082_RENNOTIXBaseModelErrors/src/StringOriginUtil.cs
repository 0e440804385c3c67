/*
 * Extension that wraps a string in a StringOrigin for use as an error origin.
 */
namespace RENNOTIX.Base.Model.Errors
{
	public static class StringOriginUtil
	{
		public static StringOrigin AsOrigin(this string value)
		{
			return new StringOrigin(value);
		}
	}
}
