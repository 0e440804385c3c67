using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	/// <summary>
	/// The messages of one list of the viewer. The model filters decide which messages are kept,
	/// both those received from the monitor and those loaded from logs; the view filters decide
	/// which of the kept messages FilteredView shows. Counters count the kept messages.
	/// </summary>
	public sealed class MessageModel : DisposableUtil.StrictDisposable, IEnumerable<TraceMessage>
	{
		private readonly TraceMessageCollection messages = new TraceMessageCollection();
		private readonly SimpleListFilter<TraceMessage> viewFilter = new SimpleListFilter<TraceMessage>();
		private TraceSinkMonitorBinding binding;
		private IMessageFilter[] modelFilters = new IMessageFilter[0];

		public MessageModel(TraceSinkMonitor monitor)
		{
			binding = new TraceSinkMonitorBinding(monitor, messages);
			messages.CountersChanged += RaiseCountersChanged;
			viewFilter.SourceList = messages;
		}

		public event CountersDelegate CountersChanged;

		public Counters Counters
		{
			get { return messages.Counters; }
		}

		public bool Capturing
		{
			get { return binding.Capturing; }
			set { binding.Capturing = value; }
		}

		public IEnumerable<TraceMessage> FilteredView
		{
			get { return viewFilter.FilteredList; }
		}

		public void SetModelFilters(IMessageFilter[] filters)
		{
			modelFilters = filters;
			binding.Filters = filters;
		}

		public void SetViewFilters(IMessageFilter[] filters)
		{
			viewFilter.Filter = message => filters.All(filter => filter.Include(message));
		}

		public void Clear()
		{
			messages.Clear();
		}

		/// <summary>
		/// Inserts the messages that pass the model filters before the ones already held, keeping
		/// their order.
		/// </summary>
		public void InsertFirst(IEnumerable<TraceMessage> newMessages)
		{
			InsertRangeFirst(newMessages.Where(PassesModelFilters).ToList());
		}

		/// <summary>
		/// Walks the messages from the newest back and asks the load condition about each one
		/// that passes the model filters; messageIndex counts the messages taken.
		/// </summary>
		public void InsertFirst(IEnumerable<TraceMessage> newMessages, ref int messageIndex, DateTime startTime, LoadCondition loadCondition)
		{
			var taken = new List<TraceMessage>();
			foreach (TraceMessage message in newMessages.Reverse().Where(PassesModelFilters))
			{
				ClipType clip = loadCondition.IsLastMessage(messageIndex, message, startTime);
				if (clip == ClipType.AfterLastMessage)
				{
					break;
				}
				taken.Add(message);
				messageIndex++;
				if (clip == ClipType.LastMessage)
				{
					break;
				}
			}
			taken.Reverse();
			InsertRangeFirst(taken);
		}

		public IEnumerator<TraceMessage> GetEnumerator()
		{
			return messages.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && binding != null)
			{
				viewFilter.SourceList = null;
				messages.CountersChanged -= RaiseCountersChanged;
				DisposableUtil.DisposeAndNull(ref binding);
			}
		}

		private void InsertRangeFirst(List<TraceMessage> newMessages)
		{
			if (newMessages.Count > 0)
			{
				messages.InsertRange(0, newMessages);
			}
		}

		private bool PassesModelFilters(TraceMessage message)
		{
			return modelFilters.All(filter => filter.Include(message));
		}

		private void RaiseCountersChanged(Counters counters)
		{
			if (CountersChanged != null)
			{
				CountersChanged(counters);
			}
		}
	}
}
