namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Small functions to pass to LINQ operators.
	/// </summary>
	public static class LinqUtil
	{
		public static bool IsNotNull<T>(T item)
		{
			return item != null;
		}

		public static T Identity<T>(T item)
		{
			return item;
		}
	}
}
