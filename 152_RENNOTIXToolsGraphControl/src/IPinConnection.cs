using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents a connection between pins.
	/// </summary>
	public interface IPinConnection : IConnection
	{
		/// <summary>
		/// Gets the "from" pin.
		/// </summary>
		IPin From { get; }

		/// <summary>
		/// Gets the "to" pin.
		/// </summary>
		IPin To { get; }

		/// <summary>
		/// Gets or sets a value indicating the index of the entry this connection is attached to.
		/// </summary>
		/// <remarks>
		/// Set to null to remove the connection from an entry.
		/// </remarks>
		int? Index { get; set; }
	}
}
