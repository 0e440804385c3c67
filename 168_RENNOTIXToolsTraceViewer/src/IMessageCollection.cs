/*
 * Contract for a message store: it exposes its messages and counters, raises MessageAdded and
 * CountersChanged, has a Capturing switch and can be cleared.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	public interface IMessageCollection
	{
		event MessageDelegate MessageAdded;

		event CountersDelegate CountersChanged;

		bool Capturing { get; set; }

		Counters Counters { get; }

		IList<TraceMessage> Messages { get; }

		void Clear();
	}
}
