using System.Collections.Generic;

namespace TraceSink {
	/// <summary>
	/// Interface for packet queues
	/// </summary>
	/// <typeparam name="T">Type of packet contained in the queue</typeparam>
	public interface IPacketQueue<T> {
		/// <summary>
		/// Gets all pending packets from this queue.
		/// </summary>
		/// <returns>packets</returns>
		IEnumerable<T> GetPendingPackets();
	}
}
