/*
 * Replaces ResourceID fields during binary serialization with a RuntimeResourceID that holds the
 * referenced resource's index in a ResourceHeader, and also provides a preconfigured bulk
 * serializer plus a locked pool of reusable instances. Each custom serializer records the offset
 * of every value it injects and writes those offsets into a custom section tagged by its Guid. A
 * header must be assigned, through the constructor or the ResourceHeader setter, before
 * serializing any valid ID, because CustomInject looks the index up in it.
 * BinaryBulkSerializer.Serialize sets endianness, header and XML data, serializes, and then stores
 * the data section length back into the header.
 */
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace RENNOTIX.Tools.TypeSystem {
	/// <summary>
	/// provides binary serialization utilities
	/// </summary>
	public class BinarySerializationHelper {

		/// <summary>
		/// Encodes each ResourceID as its int index in the header, or -1 when the ID is invalid.
		/// Cast to ulong, -1 becomes all bits set (18446744073709551615).
		/// </summary>
		public class ResourceIDToResourceHeaderIndexCustomSerializer : ICustomSerializer {

			/// <summary>
			/// Registered in OnInit as the tag of the custom section that carries this serializer's
			/// offset list.
			/// </summary>
			public const int Guid = 0x578FBCEE; // magic number
			
			/// <summary>
			/// we need that in order to find the index of the resource in the resource header.
			/// </summary>
			private ResourceHeader header;
			/// <summary>
			/// Offsets of every injected ID in the current run. They are cleared at each
			/// serialization start, so a reused or pooled instance does not carry over offsets from
			/// an earlier run.
			/// </summary>
			private readonly List<int> offsetsToReindex = new List<int>();

			public ResourceIDToResourceHeaderIndexCustomSerializer() {

			}

			public ResourceIDToResourceHeaderIndexCustomSerializer(ResourceHeader header) {
				this.header = header;
			}

			#region ICustomSerializer Members

			protected override void OnInit() {
				RegisterForTypeOverriding(typeof(ResourceID));
				RegisterForCustomSection(Guid);
			}

			protected override void OnSerializationBegin() {
				offsetsToReindex.Clear();
			}

			/// <summary>
			/// Every ResourceID is laid out as a RuntimeResourceID, whatever type is passed in.
			/// </summary>
			protected override Type CustomOverrideType(Type type) {
				return typeof(RuntimeResourceID);
			}

			protected override int CustomInject(Object reference, int offset, FieldInfo fieldInfo) {

				var resourceId = (ResourceID)reference;

				int index;
				if (resourceId.IsValid) {
					// Only derived IDs can be looked up in the header. A valid but non-derived ID,
					// or one the header lacks, aborts the whole serialization.
					if (!resourceId.IsDerived) {
						throw new SerializationException(String.Format("Resource ID '{0}' is not derived.", resourceId));
					}
					var x = header.GetReferencedResourceIndex(resourceId);
					if (!x.HasValue) {
						throw new SerializationException(String.Format("ResourceHeader doesn't contain {0}", resourceId));
					}
					index = x.Value;
				} else {
					index = -1;
				}
				// The offset is recorded for invalid IDs too, so the section lists every injected
				// ID, not only the resolved ones.
				offsetsToReindex.Add(offset);

				return base.InjectAt(RuntimeResourceID.FromULong((ulong)index), offset);
			}

			protected override void OnWriteCustomSection() {
				// When nothing was injected, no custom section data is written at all.
				if (offsetsToReindex.Count == 0) {
					return;
				}
				base.Inject(offsetsToReindex.ToArray());
			}

			#endregion

			/// <summary>
			/// Write-only. It must be set before Serialize when the parameterless constructor was
			/// used, otherwise the header lookup has nothing to work on.
			/// </summary>
			public ResourceHeader ResourceHeader {
				set { header = value; }
			}
		}

		/// <summary>
		/// Variant that encodes indices as long values, using Int64.MaxValue for invalid IDs.
		/// Fields whose G2 type is ZResourcePtr or starts with TResourcePtr are stored as -index-1,
		/// so index 5 becomes -6 and index 0 becomes -1.
		/// </summary>
		public class ResourceIDToResourcePtrCustomSerializer : ICustomSerializer {

			public const int Guid = 0x64603664; // magic number
			public const long INVALID_REFERENCE_INDEX = Int64.MaxValue;

			/// <summary>
			/// we need that in order to find the index of the resource in the resource header.
			/// </summary>
			private ResourceHeader header;
			/// <summary>
			/// Caches per field whether it is a resource pointer, so the attribute is read at most
			/// once per FieldInfo.
			/// </summary>
			private Dictionary<FieldInfo, bool> isResourcePtrCache = new Dictionary<FieldInfo, bool>();
			private readonly List<int> offsetsToReindex = new List<int>();

			public ResourceIDToResourcePtrCustomSerializer() {

			}

			public ResourceIDToResourcePtrCustomSerializer(ResourceHeader header) {
				this.header = header;
			}

			#region ICustomSerializer Members

			protected override void OnInit() {
				RegisterForTypeOverriding(typeof(ResourceID));
				RegisterForCustomSection(Guid);
			}

			protected override void OnSerializationBegin() {
				offsetsToReindex.Clear();
			}

			protected override Type CustomOverrideType(Type type) {
				return typeof(RuntimeResourceID);
			}

			protected override int CustomInject(Object reference, int offset, FieldInfo fieldInfo) {
				// fieldInfo may be null, for example for a value that is not reached through a
				// field; it is then treated as a plain ID.
				var isResourcePtr = IsResourcePtr(fieldInfo);

				var resourceId = (ResourceID)reference;

				long index;
				if (resourceId.IsValid) {
					if (!resourceId.IsDerived) {
						throw new SerializationException(String.Format("Resource ID '{0}' is not derived.", resourceId));
					}
					var x = header.GetReferencedResourceIndex(resourceId);
					if (!x.HasValue) {
						throw new SerializationException(String.Format("ResourceHeader doesn't contain {0}", resourceId));
					}
					index = x.Value;

				} else {
					index = INVALID_REFERENCE_INDEX;
				}

				if (isResourcePtr) {
					// Negating keeps pointer values below zero and apart from plain indices. An
					// invalid pointer gives -Int64.MaxValue-1, which equals Int64.MinValue without
					// overflow.
					index = -index - 1;
				}

				offsetsToReindex.Add(offset);

				return base.InjectAt(RuntimeResourceID.FromULong((ulong)index), offset);
			}

			protected override void OnWriteCustomSection() {
				if (offsetsToReindex.Count == 0) {
					return;
				}
				base.Inject(offsetsToReindex.ToArray());
			}

			#endregion

			public ResourceHeader ResourceHeader {
				set { header = value; }
			}

			/// <summary>
			/// Returns false for a null field without caching it. A field without
			/// G2FieldTypeAttribute is cached as false.
			/// </summary>
			private bool IsResourcePtr(FieldInfo fieldInfo) {
				if (fieldInfo == null) {
					return false;
				}
				bool isRefPtr = false;
				if (isResourcePtrCache.TryGetValue(fieldInfo, out isRefPtr)) {
					return isRefPtr;
				}

				var attr = fieldInfo.GetCustomAttribute<G2FieldTypeAttribute>();
				if (attr != null) {
					// Matches the exact name ZResourcePtr or any name with the TResourcePtr
					// prefix, such as templated pointer names.
					isRefPtr = (attr.G2TypeName == "ZResourcePtr" || attr.G2TypeName.StartsWith("TResourcePtr"));
				}
				isResourcePtrCache[fieldInfo] = isRefPtr;
				return isRefPtr;
			}
		}

		/// <summary>
		/// Bulk serializer with fixed defaults: Ansi strings, little-endian, rebasing info
		/// included, object identities omitted, alignment kept, duplicates avoided. It uses the
		/// header-index variant of the ID serializer, not the pointer variant.
		/// </summary>
		public class BinaryBulkSerializer : BinarySerializer {

			private readonly ResourceIDToResourceHeaderIndexCustomSerializer resourceIdsCustomSerializer;
			private readonly XMLValidationDataCustomSerializer xmlValidationCustomSerializer;

			public BinaryBulkSerializer()
				: base() {
				resourceIdsCustomSerializer = new ResourceIDToResourceHeaderIndexCustomSerializer();
				// Starts with no XML data. XmlValidationData or Serialize supplies it later.
				xmlValidationCustomSerializer = new XMLValidationDataCustomSerializer(null);

				ChangeSettings(new Settings {
					targetCharset = CharSet.Ansi,
					targetEndianness = Endianness.Little,
					includeRebasingInfo = true,
					includeObjectIdentities = false,
					ignoreAlignment = false,
					avoidDuplicates = true
				});

				RegisterCustomSerializer(new ListToTArrayCustomSerializer());
				RegisterCustomSerializer(new StringToZStringCustomSerializer());
				RegisterCustomSerializer(new ObjectToZVariantCustomSerializer());
				RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer());
				RegisterCustomSerializer(new CurveToZCurveCustomSerializer());
				RegisterCustomSerializer(new FailOnTypeCustomSerializer<SerializedValue>());
				RegisterCustomSerializer(resourceIdsCustomSerializer);
				RegisterCustomSerializer(xmlValidationCustomSerializer);
			}

			/// <summary>
			/// header must be non-null, since SystemMemoryRequirement is assigned on it after
			/// serializing. The endianness change stays in the settings, so later calls on the same
			/// instance keep it until changed again.
			/// </summary>
			public byte[] Serialize(Object reference, Endianness targetEndianness, ResourceHeader header, byte[] xmlSection) {
				var settings = GetCurrentSettings();
				settings.targetEndianness = targetEndianness;
				ChangeSettings(settings);

				resourceIdsCustomSerializer.ResourceHeader = header;
				xmlValidationCustomSerializer.XmlValidationData = xmlSection;

				var bytes = base.Serialize(reference);
				// The header is updated from the length of the data section in the produced bytes.
				header.SystemMemoryRequirement = ExtractDataSectionLength(bytes);
				return bytes;
			}

			public byte[] XmlValidationData {
				get { return xmlValidationCustomSerializer.XmlValidationData; }
				set { xmlValidationCustomSerializer.XmlValidationData = value; }
			}
		}

		/// <summary>
		/// Pool shared by all callers; each access is made under a lock on the queue itself.
		/// </summary>
		private static readonly Queue<BinaryBulkSerializer> binarySerializers = new Queue<BinaryBulkSerializer>();

		// Note: should be called when serializing room standalone GUI
		//       which does NOT need the XML data
		public static BinaryBulkSerializer GetStockBinaryBulkSerializer() {
			BinaryBulkSerializer serializer = null;

			// Creates a new serializer when the pool is empty, so the pool grows only through
			// released instances.
			lock (binarySerializers) {
				serializer = binarySerializers.IsNullOrEmpty() ?
						new BinaryBulkSerializer() : binarySerializers.Dequeue();
			}

			return serializer;
		}

		/// <summary>
		/// The released instance keeps its last header, XML data and endianness. The next Serialize
		/// overwrites all three. The caller's reference is set to null so it is not used after
		/// being pooled.
		/// </summary>
		public static void ReleaseStockBinaryBulkSerializer(ref BinaryBulkSerializer binarySerializer) {
			lock (binarySerializers) {
				binarySerializers.Enqueue(binarySerializer);
			}
			binarySerializer = null;
		}
	}
}
