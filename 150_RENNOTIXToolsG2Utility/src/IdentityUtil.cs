/*
 * Adds an extension that wraps any reference in an Identity.
 */
namespace RENNOTIX.Tools.G2Utility
{
	public static class IdentityUtil
	{
		public static Identity<T> Identity<T>(this T obj)
			where T : class
		{
			return new Identity<T>(obj);
		}
	}
}
