namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Represents a collection of arrays related to each other by an index relationship.
	/// </summary>
	public interface IStructureOfArrays
	{
		/// <summary>
		/// Returns true if this collection does not store any array yet.
		/// </summary>
		bool IsEmpty { get; }

		/// <summary>
		/// Removes all arrays from this collection.
		/// </summary>
		void Clear();

		/// <summary>
		/// Returns the largest array length in this collection.
		/// </summary>
		int MaxArrayLength { get; }
	}
}
