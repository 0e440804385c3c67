/*
 * Turns a free-text search string into case-insensitive compiled regexes. Bare words become
 * include patterns with * as a wildcard, words prefixed with - become exclude patterns, and
 * double-quoted text becomes one include pattern matched as a whole phrase. A single pass walks
 * the characters as a small state machine, collecting the current token in a buffer and flushing
 * it when a space, a closing quote or the end of the string ends it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;


namespace RENNOTIX.Tools.G2Utility
{
    public class SearchUtil
    {
        /// <summary>
        /// Tracks which kind of token is being collected; NoMode means the scan is between tokens.
        /// </summary>
        enum Mode { NoMode, IncludeMode, ExcludeMode, QuoteMode };


        /// <summary>
        /// Example: foo* -bar "baz qux" yields include patterns foo.* and (\b|_)baz\ qux(\b|_), and
        /// exclude pattern bar.
        /// </summary>
        public static void SearchPatternToRegexes(string searchPattern, out List<Regex> includeRegexes, out List<Regex> excludeRegexes)
        {
            List<string> includePatterns = new List<string>();
            List<string> excludePatterns = new List<string>();

            string searchPart = "";
            Mode mode = Mode.NoMode;
            // The loop runs one step past the last character, so index Length acts as an end
            // marker that flushes whatever token is still open.
            for (int i = 0; i < searchPattern.Length + 1; ++i)
            {
                switch (mode)
                {
                    case Mode.NoMode:
                        // At the end with no open token there is nothing to flush.
                        if (i == searchPattern.Length)
                        {
                            continue;
                        }

                        if (searchPattern[i] == '-')
                        {
                            mode = Mode.ExcludeMode;
                        }
                        else if (searchPattern[i] == '"')
                        {
                            mode = Mode.QuoteMode;
                        }
                        else if (searchPattern[i] == ' ')
                        {
                            mode = Mode.NoMode;
                        }
                        else
                        {
                            mode = Mode.IncludeMode;
                            // The first character of a bare word goes into the buffer; a later -
                            // or " inside the same word is taken literally.
                            searchPart += searchPattern[i];
                        }
                        break;
                    case Mode.IncludeMode:
                        if (i == searchPattern.Length || searchPattern[i] == ' ')
                        {
                            // Escaping turns * into \*, which is then replaced by .* so the star
                            // becomes a wildcard while every other character still matches
                            // literally.
                            searchPart = Regex.Escape(searchPart).Replace(Regex.Escape("*"), ".*");
                            includePatterns.Add(searchPart);
                            searchPart = "";
                            mode = Mode.NoMode;
                        }
                        else
                        {
                            searchPart += searchPattern[i];
                        }
                        break;
                    case Mode.ExcludeMode:
                        if (i == searchPattern.Length || searchPattern[i] == ' ')
                        {
                            searchPart = Regex.Escape(searchPart).Replace(Regex.Escape("*"), ".*");
                            // A lone - with nothing after it leaves an empty buffer and adds no
                            // pattern.
                            if (searchPart.Length > 0)
                            {
                                excludePatterns.Add(searchPart);
                            }
                            searchPart = "";
                            mode = Mode.NoMode;
                        }
                        else
                        {
                            searchPart += searchPattern[i];
                        }
                        break;
                    case Mode.QuoteMode:
                        // An unclosed quote runs to the end of the string and is still added.
                        if (i == searchPattern.Length || searchPattern[i] == '"')
                        {
                            searchPart = Regex.Escape(searchPart);
                            // Spaces inside the quotes are kept and * stays literal; on each side
                            // the phrase must sit at a word boundary or next to an underscore.
                            includePatterns.Add(@"(\b|_)" + searchPart + @"(\b|_)");
                            searchPart = "";
                            mode = Mode.NoMode;
                        }
                        else
                        {
                            searchPart += searchPattern[i];
                        }
                        break;
                }
            }

            includeRegexes = includePatterns.Select(s => new Regex(s, RegexOptions.IgnoreCase | RegexOptions.Compiled)).ToList();
            excludeRegexes = excludePatterns.Select(s => new Regex(s, RegexOptions.IgnoreCase | RegexOptions.Compiled)).ToList();
        }
    }
}
