/*
 * Delegate for a callback that receives a sequence of elements and returns nothing.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ElementsDelegate(IEnumerable<IElement> elements);
}
