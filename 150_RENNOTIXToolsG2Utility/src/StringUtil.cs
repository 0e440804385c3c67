/*
 * Static string helpers for the tools: ASCII lower-casing, line-ending and prefix handling,
 * joining and repeating, replacement with a chosen comparison, $(name) macro expansion, splitting
 * that respects bracket pairs, turning identifiers into display names, and formatting of time
 * spans, numbers, byte sizes and four-character codes. Most methods stand alone and work only on
 * their arguments. The only shared state is the lower-case lookup table and the newline regex,
 * both built once on first use of the class and only read afterwards. The macro overloads all
 * funnel into one delegate-based expander, and FormatDouble goes through FormatNumber, which
 * repeats FormatFloat's trailing-zero trimming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	public static class StringUtil
	{
		/// <summary>
		/// Maps a character code to the character FastToLower emits; filled once by the static
		/// constructor.
		/// </summary>
		private static char[] charToLowerLookUpTable;

        private static readonly Regex singleNewLines = new Regex(@"(?<!\r)\n"); // (?<!\r)\n matches all \n not preceded by \r

		/// <summary>
		/// Starts from the identity mapping and then shifts only 'A'..'Z' by 32 to 'a'..'z', so
		/// every other character, accented letters included, passes through unchanged.
		/// </summary>
		static StringUtil()
		{
            charToLowerLookUpTable = new char[65535];

			for(int ch = 0; ch < 65535; ch++)
			{
				charToLowerLookUpTable[ch] = (char)ch;
			}

			for(char ch = 'A'; ch <= 'Z'; ch++)
			{
				charToLowerLookUpTable[ch] += (char)32;
			}
		}

		/// <summary>
		/// Lower-cases by table lookup instead of culture rules, so only ASCII capitals change:
		/// "ÄBC" becomes "Äbc".
		/// </summary>
		public static string FastToLower(this string str)
		{
			var chars = str.ToCharArray();

			for(int i = 0; i < chars.Length; i++)
			{
				chars[i] = charToLowerLookUpTable[ chars[i] ];
			}

			return new string(chars);
		}

        /// <summary>
        /// A "\r\n" pair is left alone because its '\n' is preceded by '\r', so running this twice
        /// gives the same text; a lone '\r' is not touched.
        /// </summary>
        public static string NormalizeLineEndings(string text)
        {
            // Insert missing carriage returns into Unix line feed like newlines via regex
            return singleNewLines.Replace(text, "\r\n");
        }

		/// <summary>
		/// Compares char by char with ordinal equality: "abcd" and "abx" give 2, and when one
		/// string is a prefix of the other the shorter length is returned.
		/// </summary>
		public static int GetCommonPrefixLength(string a, string b)
		{
			var length = Math.Min(a.Length, b.Length);

			for(int i = 0; i < length; i++)
			{
				if(a[i] != b[i])
				{
					return i;
				}
			}

			return length;
		}

        /// <summary>
        /// Works on any non-generic sequence and appends each item through its object form; an
        /// empty sequence gives "".
        /// </summary>
        public static string Join(string separator, IEnumerable items)
        {
            StringBuilder result = new StringBuilder();

            bool first = true;
            foreach(var item in items)
            {
                if(!first)
                {
                    result.Append(separator);
                }

                result.Append(item);
                first = false;
            }

            return result.ToString();
        }

        public static string Join(char separator, IEnumerable items)
        {
            return Join(separator.ToString(), items);
        }

        public static string Repeat(this string s, int n)
        {
            var builder = new StringBuilder(s.Length * n);

            for(int i = 0; i < n; ++i)
            {
                builder.Append(s);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Cuts at the last occurrence only: "a/b/c" with '/' gives "a/b", and a string without the
        /// character comes back whole.
        /// </summary>
        public static string GetStringBeforeLast(this string str, char ch)
        {
            var index = str.LastIndexOf(ch);

            if(index == -1)
            {
                return str;
            }
            else
            {
                return str.Substring(0, index);
            }
        }

        /// <summary>
        /// The Select is deferred, so the items are trimmed only when the result is enumerated, and
        /// again on each enumeration.
        /// </summary>
        public static IEnumerable<string> Trim(this IEnumerable<string> items)
        {
            return items.Select(item => item.Trim());
        }

        /// <summary>
        /// Returns s unchanged when s or oldValue is null or empty, which also keeps the loop below
        /// from matching an empty pattern forever. Example with OrdinalIgnoreCase: "aXbx" with "x"
        /// replaced by "-" gives "a-b-".
        /// </summary>
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparisonType)
        {
            if(string.IsNullOrEmpty(s) || string.IsNullOrEmpty(oldValue))
            {
                return s;
            }

            var builder = new StringBuilder();
            int i = 0;

            while(true)
            {
                // search for next occurrence of oldValue
                var j = s.IndexOf(oldValue, i, comparisonType);

                if(j < 0)
                {
                    // not found, so we are done
                    break;
                }

                builder.Append(s, i, j - i); // chars up to found occurrence
                builder.Append(newValue); // the replacement

                // Continuing after the match means the replacement text is never searched again,
                // so replacing "a" with "aa" cannot loop.
                i = j + oldValue.Length; // set to first char after the occurrence
            }

            // append the rest
            builder.Append(s, i, s.Length - i);

            return builder.ToString();
        }

        public delegate string MacroDelegate(string s);

        /// <summary>
        /// Same as the three-argument overload, but throws away the flag that reports unresolved
        /// macros.
        /// </summary>
        public static string ReplaceMacros(string str, MacroDelegate macroDelegate)
        {
            bool failedMacros;
            return ReplaceMacros(str, macroDelegate, out failedMacros);
        }

        /// <summary>
        /// Scans once from left to right: "$$" yields one "$", "$(name)" is replaced by what
        /// macroDelegate returns for name, and '$' before any other character is copied with that
        /// character. Example with Root mapped to "C:": "Path $(Root)/$$x" gives "Path C:/$x".
        /// </summary>
        public static string ReplaceMacros(string str, MacroDelegate macroDelegate, out bool failedMacros)
        {
            StringBuilder builder = new StringBuilder("", str.Length * 2);
            failedMacros = false;

            for(int c = str.Length, i = 0; i < c; i++)
            {
                if(str[i] == '$')
                {
                    // A '$' as the last character is kept literally.
                    i++;

                    if(i >= c)
                    {
                        builder.Append('$');
                    }
                    else if(str[i] == '$')
                    {
                        builder.Append('$');
                    }
                    else if(str[i] == '(')
                    {
                        i++;
                        StringBuilder macro = new StringBuilder(50);

                        // An unclosed "$(abc" takes everything up to the end of the string as the
                        // macro name.
                        for(; i < c && str[i] != ')'; i++)
                        {
                            macro.Append(str[i]);
                        }

                        // Macro names are not nested: the text between "$(" and the first ')' is
                        // passed exactly as written.
                        string result = macroDelegate(macro.ToString());

                        // A null result keeps the original "$(name)" text in the output and sets
                        // failedMacros, so the caller can tell that some names were unresolved.
                        if(result == null)
                        {
                            failedMacros = true;
                            builder.AppendFormat("$({0})", macro);
                        }
                        else
                        {
                            builder.Append(result);
                        }
                    }
                    else
                    {
                        builder.Append('$');
                        builder.Append(str[i]);
                    }
                }
                else
                {
                    builder.Append(str[i]);
                }
            }

            return builder.ToString();
        }

        public static string ReplaceMacros(this string str, IDictionary<string, string> macros)
        {
            bool failedMacros;
            return ReplaceMacros(str, macros, out failedMacros);
        }

        /// <summary>
        /// Turns a missing dictionary key into a null delegate result, which is what marks the
        /// macro as failed.
        /// </summary>
        public static string ReplaceMacros(string str, IDictionary<string, string> macros, out bool failedMacros)
        {
            return ReplaceMacros(str, s => {
                string result;

                if(!macros.TryGetValue(s, out result))
                {
                    return null;
                }
               
                return result;
            }, out failedMacros);
        }

        /// <summary>
        /// Splits at separators that are not inside bracket pairs. parentheses lists pairs as an
        /// opener at an even index followed by its closer, e.g. "()[]". Example: "a,(b,c),d" with
        /// ',' and "()" gives "a", "(b,c)", "d".
        /// </summary>
        public static string[] SplitWithParentheses(string str, int startIndex, char seperator, string parentheses)
        {
            // One array holds both the separator positions found so far, at the front, and a stack
            // of open bracket indices stored right after them; a separator is only taken when the
            // stack is empty, so it overwrites a slot that is no longer in use.
            var indices = new int[ str.Length - startIndex ];
            int nextIndex = 0;
            int parenCount = 0;


            for(int i = startIndex; i < str.Length; i++)
            {
                char c = str[i];

                if(parenCount == 0 && seperator == c)
                {
                    indices[ nextIndex++ ] = i;
                    continue;
                }

                // is this character in the parentheses list
                int t = parentheses.IndexOf(c);

                // An opener pushes its index in parentheses; a closer pops only if it is the
                // partner of the top opener (its index is one higher), and any other closer is
                // ignored.
                if(t != -1)
                {
                    if((t & 1) == 0)
                    {
                        indices[ nextIndex + parenCount++ ] = t; // was a left side paren
                    }
                    else if(parenCount > 0 && indices[ nextIndex + (parenCount-1) ] + 1 == t) // does it match the last one at least
                    {
                        parenCount--; // was a right side paren
                    }
                }
            }

            if(nextIndex == 0) // no separators found
            {
                return new string[] { str.Substring(startIndex) };
            }

            var result = new string[ nextIndex + 1 ];
            // Starting one before startIndex makes the first piece begin exactly at startIndex.
            var last = startIndex-1;

            for(int i = 0; i < nextIndex; ++i)
            {
                result[ i ] = str.Substring(last + 1, indices[ i ] - last - 1);
                last = indices[ i ];
            }

            result[ nextIndex ] = str.Substring(last + 1);
            return result;
        }
        
        /// <summary>
        /// Turns an identifier into spaced words. "m_pNextItem" gives "Next Item", "HTTPServer"
        /// gives "HTTP Server", "myValue" gives "My Value", and '_' becomes a space.
        /// </summary>
        public static string NameToDisplayName(string name)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;

            if(name.StartsWith("m_"))
            {
                // After "m_", a lowercase run followed by a capital, such as the "p" in "m_pNext",
                // is skipped.
                for(i = 2; i < name.Length && char.IsLower(name[i]); i++) ;

                // If the lowercase run reaches the end or a '_', it is the word itself and is
                // kept: "m_count" gives "Count".
                if(i >= name.Length || name[i] == '_')
                {
                    i = 2;
                }
            }

            // letterCount is 0 at the start of a word, counts consecutive capitals, and is -1
            // after a lowercase letter.
            int letterCount = 0;

            for(; i < name.Length; i++)
            {
                char c = name[i];

                if(c == '_')
                {
                    result.Append(' ');
                    letterCount = 0;
                }
                else if(char.IsUpper(c))
                {
                    // NewWord<- or "ASingleLetter", insert space
                    if(letterCount <= 0 && result.Length > 0)
                    {
                        result.Append(' ');
                        letterCount = 0;
                    }

                    letterCount++;
                    result.Append(c);
                }
                else
                {
                    // After a run of capitals, the last capital starts the next word: in
                    // "HTTPServer" the 'e' moves the space in before 'S'.
                    if(letterCount > 1)
                    {
                        result.Insert(result.Length - 1, ' ');
                        result.Append(c);
                    }
                    else if(letterCount == 0)
                    {
                        result.Append(char.ToUpper(c));
                    }
                    else // if letterCount == 1
                    {
                        result.Append(c);
                    }

                    letterCount = -1;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Hours come from the total, so spans of a day or more keep counting up, e.g. 26:00:00.
        /// Milliseconds are added only when nonzero: 1 h 2 min 3.004 s gives "1:02:03.004" and 75 s
        /// gives "01:15".
        /// </summary>
        public static string FormatTimeSpan(TimeSpan ts)
        {
            int hours = (int)Math.Truncate(ts.TotalHours);
            int minutes = ts.Minutes;
            int seconds = ts.Seconds;
            int millis = ts.Milliseconds;
            string result;

            if(hours > 0)
            {
                result = String.Format("{0}:{1:D02}:{2:D02}", hours, minutes, seconds);
            }
            else
            {
                result = String.Format("{0:D02}:{1:D02}", minutes, seconds);
            }

            if(millis > 0)
            {
                result = String.Format("{0}.{1:D03}", result, millis);
            }
            return result;
        }

        /// <summary>
        /// Formats with up to maxDecimalPlaces digits and then drops trailing zeros, and the point
        /// too when nothing is left after it: 2.500 gives "2.5" and 3.000 gives "3". The trimming
        /// only happens when the formatted text contains '.'.
        /// </summary>
        public static string FormatFloat(float f, int maxDecimalPlaces)
        {
            string format = string.Format("F{0}", maxDecimalPlaces);
            string result = f.ToString(format);

            int decimal_index = result.IndexOf('.');
            if(decimal_index != -1)
            {
                int last_not_zero_index = result.Length - 1;
                // Walks back over zeros; at the point itself it moves one further, so the
                // following ++ leaves the cut right before the point. For "1.050" the walk stops
                // at '5' and the result is "1.05".
                for(; last_not_zero_index >= decimal_index; last_not_zero_index--)
                {
                    if((result[last_not_zero_index] != '0') && (last_not_zero_index != decimal_index))
                    {
                        break;
                    }
                }
                last_not_zero_index++;

                if(last_not_zero_index != result.Length)
                {
                    result = result.Substring(0, last_not_zero_index);
                }
            }

            return result;
        }


        public static string FormatDouble(double d, int maxDecimalPlaces)
        {
            return FormatNumber(d, maxDecimalPlaces);
        }


        private static string FormatNumber(object num, int maxDecimalPlaces)
        {
            // The doubled braces are literal braces, so 3 gives the composite format "{0:F3}".
            string format = string.Format("{{0:F{0}}}", maxDecimalPlaces);
            string result = string.Format(format, num);

            int decimal_index = result.IndexOf('.');
            if(decimal_index != -1)
            {
                int last_not_zero_index = result.Length - 1;
                for(; last_not_zero_index >= decimal_index; last_not_zero_index--)
                {
                    if((result[last_not_zero_index] != '0') && (last_not_zero_index != decimal_index))
                    {
                        break;
                    }
                }
                last_not_zero_index++;

                if(last_not_zero_index != result.Length)
                {
                    result = result.Substring(0, last_not_zero_index);
                }
            }

            return result;
        }

        /// <summary>
        /// Packs four characters into an int, the first one in the highest byte; each char is cast
        /// to a byte, so only its low 8 bits count.
        /// </summary>
        public static int StringToFourCC(string code)
        {
            G2Debug.Assert(code.Length == 4);
            int fourcc = 0;

            for(int i = 0; i < 4; i++)
            {
                fourcc <<= 8;
                fourcc += (Byte)code[i];
            }

            return fourcc;
        }


        /// <summary>
        /// Inverse of StringToFourCC: takes the low byte, puts it in front, and shifts right, so
        /// the last character comes out first and ends up last.
        /// </summary>
        public static string FourCCToString(int code)
        {
            string result = "";

            for(int i = 0; i < 4; i++)
            {
                result = ((char)(code & 0xFF)) + result;
                code = code >> 8;
            }

            return result;
        }

        /// <summary>
        /// Like string.Contains but with a chosen comparison; an empty toCheck gives true, because
        /// IndexOf finds it at 0.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        /// <summary>
        /// An empty string counts as whitespace, because All over no characters is true.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return (value == null || value.All(c => char.IsWhiteSpace(c)));
        }

        /// <summary>
        /// Uses the invariant culture, so "{0}".Fmt(1.5) gives "1.5" whatever the machine's
        /// culture.
        /// </summary>
        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Repeats until the length no longer changes, because one Replace pass only halves a run:
        /// ".*.*.*" becomes ".*.*" and then ".*".
        /// </summary>
        public static string SimplifyRegex(string pattern)
        {
            int originalLength;

            do
            {
                originalLength = pattern.Length;
                pattern = pattern.Replace(".*.*", ".*").Replace(".+.+", ".+");

            } while(pattern.Length != originalLength);

            return pattern;
        }

        public static string SimpleRegexToExtended(string simple)
        {
            // Backslashes are doubled first, so escapes added later are not doubled again; '.' is
            // escaped before '*' and '?' add their own dots. Example: "a*.txt" gives "a.*\.txt".
            return simple
                .Replace("\\", "\\\\")
                .Replace(".", "\\.")
                .Replace("*", ".*")
                .Replace("?", ".")
                .Replace("[", "\\[")
                .Replace("+", "\\+")
                .Replace("(", "\\(")
                .Replace(")", "\\)");
        }

        /// <summary>
        /// Converts to the system ANSI encoding in unmanaged memory and copies stringData.Length
        /// bytes out; the finally block frees that memory even when the copy throws.
        /// </summary>
        public static byte[] GetRawBytes(string stringData)
        {
            IntPtr unmanagedBytes = Marshal.StringToHGlobalAnsi(stringData);
            try
            {
                byte[] bytes = new byte[stringData.Length];
                Marshal.Copy(unmanagedBytes, bytes, 0, bytes.Length);

                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(unmanagedBytes);
            }
        }
        /// <summary>
        /// Title-cases each run of letters: the first letter of the run is upper-cased and the rest
        /// lower-cased, and any non-letter starts a new run. "hELLO wORLD-x" gives "Hello World-X".
        /// </summary>
        public static string Capitalize(IEnumerable<char> word)
        {
            var isFirst = false;
            var result = new StringBuilder();

            foreach(var letter in word)
            {
                if(!isFirst)
                {
                    if(char.IsLetter(letter))
                    {
                        isFirst = true;
                        result.Append(char.ToUpperInvariant(letter));
                    }
                    else
                    {
                        result.Append(letter);
                    }
                }
                else if(char.IsLetter(letter))
                {
                    result.Append(char.ToLowerInvariant(letter));
                }
                else
                {
                    isFirst = false;
                    result.Append(letter);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Only IPv4 text counts; a valid IPv6 address gives false.
        /// </summary>
        public static bool IsIpAddress(string value)
        {
            IPAddress temp;

            if(IPAddress.TryParse(value, out temp) && temp.AddressFamily == AddressFamily.InterNetwork)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops control characters below space except tab, line feed and carriage return.
        /// </summary>
        public static string SanitizeStringForXML(string text)
        {
            return new string(
                text
                .Where(c => c == '\t' || c == '\n' || c == '\r' || c >= ' ')
                .ToArray()
                );
        }

        public static string GetFormattedSizeString(long value)
        {
            var buffer = new StringBuilder();

            RENNOTIX.Tools.Base.NativeMethods.StrFormatByteSize(value, buffer, buffer.Capacity);

            return buffer.ToString();
        }
        /// <summary>
        /// With no format arguments, the instance method StringBuilder.AppendLine(string) is chosen
        /// instead, so the text is appended without formatting.
        /// </summary>
        public static void AppendLine(this StringBuilder sb, string format, params object[] args)
        {
            sb.AppendLine(string.Format(format, args));
        }

        /// <summary>
        /// The longest start the strings share that is made of whole parts, each ending in the
        /// separator ("A_B_" for "A_B_C" and "A_B_D"); "" when there is none.
        /// </summary>
        public static string GetCommonPrefix(IEnumerable<string> strings, char separator)
        {
            // The first string seeds the prefix and each later one can only shorten it, so the
            // result never depends on the order of the strings.
            string prefix = null;
            foreach (string s in strings)
            {
                if (prefix == null)
                {
                    prefix = s;
                    continue;
                }
                int length = 0;
                while (length < prefix.Length && length < s.Length && prefix[length] == s[length])
                    length++;
                prefix = prefix.Substring(0, length);
            }
            if (prefix == null)
                return "";
            // LastIndexOf gives -1 when the separator is absent, so the cut becomes length 0;
            // "A_BC" and "A_BD" share "A_B", which is cut back to "A_".
            return prefix.Substring(0, prefix.LastIndexOf(separator) + 1);
        }
    }
}
