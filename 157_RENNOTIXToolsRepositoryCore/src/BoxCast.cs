/*
 * Casts an object to T, throwing InvalidCastException when its runtime type does not match.
 */
namespace RENNOTIX.Tools.Repository.Core
{
    internal static class BoxCast
    {
        public static T To<T>(object from)
        {
            return (T)from;
        }
    }
}
