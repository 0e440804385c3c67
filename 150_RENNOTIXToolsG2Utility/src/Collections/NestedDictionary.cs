/*
 * Maps a primary and secondary key pair to a value through a dictionary of sub-dictionaries. A
 * lookup returns null when either key is missing, and writes create the sub-dictionary they need.
 * Removing the last entry of a sub-dictionary also drops its primary key. Enumeration yields a
 * fresh Triplet for each stored entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public class NestedDictionary<PrimaryKeyType, SecondaryKeyType, ValueType> : IEnumerable<NestedDictionary<PrimaryKeyType, SecondaryKeyType, ValueType>.Triplet> where ValueType : class, new()
    {
        /// <summary>
        /// Reading never creates anything: a missing primary key gives null here, and a missing
        /// secondary key gives the default from SecondaryDictionary's indexer.
        /// </summary>
        public ValueType this[PrimaryKeyType primaryKey, SecondaryKeyType secondaryKey]
        {
            get
            {
                var subDictionary = primaryDictionary.GetValueOrDefault(primaryKey);
                if (subDictionary != null)
                {
                    return subDictionary[secondaryKey];
                }
                return null;
            }
            set
            {
                // Writes go through the primary dictionary's GetValueOrAddNew, and the value is
                // stored into the sub-dictionary that call returns; a null value is stored as an
                // entry.
                var subDictionary = primaryDictionary.GetValueOrAddNew(primaryKey);
                subDictionary[secondaryKey] = value;
            }
        }

        public bool Contains(PrimaryKeyType primaryKey, SecondaryKeyType secondaryKey)
        {
            var subDictionary = primaryDictionary.GetValueOrDefault(primaryKey);
            return subDictionary != null && subDictionary.ContainsKey(secondaryKey);
        }

        public bool Contains(PrimaryKeyType primaryKey)
        {
            return primaryDictionary.ContainsKey(primaryKey);
        }

        /// <summary>
        /// A stored null counts as missing, so it is replaced by a new ValueType.
        /// </summary>
        public ValueType GetValueOrAddNew(PrimaryKeyType primaryKey, SecondaryKeyType secondaryKey)
        {
            var result = this[primaryKey, secondaryKey];
            if (result == null)
            {
                result = CreateValue(primaryKey, secondaryKey);
            }
            return result;
        }

        public void Clear()
        {
            primaryDictionary.Clear();
        }

        public bool IsEmpty()
        {
            // True when every sub-dictionary reports empty, and also when there are none.
            return primaryDictionary.Values.All(d => d.IsEmpty());
        }

        public int Count()
        {
            // Sums the entries of all sub-dictionaries, null values included; unlike a property,
            // this is recomputed on each call.
            return primaryDictionary.Values.Sum(d => d.Count);
        }

        public bool Remove(PrimaryKeyType t, SecondaryKeyType u)
        {
            SecondaryDictionary subDictionary;
            if (!primaryDictionary.TryGetValue(t, out subDictionary))
            {
                return false;
            }
            var success = subDictionary.Remove(u);
            // An emptied sub-dictionary is dropped so that Contains(primaryKey) stays false for
            // keys with no entries left.
            if (success && subDictionary.Count <= 0)
            {
                primaryDictionary.Remove(t);
            }
            return success;
        }

        public IEnumerator<Triplet> GetEnumerator()
        {
            return Triplets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A detached snapshot: assigning its fields does not change the dictionary.
        /// </summary>
        public class Triplet
        {
            public PrimaryKeyType PrimaryKey;
            public SecondaryKeyType SecondaryKey;
            public ValueType Value;
        }

        public IEnumerable<ValueType> Values
        {
            get
            {
                return primaryDictionary.Values.SelectMany(o => o.Values);
            }
        }

        /// <summary>
        /// Sorts a new list, so callers may change it freely; Compare can be overridden to set the
        /// order.
        /// </summary>
        public IEnumerable<ValueType> SortedValues
        {
            get
            {
                var elementList = Values.ToList();
                elementList.Sort(Compare);
                return elementList;
            }
        }

        protected virtual int Compare(ValueType a, ValueType b)
        {
            // With the default comparer, ValueType has to be comparable or the sort fails.
            return Comparer<ValueType>.Default.Compare(a, b);
        }

        public IEnumerable<Triplet> Triplets
        {
            get
            {
                // Lazy iterator: the dictionaries are read only while the caller enumerates, so
                // changing them mid-enumeration makes the Dictionary enumerator throw.
                foreach (var primary in primaryDictionary)
                {
                    foreach (var secondary in primary.Value)
                    {
                        yield return new Triplet()
                        {
                            PrimaryKey = primary.Key,
                            SecondaryKey = secondary.Key,
                            Value = secondary.Value,
                        };
                    }
                }
            }
        }

        private ValueType CreateValue(PrimaryKeyType primaryKey, SecondaryKeyType secondaryKey)
        {
            var newValue = new ValueType();
            this[primaryKey, secondaryKey] = newValue;
            return newValue;
        }

        private readonly Dictionary<PrimaryKeyType, SecondaryDictionary> primaryDictionary =
            new Dictionary<PrimaryKeyType, SecondaryDictionary>();

        /// <summary>
        /// Its new indexer returns the default for a missing key instead of throwing, but only when
        /// called through the SecondaryDictionary type, as the outer class does.
        /// </summary>
        private class SecondaryDictionary : Dictionary<SecondaryKeyType, ValueType>
        {
            public new ValueType this[SecondaryKeyType secondaryKey]
            {
                get
                {
                    return this.GetValueOrDefault(secondaryKey);
                }
                set
                {
                    base[secondaryKey] = value;
                }
            }
        }
    }
}
