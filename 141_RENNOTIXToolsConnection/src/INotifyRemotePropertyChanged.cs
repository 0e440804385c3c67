/*
 * Declares an event raised when a property changes on the remote side.
 */
using System.ComponentModel;

public interface INotifyRemotePropertyChanged
{
    event PropertyChangedEventHandler RemotePropertyChanged;
}
