/*
 * Interns resource-version pairs so that each distinct ResourceID and MD5 combination maps to one
 * shared instance, which lets equality be a plain reference check. Create builds a candidate,
 * looks it up in a locked static cache keyed by value, and returns the stored instance when one
 * exists. FromString parses the ResourceID*MD5 text produced by ToString and routes the result
 * through Create.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// ResourceVersionIDs store a ResourceID as well as the MD5 of an asset. Each ResourceVersionID is unique.
    /// </summary>
    public class ResourceVersionID
    {
        public ResourceID ID { get; private set; }
        public MD5 MD5 { get; private set;  }

        private ResourceVersionID(ResourceID id, MD5 md5)
        {
            ID = id;
            MD5 = md5;
        }

        /// <summary>
        /// Entries are never removed, so every interned instance stays alive for the rest of the
        /// process.
        /// </summary>
        private static readonly Dictionary<ResourceVersionID, ResourceVersionID> Cache = new Dictionary<ResourceVersionID, ResourceVersionID>(new CacheComparer());

        /// <summary>
        /// Compares by value, unlike the class's own Equals, so a lookup finds an existing instance
        /// built from equal parts.
        /// </summary>
        private class CacheComparer : IEqualityComparer<ResourceVersionID>
        {
            public bool Equals(ResourceVersionID a, ResourceVersionID b)
            {
                return (a.ID == b.ID && a.MD5 == b.MD5);
            }
            public int GetHashCode(ResourceVersionID rvid)
            {
                return rvid.GetHashCode();
            }
        }

        /// <summary>
        /// Factory constructor for ResourceVersionIDs.
        /// </summary>
        public static ResourceVersionID Create(ResourceID rid, MD5 md5)
        {
            // A fresh candidate is always built; it is discarded when an equal one is already
            // cached.
            var rvid = new ResourceVersionID(rid, md5);

            ResourceVersionID cached_id;

            // The lock makes lookup and insert one step, so two threads creating the same pair get
            // the same instance.
            lock (Cache)
            {
                if (Cache.TryGetValue(rvid, out cached_id))
                    return cached_id;

                Cache.Add(rvid, rvid);

                return rvid;
            }
        }

        /// <summary>
        /// A string in the form ResourceID*MD5
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}*{1}", ID, MD5.CompactStringRepresentation());
        }

        public override bool Equals(Object obj)
        {
            // Reference equality works as value equality only because the private constructor
            // forces instances through Create, which interns them.
            return Object.ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode() ^ MD5.GetHashCode();
        }

        public static bool operator==(ResourceVersionID a, ResourceVersionID b)
        {
            return Object.ReferenceEquals(a, b);
        }

        public static bool operator!=(ResourceVersionID a, ResourceVersionID b)
        {
            return (!(a == b));
        }

        /// <summary>
        /// Equivalent to FromString(s, out rid, out md5) followed by Create(rid, md5)
        /// </summary>
        public static ResourceVersionID FromString(string s)
        {
            ResourceID rid;
            MD5 md5;

            FromString(s, out rid, out md5);

            return Create(rid, md5);
        }

        /// <summary>
        /// Converts a string version '[ResourceID]*[MD5]' to individual variables.
        /// </summary>
        public static void FromString(string s, out ResourceID rid, out MD5 md5)
        {
            // Splits at the first asterisk, so "a*b*c" gives ResourceID text "a" and MD5 text
            // "b*c"; with no asterisk sep is -1 and Substring throws ArgumentOutOfRangeException.
            var sep = s.IndexOf('*');

            rid = ResourceID.CreateUniqueFromURI(s.Substring(0, sep));

            if (!rid.IsValid)
                throw new FormatException(String.Format("Could not convert string '{0}' to ResourceVersionID. '{1}' is not a valid ResourceID", s, s.Substring(0,sep)));

            md5 = MD5.FromCompactStringRepresentation(s.Substring(sep + 1));
        }
    }
}
