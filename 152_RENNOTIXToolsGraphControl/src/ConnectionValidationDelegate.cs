/*
 * Delegate for a predicate that takes one pin connection and returns a boolean verdict.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate bool ConnectionValidationDelegate(IPinConnection connection);
}
