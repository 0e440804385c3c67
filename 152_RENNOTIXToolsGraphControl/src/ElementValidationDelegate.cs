/*
 * Delegate for a predicate that returns one boolean verdict over a whole sequence of elements.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.GraphControl
{
    public delegate bool ElementValidationDelegate(IEnumerable<IElement> elements);
}
