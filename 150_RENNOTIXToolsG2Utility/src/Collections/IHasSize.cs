namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Objects that implement this interface are trackable by a resource and collector pool.
	/// </summary>
	public interface IHasSize
	{
		/// <returns>Size in bytes</returns>
		int Size { get; }
	}
}
