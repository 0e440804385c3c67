/*
 * Exposes the trace sink connection state, a call to reconnect, and the pinned trace messages,
 * which consumers cast to INotifyCollectionChanged to follow changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.Model.TraceViewer {
	public interface ITraceSinkMonitorService {
		event Action TraceSinkConnectedChanged;
		bool TraceSinkConnected { get; }
		void ConnectToTraceSink();
		IEnumerable<TraceMessage> PinnedMessages { get; }
	}
}
