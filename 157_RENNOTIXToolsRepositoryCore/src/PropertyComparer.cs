/*
 * Decides whether two IProperty values count as the same property. They must match on the
 * metadata-qualified name and the set-of-values flag, and optionally on value type. The hash code
 * follows the same choice of whether type counts. Two shared instances fix that choice so either
 * can be passed as an IEqualityComparer to collections or LINQ.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Repository.Core
{
    public class PropertyComparer : IEqualityComparer<IProperty>
    {
        public static bool Equals(IProperty x, IProperty y)
        {
            return Equals(x, y, TypeChangeHandling.TREAT_AS_DIFFERENCE);
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal; under DONT_TREAT_AS_DIFFERENCE, differing
        /// ValueType values still compare equal.
        /// </summary>
        public static bool Equals(IProperty x, IProperty y, TypeChangeHandling handling)
        {

            if (x != null)
            {
                return y != null
                    && x.MetaData.NameWithMetaData == y.MetaData.NameWithMetaData
                    && x.IsSetOfValues == y.IsSetOfValues
                    && (x.ValueType == y.ValueType || handling == TypeChangeHandling.DONT_TREAT_AS_DIFFERENCE);
            }
            else
            {
                return y == null;
            }
        }

        /// <summary>
        /// ValueType enters the hash only when type changes count, so properties that Equals treats
        /// as equal always produce the same hash.
        /// </summary>
        public static int GetHashCode(IProperty obj, TypeChangeHandling handling)
        {
            if (handling == TypeChangeHandling.DONT_TREAT_AS_DIFFERENCE)
                return obj.MetaData.NameWithMetaData.GetHashCode();
            else
                return obj.MetaData.NameWithMetaData.GetHashCode() ^ obj.ValueType.GetHashCode();
        }

        public enum TypeChangeHandling
        {
            TREAT_AS_DIFFERENCE,
            DONT_TREAT_AS_DIFFERENCE,
        }
        /// <summary>
        /// The private setter means only the two static instances below fix this mode.
        /// </summary>
        public TypeChangeHandling TypeChangeHandling_ { get; private set; }

        public static readonly PropertyComparer Instance = new PropertyComparer()
        {
            TypeChangeHandling_ = TypeChangeHandling.TREAT_AS_DIFFERENCE
        };
        /// <summary>
        /// Explicit implementation, so collections use this instance's mode while the static
        /// overloads take it as an argument.
        /// </summary>
        bool IEqualityComparer<IProperty>.Equals(IProperty x, IProperty y)
        {
            return PropertyComparer.Equals(x, y, this.TypeChangeHandling_);
        }
        int IEqualityComparer<IProperty>.GetHashCode(IProperty obj)
        {
            return GetHashCode(obj, this.TypeChangeHandling_);
        }

        public static readonly PropertyComparer TypeChangeIgnoringInstance = new PropertyComparer()
        {
            TypeChangeHandling_ = TypeChangeHandling.DONT_TREAT_AS_DIFFERENCE
        };
    }
}
