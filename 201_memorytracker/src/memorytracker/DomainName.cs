/*
 * DomainName holds a sequence of label strings and compares names label by label. The hash is
 * computed once at construction from each label's string hash and cached. The computation runs
 * through a static Hasher that all instances share and that is reset on each computation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace memorytracker
{
    public class DomainName : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<string>
    {
        private static Hasher hasher = new Hasher();

        private readonly string[] parts;
        private readonly int hashCode;

        /// <summary>
        /// Concatenates the parts of the first numGroups entries in order. For example, groups
        /// ["com"] and ["example","www"] give ["com","example","www"]. Every entry read must be
        /// non-null.
        /// </summary>
        public DomainName(ref DomainName[] partGroups, int numGroups)
        {
            int numParts = 0;
            for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
                numParts += partGroups[groupIndex].parts.Length;

            parts = new string[numParts];

            int destinationIndex = 0;
            for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
            {
                int length = partGroups[groupIndex].parts.Length;
                Array.Copy(partGroups[groupIndex].parts, 0, parts, destinationIndex, length);
                destinationIndex += length;
            }

            hashCode = ComputeHashCode(parts);
        }

        public DomainName(params string[] parts)
        {
            // The caller's array is stored by reference, so changing it afterwards alters equality
            // and ToString but not the cached hash.
            this.parts = parts;
            hashCode = ComputeHashCode(parts);
        }

        /// <summary>
        /// Index 0 is the top level, so parts run from the TLD inward. An empty name throws here.
        /// </summary>
        public string TopLevelDomainName { get { return parts[0]; } }
        public int Length { get { return parts.Length; } }
        public string this[int partIndex] { get { return parts[partIndex]; } }

        public override bool Equals(object obj)
        {
            return (obj is DomainName) && Equals((DomainName)obj);
        }
        public bool Equals(DomainName obj)
        {
            // Labels are compared in order and case-sensitively. A null argument throws.
            return parts.SequenceEqual<string>(obj.parts);
        }
        public override int GetHashCode()
        {
            return hashCode;
        }
        public override string ToString()
        {
            return string.Join(".", parts);
        }

        public static bool operator ==(DomainName a, DomainName b)
        {
            if (Object.ReferenceEquals(a, b))
                return true;
            // The casts to object keep these null checks from calling this operator again.
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }
        public static bool operator !=(DomainName a, DomainName b)
        {
            return !(a == b);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<string>)this.parts).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static int ComputeHashCode(string[] parts)
        {
            // Reset is required because the static hasher keeps state from the previous
            // computation.
            hasher.Reset();
            foreach (string part in parts)
                hasher.Append(part.GetHashCode());
            return hasher.Value;
        }
    }
}
