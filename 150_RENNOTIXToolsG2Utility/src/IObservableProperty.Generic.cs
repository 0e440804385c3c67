/*
 * Adds a settable Value that hides the read-only one it inherits.
 */
namespace RENNOTIX.Tools.G2Utility
{
	public interface IObservableProperty<T> : IReadOnlyObservableProperty<T>, IObservableProperty
	{
		new T Value { get; set; }
	}
}
