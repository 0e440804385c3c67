namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Objects implementing this interface provide there own hash code calculation.
	/// </summary>
	public interface ISupportsHasher
	{
		/// <summary>
		/// Computes the hash through the given Hasher instead of relying on the default
		/// GetHashCode.
		/// </summary>
		int GetHashCode( Hasher h );
	}
}
