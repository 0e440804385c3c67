/*
 * Holds static verbose and test-mode switches and prints console text only while verbose is on.
 */
using Perforce.P4;
using System;
using System.Security;

namespace BatchGenerateLipsync
{
    class Utilities
    {
        static internal bool Verbose { get; set; }
        static internal bool TestMode { get; set; }
        internal static void WriteLine(string text)
        {
            // Verbose defaults to false, so text is dropped until a caller enables it.
            if (Verbose)
            { Console.WriteLine(text); }
        }
    }
}
