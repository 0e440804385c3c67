/*
 * Packs a resource identity into one 64-bit value whose top byte holds flags: bit 63 marks an
 * entry inside a library, bit 62 marks a library itself, and all bits set means empty.
 * FromResourceID hashes the lowercased id text, or, for a library entry, combines its root
 * library's value with the entry's index. The other members read those bit fields back, print and
 * parse the '|hex|' form, and compare and hash by the raw value.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Linq;
using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility {

	//
	// Runtime Resource ID.
	//
	// NOTE: Both simple and extended runtime resource ids are 64-bit ids.
	//       We may need to revisit the table definition if we need a 128-bit id for extended resources in the future
	//
	[Serializable]
	[G2Type("ZRuntimeResourceID")]
	[TypeConverter(typeof(ResourceIDConverter))]
	public sealed class RuntimeResourceID : IComparable, ISerializable {

		public static readonly RuntimeResourceID Empty = new RuntimeResourceID();

		private const ulong  INVALID_RUNTIME_RESOURCE_ID         = 0xFFFFFFFFFFFFFFFF;
		private const ulong  BITMASK_STANDALONERESOURCE_ID       = 0x00FFFFFFFFFFFFFF;
		private const ulong  BITMASK_LIBRARYRESOURCE_LIBRARYID   = 0x00000000FFFFFFFF;
		private const ulong  BITMASK_LIBRARYRESOURCE_INDEX       = 0x00FFFFFF00000000;
		private const int    SHIFTBITS_LIBRARYRESOURCE_INDEX     = 32;
		private const ulong  FLAG_BIT_LIBRARYRESOURCE            = 0x8000000000000000;
		private const ulong  FLAG_BIT_LIBRARY                    = 0x4000000000000000;
		private const ulong  BITMASK_FLAGS                       = 0xFF00000000000000; // Must remain in sync with the two flag defines above

		[G2Name("m_ID")]
		private ulong id;

		/// <summary>
		/// Default construction means empty; the object initializers in this class run this first
		/// and then overwrite id.
		/// </summary>
		public RuntimeResourceID() {
			id = INVALID_RUNTIME_RESOURCE_ID;
		}

		/// <summary>
		/// The id from its upper and lower 32 bits.
		/// </summary>
		public RuntimeResourceID(uint idHigh, uint idLow) {
			id = ((ulong)idHigh << 32) | idLow;
		}

		public uint IDHigh {
			get { return (uint)(id >> 32); }
		}

		public uint IDLow {
			get { return (uint)id; }
		}

		public static RuntimeResourceID FromResourceID(ResourceID idResource) {

			ulong newRuntimeResourceID;

			if (idResource.IsEmpty || !idResource.IsValid) {

				newRuntimeResourceID = INVALID_RUNTIME_RESOURCE_ID;

			}
			else if (idResource.IsLibraryResource) {

				// When the root is a library, its value is the library flag plus 32 hash bits, so
				// clearing that flag below leaves just the hash.
				RuntimeResourceID idParentRT = FromResourceID(idResource.Root);

				ulong bitsIndex = (ulong)idResource.IndexInLibrary << SHIFTBITS_LIBRARYRESOURCE_INDEX;

				// Example: root hash bits 0x0000ABCD and index 2 give 0x800000020000ABCD.
				newRuntimeResourceID = FLAG_BIT_LIBRARYRESOURCE |
				                       bitsIndex |
				                       (idParentRT.id & ~FLAG_BIT_LIBRARY);

			}
			else {

				// Lowercasing first makes ids that differ only in case map to the same value.
				ulong localRuntimeResourceID = new MD5(
					System.Text.Encoding.ASCII.GetBytes(idResource.AsString().ToLowerInvariant())
				).GetULongHashCode();

				if (idResource.IsLibrary) {
					// A library keeps only 32 hash bits so they fit beside the index in its
					// entries' values.
					newRuntimeResourceID = FLAG_BIT_LIBRARY | (localRuntimeResourceID & BITMASK_LIBRARYRESOURCE_LIBRARYID);
				}
				else {
					// Masking off the top byte keeps standalone values clear of both flag bits and
					// of the all-ones empty value.
					newRuntimeResourceID = localRuntimeResourceID & BITMASK_STANDALONERESOURCE_ID;
				}

			}

			return new RuntimeResourceID {id = newRuntimeResourceID};
		}

		public static RuntimeResourceID FromULong(ulong id) {
			return new RuntimeResourceID {id = id};
		}

		//Transform |0E38040A89010202| into 0E38040A89010202
		public static RuntimeResourceID FromString(string id) {
			if (EnumerableUtil.IsNullOrEmpty(id)) {
				return Empty;
			}

			G2Debug.Assert(id.First() == '|' && id.Last() == '|');

			// Strips the first and last character and parses the rest as hex, the inverse of
			// ToString.
			return FromULong(Convert.ToUInt64(id.Substring(1, id.Length - 2), 16));
		}

		public ulong AsULong {
			get { return id; }
		}

		public bool IsLibraryResource {
			get { return (id & FLAG_BIT_LIBRARYRESOURCE) == FLAG_BIT_LIBRARYRESOURCE; }
		}

		public bool IsLibrary {
			get { return (id & FLAG_BIT_LIBRARY) == FLAG_BIT_LIBRARY; }
		}

		public bool IsEmpty {
			get { return id == INVALID_RUNTIME_RESOURCE_ID; }
		}

		public RuntimeResourceID GetLibraryRuntimeResourceID() {
			G2Debug.Assert(IsLibraryResource);

			// Rebuilds the library's own value from the low 32 bits, matching what FromResourceID
			// gives for that library.
			var newRuntimeResourceID = FLAG_BIT_LIBRARY | (id & BITMASK_LIBRARYRESOURCE_LIBRARYID);

			return new RuntimeResourceID {id = newRuntimeResourceID};
		}

		public int IndexInLibrary {
			get {
				G2Debug.Assert(IsLibraryResource);
				return (int)((id & BITMASK_LIBRARYRESOURCE_INDEX) >> SHIFTBITS_LIBRARYRESOURCE_INDEX);
			}
		}

		public override string ToString() {
			return string.Format("|{0:X16}|", id);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("m_ID", id);
		}

		public int CompareTo(object rhs) {
			// rhs must be a RuntimeResourceID; any other type fails the cast.
			return id.CompareTo(((RuntimeResourceID)rhs).id);
		}

		public override int GetHashCode() {
			return id.GetHashCode();
		}

		public override bool Equals(object rhs) {
			// Anything that is not a RuntimeResourceID, including null, compares unequal.
			return (rhs is RuntimeResourceID) ? (id == ((RuntimeResourceID)rhs).id) : base.Equals(rhs);
		}

	}
}
