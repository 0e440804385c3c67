using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A value that raises ValueChanged when it changes. Only subclasses can change it.
	/// </summary>
	public class ReadOnlyObservableProperty<T> : IReadOnlyObservableProperty<T>
	{
		private T currentValue;

		public ReadOnlyObservableProperty()
		{
		}

		public ReadOnlyObservableProperty(T initialValue)
		{
			this.currentValue = initialValue;
		}

		public T Value
		{
			get { return currentValue; }
		}

		public Type Type
		{
			get { return typeof(T); }
		}

		public static implicit operator T(ReadOnlyObservableProperty<T> property)
		{
			return property.Value;
		}

		public event ValueChangedHandler<T> ValueChanged;

		/// <summary>
		/// Stores the value; an unchanged value raises nothing.
		/// </summary>
		protected void SetValue(T newValue)
		{
			T oldValue = currentValue;
			if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
				return;

			currentValue = newValue;
			WhenPropertyChanged(newValue, oldValue);
		}

		protected virtual void WhenPropertyChanged(T newValue, T oldValue)
		{
			ValueChangedHandler<T> handler = ValueChanged;
			if (handler != null)
				handler(newValue, oldValue);
		}
	}
}
