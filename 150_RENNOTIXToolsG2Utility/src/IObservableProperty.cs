/*
 * Declares the untyped base of observable properties, which exposes only the value type.
 */
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
	[TypeConverter( typeof( ObservablePropertyTypeConverter ) )]
	public interface IObservableProperty
	{
		System.Type Type { get; }
	}
}
