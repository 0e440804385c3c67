namespace RENNOTIX.Tools.G2Utility
{
	public static class ObjectUtil
	{
		/// <summary>
		/// Equals that also takes nulls: two nulls are equal, a null and a non-null are not.
		/// </summary>
		public static bool SafeEquals(object a, object b)
		{
			if (a == null)
				return b == null;
			return a.Equals(b);
		}
	}
}
