using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// This class encapsulates constraints to the structure of a <see cref="G2Utility.ResourceID"/>'s resource type. For example,
    /// a src-to-dest constraint might be set up like so: resource.animlib --> resource.animfileres. This allows the editing
    /// experience to adapt to possible values of the rTID properties.
    /// </summary>
    public class ResourceIDTypeConstraints
    {
        /// <summary>
        /// Parse always returns a new instance. Only Empty returns this shared one.
        /// </summary>
        private static readonly ResourceIDTypeConstraints empty = new ResourceIDTypeConstraints();

        /// <summary>
        /// Maps a source type to its allowed destination types. Parse keeps each list free of
        /// duplicates and never adds an empty list.
        /// </summary>
        private readonly Dictionary<string, List<string>> types = new Dictionary<string, List<string>>();

        private ResourceIDTypeConstraints()
        {
        }

        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return types.Count == 0;
            }
        }

        /// <summary>
        /// Determines whether a user needs resource type input to disambiguate the desired output type constraints.
        /// Returns true whenever there are more than one types to decide on.
        /// </summary>
        public bool SelectorNeeded
        {
            get
            {
                // A selector is needed if a source has several destinations, or a single
                // destination different from itself. "a,a" alone needs none. "a,b" or "a,a;a,b"
                // does.
                foreach (string source in types.Keys)
                {
                    List<string> destinations = types[source];
                    // Every list holds at least one entry, because Parse only adds a key along
                    // with a destination, so index 0 exists.
                    if (destinations.Count > 1 || destinations[0] != source)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="source"/> type is allowed.
        /// </summary>
        /// <param name="source">The source type for a <see cref="ResourceID"/>, such as <code>animfileres</code> or <code>service</code>.</param>
        public bool IsSourceAllowed(string source)
        {
            // No constraints at all means any source is allowed.
            return types.Count == 0 || types.ContainsKey(source);
        }

        /// <summary>
        /// Gets all possible destinations for a given source resource type.
        /// </summary>
        /// <param name="source">The <see cref="ResourceID"/> source type, such as <code>animfileres</code></param>
        /// <returns>A list of all possible destination resource types allowed by these constraints. Will always return a non-null value.</returns>
        public IList<string> GetDestinations(string source)
        {
            // An unknown source throws KeyNotFoundException. Check with IsSourceAllowed first when
            // constraints exist.
            return new ReadOnlyCollection<string>(types[source]);
        }

        /// <summary>
        /// Overridden from <see cref="Object}.Equals"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ResourceIDTypeConstraints)
            {
                ResourceIDTypeConstraints other = (ResourceIDTypeConstraints)obj;
                if (other.types.Count == types.Count)
                {
                    // Sources are matched by key. Destination lists are compared by contents,
                    // ignoring order.
                    foreach (string sourceType in types.Keys)
                    {
                        List<string> otherDestinations;
                        if (!other.types.TryGetValue(sourceType, out otherDestinations) ||
                            !CollectionsEqual(otherDestinations, types[sourceType])
                        )
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Overridden from <see cref="Object}.GetHashCode"/>
        /// </summary>
        public override int GetHashCode()
        {
            // Uses XOR, so the result does not depend on key or list order. This is consistent
            // with Equals ignoring order.
            int hashCode = 0;
            foreach (string sourceType in types.Keys)
            {
                hashCode ^= sourceType.GetHashCode();
                foreach (string destType in types[sourceType])
                {
                    hashCode ^= destType.GetHashCode();
                }
            }

            return hashCode;
        }

        private static bool CollectionsEqual<T>(ICollection<T> collection1, ICollection<T> collection2)
        {
            // The count check plus the contains check is enough here because Parse never stores
            // duplicate destinations.
            if (collection1.Count != collection2.Count)
            {
                return false;
            }

            foreach (T elem in collection1)
            {
                if (!collection2.Contains(elem))
                {
                    return false;
                }
            }

            return true;
        }

        public static ResourceIDTypeConstraints Empty
        {
            get
            {
                return empty;
            }
        }

        public static ResourceIDTypeConstraints Parse(string resourceTypeConstraintValue)
        {
            ResourceIDTypeConstraints constraints = new ResourceIDTypeConstraints();
            // A null string yields a new empty instance, which allows every source.
            if (resourceTypeConstraintValue == null)
            {
                return constraints;
            }

            bool hasErrors = false;

            // Rules are separated by ';' and each is "source,dest". For example,
            // "animlib,animfileres; animlib,animlib" gives animlib mapped to [animfileres,
            // animlib].
            foreach (string rule in resourceTypeConstraintValue.Split(';'))
            {
                string[] component = rule.Trim().Split(',');
                // Any segment without exactly one comma is skipped, including the empty segment
                // after a trailing ';'. It still marks the whole string as erroneous.
                if (component.Length == 2)
                {
                    string sourceType = component[0].Trim();
                    string destType = component[1].Trim();

                    List<string> destTypes;
                    if (!constraints.types.TryGetValue(sourceType, out destTypes))
                    {
                        destTypes = new List<string>();
                        constraints.types.Add(sourceType, destTypes);
                    }

                    if (!destTypes.Contains(destType))
                    {
                        destTypes.Add(destType);
                    }
                }
                else
                {
                    hasErrors = true;
                }
            }

            // A single trace covers the whole string. Valid rules parsed from it are still
            // returned.
            if (hasErrors)
            {
                TraceSink.TraceError("Editor", "Invalid ResourceType constraint found: " + resourceTypeConstraintValue);
            }

            return constraints;
        }
    }
}
