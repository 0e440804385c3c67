/*
 * Parses text like "(a)=(1),(b)=(f(x))" into name/value pairs: a→"1", b→"f(x)". ParseAttributes
 * looks for each '(' that starts a name, then moves the shared cursor through '=', '(' and ','
 * with FindNextAttributeChar, and reads each part with GetAttributePart.
 */
using System.Linq;
using System.Text;

namespace RENNOTIX.Tools.G2Utility
{
    public static class TypeAttributesParser
    {
        public static MultiMap<string, string> ParseAttributes(string attributes)
        {
            var result = new MultiMap<string, string>();

            if(string.IsNullOrEmpty(attributes))
            {
                return result;
            }

            for(int cur = 0; cur < attributes.Length; )
            {
                // Characters before a name's '(' are skipped one at a time, so stray text between
                // entries is ignored.
                if(attributes[cur++] != '(')
                    continue;

                var fname = GetAttributePart(attributes, ref cur);
                FindNextAttributeChar(attributes, '=', ref cur);
                ++cur;
                FindNextAttributeChar(attributes, '(', ref cur);
                ++cur;
                var fvalue = GetAttributePart(attributes, ref cur);
                FindNextAttributeChar(attributes, ',', ref cur);
                ++cur;

                // Pairs with an empty name are dropped.
                if(!string.IsNullOrEmpty(fname))
                {
                    result.Add(fname, fvalue);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads up to the ')' that closes the current part, copying any nested pairs whole, and
        /// leaves index just past that ')'.
        /// </summary>
        private static string GetAttributePart(string attributes, ref int index)
        {
            var sb = new StringBuilder();
            int parens = 0;

            while(index < attributes.Length)
            {
                var c = attributes[index++];

                if(c == ')')
                {
                    if(parens == 0)
                        break;

                    sb.Append(c);
                    parens--;
                }
                else if(c == '(')
                {
                    sb.Append(c);
                    parens++;
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// When c is missing, index stops at the end and the caller's ++ moves it past the end,
        /// which ends the parse loop.
        /// </summary>
        private static bool FindNextAttributeChar(string attributes, char c, ref int index)
        {
            while(index < attributes.Length && attributes[index] != c)
            {
                ++index;
            }
            return index < attributes.Length;
        }
    }
}
