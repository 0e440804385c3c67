/*
 * Signature for folding a sequence of values into one value of the same type.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	public delegate T AggregatePropertyValuesDelegate<T>( IEnumerable<T> values );
}
