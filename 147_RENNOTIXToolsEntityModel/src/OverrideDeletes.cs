using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// A set of <see cref="EntityID"/>s that represents entities which should be deleted
    /// as an override.
    /// 
    /// This collection is backed by a <see cref="HashSet{EntityID}"/>.
    /// </summary>
	public class OverrideDeletes : ISet<EntityID>
	{
		#region Constructors

        /// <summary>
        /// Creates a new empty collection of overrides.
        /// </summary>
        public OverrideDeletes()
        {
        }

        /// <summary>
        /// Creates a new collection of deletes that includes the
        /// specified entity IDs.
        /// </summary>
        /// <param name="deletes_">
        /// The entity IDs that should be deleted.
        /// </param>
        public OverrideDeletes(IEnumerable<EntityID> deletes_)
        {
            CollectionUtil.AddRange(deletes, deletes_);
        }

        /// <summary>
        /// Creates a new collection of deletes from the deletes in the specified
        /// collection of OverrideDeletes.
        /// </summary>
        public OverrideDeletes(IEnumerable<OverrideDeletes> deletes_)
            : this(deletes_.SelectMany(d => d.deletes))
        {
        }
		#endregion

        #region IEnumerable<PropertyOverride> Members

        /// <summary>
        /// Creates an <see cref="IEnumerator<T>"/> of <see cref="EntityID"/>s from
        /// the collection.
        /// </summary>
        /// <returns>
        /// The enumerator.
        /// </returns>
        public IEnumerator<EntityID> GetEnumerator()
        {
            return deletes.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable<KeyValuePair<EntityPath,PropertyOverride>> Members

        /// <summary>
        /// Gets the deletes sorted lexigraphhically by entity path.
        /// </summary>
        public IEnumerable<EntityID> SortedValues
        {
            get
            {
                // Copies into a new list each time it is read, so changing the set later does not
                // affect a list already returned.
                List<EntityID> values = deletes.ToList();
                values.Sort(Compare);
                return values;
            }
        }

        #endregion

        #region ISet<PropertyOverride> Members

        /// <summary>
        /// Adds the specified <see cref="EntityID"/> to the set of deletes.
        /// </summary>
        /// <param name="item">
        /// The <see cref="EntityID"/> to add. </param>
        /// <returns>
        /// <code>true</code> if the item was added; <code>false</code> if it was already present.
        /// </returns>
        public bool Add(EntityID item)
        {
            return deletes.Add(item);
        }


        /// <summary>
        /// Adds the specified <see cref="EntityID"/>s to the set of deletes.
        /// </summary>
        /// <param name="other">
        /// The items to add.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// if <code>other</code> is <code>null</code>.
        /// </exception>
        public void UnionWith(IEnumerable<EntityID> other)
        {
            deletes.UnionWith(other);
        }

        /// <summary>
        /// Modifies this <see cref="HashSet<T>"/> object to contain only elements that are present in that object and in the specified
        /// collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public void IntersectWith(IEnumerable<EntityID> other)
        {
            deletes.IntersectWith(other);
        }

        /// <summary>
        /// Removes all of the items in the specified collection from this collection.
        /// </summary>
        /// <param name="other">The items to remove.</param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public void ExceptWith(IEnumerable<EntityID> other)
        {
            deletes.ExceptWith(other);
        }

        /// <summary>
        /// Modifies this <see cref="HashSet<T>"/> object to contain only elements that are present either in that object or in the specified
        /// collection, but not both.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public void SymmetricExceptWith(IEnumerable<EntityID> other)
        {
            deletes.SymmetricExceptWith(other);
        }

        /// <summary>
        /// Determines whether a <see cref="HashSet<T>"/> object is a subset of the specified collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool IsSubsetOf(IEnumerable<EntityID> other)
        {
            return deletes.IsSubsetOf(other);
        }

        /// <summary>
        /// Determines whether a <see cref="HashSet<T>"/> object is a superset of the specified collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool IsSupersetOf(IEnumerable<EntityID> other)
        {
            return deletes.IsSupersetOf(other);
        }

        /// <summary>
        /// Determines whether a <see cref="HashSet<T>"/> object is a proper superset of the specified collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool IsProperSupersetOf(IEnumerable<EntityID> other)
        {
            return deletes.IsProperSupersetOf(other);
        }

        /// <summary>
        /// Determines whether a <see cref="HashSet<T>"/> object is a proper subset of the specified collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool IsProperSubsetOf(IEnumerable<EntityID> other)
        {
            return deletes.IsProperSubsetOf(other);
        }

        /// <summary>
        /// Determines whether the current <see cref="HashSet<T>"/> object and a specified collection share common elements.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool Overlaps(IEnumerable<EntityID> other)
        {
            return deletes.Overlaps(other);
        }

        /// <summary>
        /// Determines whether a <see cref="HashSet<T>"/> object and the specified collection contain the same elements.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current <see cref="HashSet<T>"/> object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <code>other</code> is <code>null</code>.
        /// </exception>
        public bool SetEquals(IEnumerable<EntityID> other)
        {
            return deletes.SetEquals(other);
        }
        #endregion

        #region ICollection<PropertyOverride> Members

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            deletes.Clear();
        }

        /// <summary>
        /// Determines whether a value exists in the <see cref="HashSet<T>"/>
        /// using the default equality comparer.
        /// </summary>
        /// <param name="item">
        /// The item to locate in the <see cref="HashSet<T>"/>.
        /// </param>
        public bool Contains(EntityID item)
        {
            return deletes.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="HashSet<T>"/> object to an array, starting at the specified array index.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(EntityID[] array, int arrayIndex)
        {
            deletes.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>
        /// <code>true</code> if <code>item</code> was successfully found and removed from the collection. Otherwise, <code>false</code>.
        /// </returns>
        public bool Remove(EntityID item)
        {
            return deletes.Remove(item);
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return deletes.Count; }
        }

        /// <summary>
        /// Gets value indicating if this collection is read only.
        /// </summary>
        bool System.Collections.Generic.ICollection<EntityID>.IsReadOnly
        {
            get { return ((ICollection<EntityID>)deletes).IsReadOnly; }
        }

        /// <summary>
        /// Explicit ICollection.Add drops the bool result that tells whether the ID was new.
        /// </summary>
        void System.Collections.Generic.ICollection<EntityID>.Add(EntityID item)
        {
            deletes.Add(item);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Compares two entity IDs.
        /// </summary>
        /// <param name="a">first value.</param>
        /// <param name="b">second value.</param>
        /// <returns>
        /// 0: if a==b
        /// >0: if a>b
        /// <0: if a<b
        /// </returns>
        protected int Compare(EntityID a, EntityID b)
        {
            // Sorts by the string form, ignoring case, so "A/b" and "a/B" compare as equal and
            // their relative order is not guaranteed.
            return string.Compare(a.ToString(), b.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion


        private readonly HashSet<EntityID> deletes = new HashSet<EntityID>();
	}
}
