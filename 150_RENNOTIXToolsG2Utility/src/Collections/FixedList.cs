/*
 * Defines FixedList, a List<T> subclass with a second type argument that names a length through a
 * marker class, plus the Size_1 to Size_82 marker classes, each of which reports one constant
 * length through IHasSize. FixedList keeps List<T>'s storage, reads and indexer. It redeclares the
 * adding and removing methods so that, when called on a FixedList reference, they only pass a
 * message to G2Debug.Fail and leave the contents alone. The marker classes hold no state, and
 * their only member is Size. The element count is therefore set by what the constructor is given
 * and by calls made through a base-typed reference.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections {
    /// <summary>
    /// A list with a fixed size and data type.
    /// 
    /// TSize must be a unique type to define the fixed size.
    /// One can be defined using the Size_N types 
    /// (where N is a integer, Size_10 is size ten while Size_1 is size one).
    /// Or you can define your own by implementing IHasSize.
    /// 
    /// It *does not* prevent Capacity from being changed.
    /// Because FixedList is a type of List.
    /// </summary>
    public class FixedList<T, TSize> : List<T> {
        /// <summary>
        /// A list made here has Count 0. None of the methods below add to it when they are called
        /// on a FixedList reference, so it stays empty unless it is reached as a List&lt;T&gt; or
        /// through an interface.
        /// </summary>
        public FixedList() {}
        /// <summary>
        /// Copies the elements of collection in order, so Count equals that collection's length.
        /// For example, three items give Count 3 whether TSize is Size_3 or Size_10, because TSize
        /// plays no part in construction.
        /// </summary>
        public FixedList(IEnumerable<T> collection) : base(collection) {}
        /// <summary>
        /// The capacity only reserves storage, as in List&lt;T&gt;, and Count starts at 0. For
        /// example, new FixedList&lt;int, Size_5&gt;(5) holds no elements yet. A negative capacity
        /// makes List&lt;T&gt; throw ArgumentOutOfRangeException.
        /// </summary>
        public FixedList(int capacity) : base(capacity) {}

        #region Operations to grow the List are not allowed.
        /// <summary>
        /// List&lt;T&gt; methods are not virtual, so this method and the ones below hide them
        /// rather than override them. A call through a FixedList reference lands here, while the
        /// same call through List&lt;T&gt;, IList&lt;T&gt; or ICollection&lt;T&gt; reaches the base
        /// method and changes the list. No base call is made, so the item is dropped and Count
        /// stays the same.
        /// </summary>
        public void Add(T item) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// The collection is never enumerated or stored, so its contents and whether it is null
        /// make no difference here.
        /// </summary>
        public void AddRange(IEnumerable<T> collection) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// Clear only shrinks the list, yet it is blocked alongside the growing operations, so this
        /// region guards the element count in both directions. Existing elements can still be
        /// replaced in place through the inherited indexer, which leaves Count unchanged.
        /// </summary>
        public void Clear() {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// The index is not checked against Count here, so an out-of-range index reaches
        /// G2Debug.Fail instead of the ArgumentOutOfRangeException that List&lt;T&gt;.Insert would
        /// raise.
        /// </summary>
        public void Insert(int index, T item) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// Neither index nor collection is read. Whatever their values, the call ends at
        /// G2Debug.Fail with the list unchanged.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// List&lt;T&gt;.Remove returns bool, but this version returns void. A caller holding a
        /// FixedList reference gets no found-or-not result, and no element is searched for.
        /// </summary>
        public void Remove(T item) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// The match predicate is never invoked. Unlike List&lt;T&gt;.RemoveAll, no count of
        /// removed items is returned to the caller.
        /// </summary>
        public void RemoveAll(System.Predicate<T> match) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// The index is not validated. Even a position past the end leaves the list as it was and
        /// only reports through G2Debug.Fail.
        /// </summary>
        public void RemoveAt(int index) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        /// <summary>
        /// Neither index nor count is range-checked, so a zero or negative count also ends at
        /// G2Debug.Fail with no removal.
        /// </summary>
        public void RemoveRange(int index, int count) {
            G2Debug.Fail("FixedList: Invalid Operation");
        }
        #endregion
    }

    #region Size_N Implementation Classes

        /// <summary>
        /// Each Size_N is a distinct class whose read-only Size getter returns the constant N.
        /// Because the classes are distinct, FixedList&lt;float, Size_3&gt; and FixedList&lt;float,
        /// Size_4&gt; are different closed types that cannot be assigned to each other. The
        /// Serializable attribute lets instances pass through serializers that honour it.
        /// </summary>
        [System.Serializable] public class Size_1 : IHasSize { public int Size { get { return 1; } } }
        [System.Serializable] public class Size_2 : IHasSize { public int Size { get { return 2; } } }
        [System.Serializable] public class Size_3 : IHasSize { public int Size { get { return 3; } } }
        [System.Serializable] public class Size_4 : IHasSize { public int Size { get { return 4; } } }
        [System.Serializable] public class Size_5 : IHasSize { public int Size { get { return 5; } } }
        [System.Serializable] public class Size_6 : IHasSize { public int Size { get { return 6; } } }
        [System.Serializable] public class Size_7 : IHasSize { public int Size { get { return 7; } } }
        [System.Serializable] public class Size_8 : IHasSize { public int Size { get { return 8; } } }
        [System.Serializable] public class Size_9 : IHasSize { public int Size { get { return 9; } } }
        /// <summary>
        /// Size_10 returns 10. Across this region the number in the class name always matches the
        /// value its Size getter returns.
        /// </summary>
        [System.Serializable] public class Size_10 : IHasSize { public int Size { get { return 10; } } }
        [System.Serializable] public class Size_11 : IHasSize { public int Size { get { return 11; } } }
        [System.Serializable] public class Size_12 : IHasSize { public int Size { get { return 12; } } }
        [System.Serializable] public class Size_13 : IHasSize { public int Size { get { return 13; } } }
        [System.Serializable] public class Size_14 : IHasSize { public int Size { get { return 14; } } }
        [System.Serializable] public class Size_15 : IHasSize { public int Size { get { return 15; } } }
        [System.Serializable] public class Size_16 : IHasSize { public int Size { get { return 16; } } }
        [System.Serializable] public class Size_17 : IHasSize { public int Size { get { return 17; } } }
        [System.Serializable] public class Size_18 : IHasSize { public int Size { get { return 18; } } }
        [System.Serializable] public class Size_19 : IHasSize { public int Size { get { return 19; } } }
        /// <summary>
        /// Size_20 returns 20. A marker holds no fields, so creating or serializing one carries
        /// nothing but its type.
        /// </summary>
        [System.Serializable] public class Size_20 : IHasSize { public int Size { get { return 20; } } }
        [System.Serializable] public class Size_21 : IHasSize { public int Size { get { return 21; } } }
        [System.Serializable] public class Size_22 : IHasSize { public int Size { get { return 22; } } }
        [System.Serializable] public class Size_23 : IHasSize { public int Size { get { return 23; } } }
        [System.Serializable] public class Size_24 : IHasSize { public int Size { get { return 24; } } }
        [System.Serializable] public class Size_25 : IHasSize { public int Size { get { return 25; } } }
        [System.Serializable] public class Size_26 : IHasSize { public int Size { get { return 26; } } }
        [System.Serializable] public class Size_27 : IHasSize { public int Size { get { return 27; } } }
        /// <summary>
        /// Size_82 is the largest marker in this region. A length above 82 needs another class that
        /// implements IHasSize.
        /// </summary>
        [System.Serializable] public class Size_28 : IHasSize { public int Size { get { return 28; } } }
        [System.Serializable] public class Size_29 : IHasSize { public int Size { get { return 29; } } }
        [System.Serializable] public class Size_30 : IHasSize { public int Size { get { return 30; } } }
        [System.Serializable] public class Size_31 : IHasSize { public int Size { get { return 31; } } }
        [System.Serializable] public class Size_32 : IHasSize { public int Size { get { return 32; } } }
        [System.Serializable] public class Size_33 : IHasSize { public int Size { get { return 33; } } }
        [System.Serializable] public class Size_34 : IHasSize { public int Size { get { return 34; } } }
        [System.Serializable] public class Size_35 : IHasSize { public int Size { get { return 35; } } }
        [System.Serializable] public class Size_36 : IHasSize { public int Size { get { return 36; } } }
        [System.Serializable] public class Size_37 : IHasSize { public int Size { get { return 37; } } }
        [System.Serializable] public class Size_38 : IHasSize { public int Size { get { return 38; } } }
        [System.Serializable] public class Size_39 : IHasSize { public int Size { get { return 39; } } }
        [System.Serializable] public class Size_40 : IHasSize { public int Size { get { return 40; } } }
        [System.Serializable] public class Size_41 : IHasSize { public int Size { get { return 41; } } }
        [System.Serializable] public class Size_42 : IHasSize { public int Size { get { return 42; } } }
        [System.Serializable] public class Size_43 : IHasSize { public int Size { get { return 43; } } }
        [System.Serializable] public class Size_44 : IHasSize { public int Size { get { return 44; } } }
        [System.Serializable] public class Size_45 : IHasSize { public int Size { get { return 45; } } }
        [System.Serializable] public class Size_46 : IHasSize { public int Size { get { return 46; } } }
        [System.Serializable] public class Size_47 : IHasSize { public int Size { get { return 47; } } }
        [System.Serializable] public class Size_48 : IHasSize { public int Size { get { return 48; } } }
        [System.Serializable] public class Size_49 : IHasSize { public int Size { get { return 49; } } }
        [System.Serializable] public class Size_50 : IHasSize { public int Size { get { return 50; } } }
        [System.Serializable] public class Size_51 : IHasSize { public int Size { get { return 51; } } }
        [System.Serializable] public class Size_52 : IHasSize { public int Size { get { return 52; } } }
        [System.Serializable] public class Size_53 : IHasSize { public int Size { get { return 53; } } }
        [System.Serializable] public class Size_54 : IHasSize { public int Size { get { return 54; } } }
        [System.Serializable] public class Size_55 : IHasSize { public int Size { get { return 55; } } }
        [System.Serializable] public class Size_56 : IHasSize { public int Size { get { return 56; } } }
        [System.Serializable] public class Size_57 : IHasSize { public int Size { get { return 57; } } }
        [System.Serializable] public class Size_58 : IHasSize { public int Size { get { return 58; } } }
        [System.Serializable] public class Size_59 : IHasSize { public int Size { get { return 59; } } }
        [System.Serializable] public class Size_60 : IHasSize { public int Size { get { return 60; } } }
        [System.Serializable] public class Size_61 : IHasSize { public int Size { get { return 61; } } }
        [System.Serializable] public class Size_62 : IHasSize { public int Size { get { return 62; } } }
        [System.Serializable] public class Size_63 : IHasSize { public int Size { get { return 63; } } }
        [System.Serializable] public class Size_64 : IHasSize { public int Size { get { return 64; } } }
        [System.Serializable] public class Size_65 : IHasSize { public int Size { get { return 65; } } }
        [System.Serializable] public class Size_66 : IHasSize { public int Size { get { return 66; } } }
        [System.Serializable] public class Size_67 : IHasSize { public int Size { get { return 67; } } }
        [System.Serializable] public class Size_68 : IHasSize { public int Size { get { return 68; } } }
        [System.Serializable] public class Size_69 : IHasSize { public int Size { get { return 69; } } }
        [System.Serializable] public class Size_70 : IHasSize { public int Size { get { return 70; } } }
        [System.Serializable] public class Size_71 : IHasSize { public int Size { get { return 71; } } }
        [System.Serializable] public class Size_72 : IHasSize { public int Size { get { return 72; } } }
        [System.Serializable] public class Size_73 : IHasSize { public int Size { get { return 73; } } }
        [System.Serializable] public class Size_74 : IHasSize { public int Size { get { return 74; } } }
        [System.Serializable] public class Size_75 : IHasSize { public int Size { get { return 75; } } }
        [System.Serializable] public class Size_76 : IHasSize { public int Size { get { return 76; } } }
        [System.Serializable] public class Size_77 : IHasSize { public int Size { get { return 77; } } }
        [System.Serializable] public class Size_78 : IHasSize { public int Size { get { return 78; } } }
        [System.Serializable] public class Size_79 : IHasSize { public int Size { get { return 79; } } }
        [System.Serializable] public class Size_80 : IHasSize { public int Size { get { return 80; } } }
        [System.Serializable] public class Size_81 : IHasSize { public int Size { get { return 81; } } }
        [System.Serializable] public class Size_82 : IHasSize { public int Size { get { return 82; } } }

    #endregion
}
