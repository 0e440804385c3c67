/*
 * Declares a property-changed source that lets others raise its PropertyChanged notices.
 */
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
	public interface IObservablePropertyHost : INotifyPropertyChanged
	{
		void RaisePropertyChanged( PropertyChangedEventArgs e );
	}
}
