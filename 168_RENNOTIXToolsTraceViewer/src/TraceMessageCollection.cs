/*
 * A trace message list that keeps a Counters tally in step with its contents by handling its own
 * CollectionChanged event. After every change it raises CountersChanged with the updated tally.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TraceViewer
{
	internal sealed class TraceMessageCollection : ObservableList<TraceMessage>
	{
		public TraceMessageCollection()
		{
			CollectionChanged += OnCollectionChanged;
		}

		public event Action<Counters> CountersChanged;

		public Counters Counters
		{
			get { return counters; }
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					counters.Count(e.NewItems.Cast<TraceMessage>(), 1);
					break;

				// New items are counted with +1 and old items with -1, so a Replace adjusts for
				// both sides.
				case NotifyCollectionChangedAction.Replace:
					counters.Count(e.NewItems.Cast<TraceMessage>(), 1);
					counters.Count(e.OldItems.Cast<TraceMessage>(), -1);
					break;

				case NotifyCollectionChangedAction.Remove:
					counters.Count(e.OldItems.Cast<TraceMessage>(), -1);
					break;

				case NotifyCollectionChangedAction.Reset:
					// Reset carries no item lists, so the tally is cleared and rebuilt from the
					// whole current collection.
					counters.Reset();
					counters.Count(this, 1);
					break;
			}
			RaiseCountersChanged();
		}

		private void RaiseCountersChanged()
		{
			if (CountersChanged != null)
			{
				CountersChanged(counters);
			}
		}

		private readonly Counters counters = new Counters();
	}
}
