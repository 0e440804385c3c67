using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Interface representing a vector of floats with some specific number of dimensions.
	/// Mostly used for proxying vector types.
	/// </summary>
	public interface IVector : ICloneable
	{
		/// <summary>
		/// Returns the number of dimensions in this vector.
		/// </summary>
		int DimensionCount { get; }
		/// <summary>
		/// Returns a new array containing the coordinates of this vector.
		/// These are not references to the original, but new coordinates which thus do not allow changes to be propagated to the original vector.
		/// </summary>
		float[] Values { get; set; }
		/// <summary>
		/// Returns the value of this vector at the given dimension as a float.
		/// </summary>
		float this[ int dimension ] { get; set; }
	}
}
