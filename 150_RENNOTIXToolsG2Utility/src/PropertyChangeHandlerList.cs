using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Keeps handlers for changes of single named properties of INotifyPropertyChanged sources:
	/// a handler runs only for its property. Remove and Clear unsubscribe again.
	/// </summary>
	public sealed class PropertyChangeHandlerList
	{
		private sealed class Entry
		{
			public INotifyPropertyChanged Source;
			public string PropertyName;
			public PropertyChangedEventHandler Handler;
			public PropertyChangedEventHandler Filter;
		}

		private readonly List<Entry> entries = new List<Entry>();

		public void Add(INotifyPropertyChanged source, string propertyName, PropertyChangedEventHandler handler)
		{
			var entry = new Entry { Source = source, PropertyName = propertyName, Handler = handler };
			entry.Filter = (sender, e) =>
			{
				if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
					handler(sender, e);
			};
			source.PropertyChanged += entry.Filter;
			lock (entries)
				entries.Add(entry);
		}

		/// <summary>
		/// Removes every handler for the property of the source.
		/// </summary>
		public void Remove(INotifyPropertyChanged source, string propertyName)
		{
			RemoveWhere(entry => ReferenceEquals(entry.Source, source) && entry.PropertyName == propertyName);
		}

		/// <summary>
		/// Removes every handler on the source.
		/// </summary>
		public void Remove(INotifyPropertyChanged source)
		{
			RemoveWhere(entry => ReferenceEquals(entry.Source, source));
		}

		public void Clear()
		{
			RemoveWhere(entry => true);
		}

		private void RemoveWhere(Predicate<Entry> match)
		{
			List<Entry> removed;
			lock (entries)
			{
				removed = entries.FindAll(match);
				entries.RemoveAll(match);
			}
			foreach (Entry entry in removed)
				entry.Source.PropertyChanged -= entry.Filter;
		}
	}
}
