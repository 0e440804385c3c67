using System;

namespace RENNOTIX.Tools.G2Utility
{
    public static class ClampExtensions
    {
        /// <summary>
        /// The value limited to [min, max], as G2Math.Clamp.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            return G2Math.Clamp(val, min, max);
        }
    }
}
