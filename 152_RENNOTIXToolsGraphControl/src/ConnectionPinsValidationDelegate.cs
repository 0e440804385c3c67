/*
 * Delegate for a predicate that takes a from-pin and a to-pin and returns a boolean verdict.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate bool ConnectionPinsValidationDelegate(IPin fromPin, IPin toPin);
}
