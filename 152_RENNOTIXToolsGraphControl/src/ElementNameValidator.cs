/*
 * Delegate for a predicate that takes an element and a name string and returns a boolean verdict.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate bool ElementNameValidator(IElement element, string name);
}
