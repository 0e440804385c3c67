/*
 * Declares a read-only observable value together with the signature of its change notice.
 */
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Handlers receive the new value first, then the old one.
	/// </summary>
	public delegate void ValueChangedHandler<T>( T newValue, T oldValue );

	public interface IReadOnlyObservableProperty<T> : IObservableProperty
	{
		T Value { get; }

		[ System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "This should be an event because it is an observable property." ) ]
		event ValueChangedHandler<T> ValueChanged;
	}
}
