/*
 * ParseConfiguration fills the domain list and the ordered rule list. GetDomainID then walks a
 * stack's frames, matches each frame's symbol against the rules and caches the result per address.
 * GetFullDomainName turns the returned index back into a name. Domain IDs are indexes into the
 * domain list, whose entry 0 is "Other".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace memorytracker
{
    /// <summary>
    /// Sorts call stacks into code domains. The configuration (DomainMemoryConfig.txt) has a rule a
    /// line, "Domain/Sub Domain = symbol text", '#' starting a comment line: a stack belongs to the
    /// domain of the first rule whose text is part of one of its frames' symbols, leaf frame first;
    /// a stack no rule matches belongs to "Other".
    /// </summary>
    public sealed class DomainStatistics
    {
        private const int OTHER_DOMAIN_ID = 0;

        private readonly List<KeyValuePair<string, DomainName>> rules = new List<KeyValuePair<string, DomainName>>();
        /// <summary>
        /// Entry 0 is what OTHER_DOMAIN_ID indexes; parsed domains are appended after it.
        /// </summary>
        private readonly List<DomainName> domains = new List<DomainName> { new DomainName("Other") };
        private readonly Dictionary<ulong, int> addressCache = new Dictionary<ulong, int>();

        public void ParseConfiguration(string path)
        {
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                ++lineNumber;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                int separator = line.IndexOf('=');
                // A line with no '=', or one that starts with '=', gives an empty domain and so
                // fails below.
                string domain = separator > 0 ? line.Substring(0, separator).Trim() : string.Empty;
                string symbolText = separator > 0 ? line.Substring(separator + 1).Trim() : string.Empty;
                if (domain.Length == 0 || symbolText.Length == 0)
                    throw new FormatException(string.Format("{0}({1}): expected \"Domain/Sub Domain = symbol text\".", path, lineNumber));

                // Empty parts are dropped, so "Render//Mesh" and "Render/Mesh" give the same
                // parts.
                var domainName = new DomainName(domain.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                int index = domains.IndexOf(domainName);
                if (index < 0)
                    domains.Add(domainName);
                rules.Add(new KeyValuePair<string, DomainName>(symbolText, domainName));
            }
        }

        public void ResetAddressCache()
        {
            addressCache.Clear();
        }

        public int GetDomainID(ulong[] frames, Func<ulong, string> findSymbolByAddress)
        {
            foreach (ulong frame in frames)
            {
                int domainID;
                // A cached 0 means this frame matches no rule, so the loop goes on to the next
                // frame.
                if (!addressCache.TryGetValue(frame, out domainID))
                {
                    domainID = OTHER_DOMAIN_ID;
                    string symbol = findSymbolByAddress(frame) ?? string.Empty;
                    foreach (var rule in rules)
                    {
                        if (symbol.Contains(rule.Key))
                        {
                            domainID = domains.IndexOf(rule.Value);
                            break;
                        }
                    }
                    // The cache is keyed only by address, so after rules are added
                    // ResetAddressCache must be called or old IDs are kept.
                    addressCache[frame] = domainID;
                }

                // Example: frames [a, b], where a matches no rule and b matches a rule for
                // "Render/Mesh", so b's domain index is returned.
                if (domainID != OTHER_DOMAIN_ID)
                    return domainID;
            }

            return OTHER_DOMAIN_ID;
        }

        public DomainName GetFullDomainName(int domainID)
        {
            return domains[domainID];
        }
    }
}
