using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A base for classes whose observable properties report through PropertyChanged.
	/// </summary>
	public abstract class ObservablePropertyHost : IObservablePropertyHost
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
