/*
 * Reverses the usual argument order so filter tokens read as token.IsContainedIn(text), and
 * matching ignores case by default through OrdinalIgnoreCase.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Addons.LoadoutEditor.ViewModels
{
    static class StringExtensions
    {
        public static bool IsContainedIn(this string match, string candidate, StringComparison comparison = StringComparison.OrdinalIgnoreCase) {
            G2Debug.AssertNotNull(candidate);
            return candidate.Contains(match, comparison);
        }
    }
}
