using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Helpers for the IVector types.
	/// </summary>
	public static class VectorUtil
	{
		/// <summary>
		/// A copy of the vector, or null for null.
		/// </summary>
		public static IVector SafeClone(this IVector vector)
		{
			return vector == null ? null : (IVector)vector.Clone();
		}

		/// <summary>
		/// The number of dimensions of an IVector type; 0 for any other type.
		/// </summary>
		public static int GetDimensionCount(Type vectorType)
		{
			if (vectorType == null || !typeof(IVector).IsAssignableFrom(vectorType) || vectorType.IsAbstract)
				return 0;
			return ((IVector)Activator.CreateInstance(vectorType)).DimensionCount;
		}
	}
}
