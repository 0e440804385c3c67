using System;
using System.Collections.Generic;
using System.Data;

using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The totals matrix interface.
	/// </summary>
	public interface ITotalsMatrix
	{
		/// <summary>
		/// Signaled when the totals have been changed.
		/// CAUTION:  This invalidates the object returned by partition getter and
		/// the data table reference returned by indexers of this object.
		/// </summary>
		event Action Changed;

		/// <summary>
		/// The partitions across this totals matrix.
		/// </summary>
		IEnumerable<Partition> Partitions { get; }

		/// <summary>
		/// Gets the indexed row for the given partition.
		/// </summary>
		DataRow this[TargetPlatformID platformID, Partition partition, RuntimeResourceOwnerID? ownerID, bool? global] { get; }

		/// <summary>
		/// Gets the indexed row for the given partition.
		/// </summary>
		DataRow this[TargetPlatformID platformID, Partition partition, bool? global] { get; }
	}
}
