/*
 * Hashes any value, returning 0 for null instead of throwing.
 */
namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	internal static class HashExtension
	{
		/// <summary>
		/// Value types such as uint are boxed when passed in as object.
		/// </summary>
		internal static int Hash( this object o )
		{
			return o != null ? o.GetHashCode() : 0;
		}
	}
}
