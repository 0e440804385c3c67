/*
 * Computes its value by passing the current values of its source properties to the aggregate
 * delegate. AddProperties and RemoveProperties change the source list and its ValueChanged
 * subscriptions, then recompute. Every source change recomputes through Update, and
 * WhenPropertyChanged forwards the resulting change to the host.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A value combined from other observable properties; it is computed again whenever one of
	/// them changes or the set of properties changes. A change also raises the host's
	/// PropertyChanged for the property name.
	/// </summary>
	public class AggregateReadOnlyObservableProperty<T> : ReadOnlyObservableProperty<T>
	{
		private readonly List<IReadOnlyObservableProperty<T>> properties = new List<IReadOnlyObservableProperty<T>>();
		private readonly AggregatePropertyValuesDelegate<T> aggregate;
		private readonly IObservablePropertyHost host;
		private readonly string propertyName;

		public AggregateReadOnlyObservableProperty(AggregatePropertyValuesDelegate<T> aggregate, IObservablePropertyHost host, string propertyName)
			: base(aggregate(Enumerable.Empty<T>()))
		{
			this.aggregate = aggregate;
			this.host = host;
			this.propertyName = propertyName;
		}

		public void AddProperties(params IReadOnlyObservableProperty<T>[] added)
		{
			foreach (IReadOnlyObservableProperty<T> property in added)
			{
				properties.Add(property);
				// A property added twice is listed and subscribed twice, so its value enters the
				// aggregate twice.
				property.ValueChanged += property_ValueChanged;
			}
			Update();
		}

		public void RemoveProperties(params IReadOnlyObservableProperty<T>[] removed)
		{
			foreach (IReadOnlyObservableProperty<T> property in removed)
			{
				// Unsubscribes only when the property was listed; List.Remove drops one occurrence
				// per call.
				if (properties.Remove(property))
					property.ValueChanged -= property_ValueChanged;
			}
			Update();
		}

		protected override void WhenPropertyChanged(T newValue, T oldValue)
		{
			base.WhenPropertyChanged(newValue, oldValue);
			if (host != null)
				host.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		private void property_ValueChanged(T newValue, T oldValue)
		{
			Update();
		}

		private void Update()
		{
			// ToList hands the delegate a snapshot of the values, in the order the properties were
			// added.
			SetValue(aggregate(properties.Select(property => property.Value).ToList()));
		}
	}
}
