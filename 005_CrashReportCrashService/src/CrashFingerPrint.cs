/*
 * Computes crash fingerprints from a CrashData. It flattens the callstack lines of every exception
 * and picks the first line that is neither an assert helper nor from a framework or runtime
 * module, falling back to the very first line. It hashes the module file name, that line's method
 * name and the cleaned exception type with CRC64 into Code. A second CRC64 over up to five
 * unfiltered method names gives Subcode, which tells apart crashes that share a Code but differ
 * deeper in the stack. NotificationFingerPrint reuses both filter arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Eidos.BaseDotnetExtentions;
using RENNOTIX.Tools.Base;

namespace CrashReport.CrashService
{
    public class CrashFingerPrint
    {
        /// <summary>
        /// Matched as substrings anywhere in a method name, with case-sensitive comparison.
        /// </summary>
        internal static readonly string[] FilteredMethodNameParts = { "assertFunction", "AssertHandler", "assertReporter", "G2Debug." };
        /// <summary>
        /// Matched against the whole module name, ignoring case; a line with an empty module name
        /// is never rejected by this list.
        /// </summary>
        internal static readonly string[] FilteredModuleNames = { "System", "System.Xaml", "mscorlib", "WindowsBase", "PresentationCore", "PresentationFramework", "System.Windows.Forms", "MSVCR110", "KERNELBASE", "Unknown" };

        public CrashFingerPrint(CrashData data)
        {
            var fileName = Path.GetFileName(data.ModuleName);
            this.Log().Debug("Computing CrashFingerPrint for '{0}'", fileName);
            // Exceptions whose Callstack.Lines is null add nothing, so an empty result means no
            // exception carried any stack lines.
            var lines = data.Exceptions
                .Where(ex => ex.Callstack.Lines != null)
                .SelectMany(ex => ex.Callstack.Lines)
                .ToList();

            // If every line is filtered out, the first line is used anyway, so a crash inside a
            // framework module still gets a fingerprint.
            var lineToUse = lines.FirstOrDefault(FilterCallstackLine) ?? lines.FirstOrDefault();
            if (lineToUse == null)
            {
                throw new InvalidOperationException("Could not find a crash line in the call stack to make a fingerprint.");
            }

            // This uses only the first exception's type, even when the stack lines came from
            // several exceptions.
            CrashType = GetCleanedExceptionType(data.Exceptions);

            // For example, module path "bin/Game.exe", method "Foo" and type
            // "System.NullReferenceException" hash the text "Game.exe Foo
            // System.NullReferenceException".
            var forHash = fileName + " " + lineToUse.MethodName + " " + CrashType;
            Code = Crc64.Compute(Encoding.UTF8.GetBytes(forHash));

            var sb = new StringBuilder();
            var numLines = 0;
            foreach (var line in lines.Where(FilterCallstackLine))
            {
                // This caps the Subcode input at five frames, so changes deeper in the stack don't
                // split a crash group.
                if (numLines >= 5)
                {
                    break;
                }
                // Each name is followed by '|', so frames A and B give "A|B|"; with no unfiltered
                // lines, Subcode is the CRC64 of an empty input.
                sb.AppendFormat("{0}|", line.MethodName);
                ++numLines;
            }

            Subcode = Crc64.Compute(Encoding.UTF8.GetBytes(sb.ToString()));
            HeaderLine = lineToUse;
        }

        public ulong Code { get; private set; }

        public ulong Subcode { get; private set; }

        public CallstackLineData HeaderLine { get; private set; }

        public string CrashType { get; private set; }

        private bool FilterCallstackLine(CallstackLineData line)
        {
            if (string.IsNullOrEmpty(line.MethodName) ||
                FilteredMethodNameParts.Any(f => line.MethodName.Contains(f)) ||
                (!string.IsNullOrEmpty(line.ModuleName) && FilteredModuleNames.Any(m => line.ModuleName.Equals(m, StringComparison.InvariantCultureIgnoreCase))))
            {
                return false;
            }

            return true;
        }

        private string GetCleanedExceptionType(IEnumerable<ExceptionData> data)
        {
            var ex = data.FirstOrDefault();
            if (ex == null)
            {
                return string.Empty;
            }

            // The type is cut at the first colon, parenthesis or line break, so "System.Exception:
            // boom" becomes "System.Exception" and text without these characters is returned
            // whole.
            var firstIndex = ex.Type.IndexOfAny(new char[] { ':', '(', '\r', '\n' });
            if (firstIndex == -1)
            {
                return ex.Type;
            }

            return ex.Type.Substring(0, firstIndex).Trim();
        }
    }
}
