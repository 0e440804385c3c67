/*
 * Connects to a trace sink when constructed and keeps an observable list of the received pinned
 * and sign-off messages. Each incoming batch is checked against ClearedMessageBoardMessageFilter
 * before it is stored. Connection changes raise TraceSinkConnectedChanged, and ConnectToTraceSink
 * retries after a disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer;

namespace RENNOTIX.Apps.Editor.Model.TraceViewer {
	public sealed class TraceSinkMonitorService : DisposableUtil.ManagedStrictDisposable, ITraceSinkMonitorService {
		public event Action TraceSinkConnectedChanged;

		public TraceSinkMonitorService() {
			pinnedMessages = new ObservableList<TraceMessage>();

			monitor = new TraceSinkMonitor();
			monitor.MessagesReceived += monitor_MessagesReceived;
			monitor.TraceSinkDisconnected += monitor_TraceSinkDisconnected;

			ConnectToTraceSink();
		}

		public void ConnectToTraceSink() {
			if (!TraceSinkConnected) {
				// The result of Connect becomes the state, so a failed attempt leaves it false for
				// a later retry; when already connected, nothing happens.
				TraceSinkConnected = monitor.Connect();
			}
		}

		public IEnumerable<TraceMessage> PinnedMessages {
			get {
				return pinnedMessages;
			}
		}

		public bool TraceSinkConnected {
			get {
				return traceSinkConnected;
			}
			private set {
				// The event fires only on a real change, so repeated disconnect notifications
				// raise nothing.
				if (traceSinkConnected != value) {
					traceSinkConnected = value;
					RaiseTraceSinkConnectedChanged();
				}
			}
		}

		protected override void DisposeManagedResources() {
			if (monitor != null) {
				monitor.MessagesReceived -= monitor_MessagesReceived;
				monitor.TraceSinkDisconnected -= monitor_TraceSinkDisconnected;
				DisposableUtil.DisposeAndNull(ref monitor);
			}

			DisposableUtil.DisposeAndNull(ref pinnedMessages);
		}

		private void monitor_TraceSinkDisconnected() {
			TraceSinkConnected = false;
		}

		private void monitor_MessagesReceived(IEnumerable<TraceMessage> receivedMessages) {
			AppendMessages(GetPinnedMessages(receivedMessages));
		}

		private void RaiseTraceSinkConnectedChanged() {
			if (TraceSinkConnectedChanged != null) {
				TraceSinkConnectedChanged();
			}
		}

		private void AppendMessages(IEnumerable<TraceMessage> newMessages) {
			// The filter sees the whole batch first, and its result decides between replacing
			// stored messages and simply appending.
			bool expectClearCommand = clearedMessageBoardMessageFilter.Update(newMessages);

			// ToList evaluates the lazy filters once, so the batch stays fixed while the
			// observable list changes.
			var newMessagesList = newMessages.Where(message => !IsCleared(message)).ToList();
			if (expectClearCommand) {
				// Stored messages the filter now excludes are collected and swapped out in the
				// same call that adds the new batch.
				var clearedMessageSet = new HashSet<TraceMessage>(pinnedMessages.Where(IsCleared));
				pinnedMessages.ReplaceRangeUnordered(newMessagesList, clearedMessageSet);
			} else {
				// There is no need to store messages that were explicitly cleared.
				pinnedMessages.AddRange(newMessagesList);
			}
		}

		private bool IsCleared(TraceMessage message) {
			return !clearedMessageBoardMessageFilter.Include(message);
		}

		private static IEnumerable<TraceMessage> GetPinnedMessages(IEnumerable<TraceMessage> messages) {
			// Every other message from the sink is discarded here.
			return messages.Where(message => message.IsPinnedMessage || message.IsSignOffMessage);
		}

		private const string TRACE_SINK_EVENT_LOG_NAME = "TraceSink";

		private bool traceSinkConnected;
		private ObservableList<TraceMessage> pinnedMessages;
		private TraceSinkMonitor monitor;
		private readonly ClearedMessageBoardMessageFilter clearedMessageBoardMessageFilter = new ClearedMessageBoardMessageFilter();
	}
}
