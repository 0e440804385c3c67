using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
    /// <summary>
    /// List with equality defined to equal that of every contained element in same order.
    /// </summary>
    /// <remarks>
    /// Useful for ensuring that sets of connections are identical, not just object references.
    /// </remarks>
    sealed class ByValueList<T> : List<T>
        where T : class
    {
        /// <summary>
        /// Copies the given elements; later changes to the source collection do not affect this
        /// list.
        /// </summary>
        public ByValueList(IEnumerable<T> collection) : base(collection)
        {
        }

        public override bool Equals(object obj)
        {
            ByValueList<T> other = obj as ByValueList<T>;
            // Null or a non-ByValueList object never matches; elements are compared pairwise with
            // their own Equals, in order.
            return other != null && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            // Hash is built from the elements so lists equal under Equals hash alike.
            Hasher hasher = new Hasher();
            hasher.AppendObjects(this);
            return hasher.Value;
        }
    }
}
