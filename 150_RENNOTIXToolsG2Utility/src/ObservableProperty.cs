using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A settable observable value. With a host, a change also raises the host's PropertyChanged
	/// for the property name.
	/// </summary>
	public class ObservableProperty<T> : ReadOnlyObservableProperty<T>, IObservableProperty<T>
	{
		private readonly IObservablePropertyHost host;
		private readonly string propertyName;

		public ObservableProperty()
		{
		}

		public ObservableProperty(T initialValue)
			: base(initialValue)
		{
		}

		public ObservableProperty(T initialValue, IObservablePropertyHost host, string propertyName)
			: base(initialValue)
		{
			this.host = host;
			this.propertyName = propertyName;
		}

		public new T Value
		{
			get { return base.Value; }
			set { SetValue(value); }
		}

		protected override void WhenPropertyChanged(T newValue, T oldValue)
		{
			base.WhenPropertyChanged(newValue, oldValue);
			if (host != null)
				host.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
