using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	/// <summary>
	/// Represents a resource header: 
	/// /// Resource Type [4 bytes]
	/// /// Resource Reference List Size [4 bytes]
	/// /// Streaming State Data Size [4 bytes]
	/// /// Resource DataSize [4 bytes]
	/// /// System Memory Requirement [4 bytes]
	/// /// Video Memory Requirement [4 bytes]
	/// 
	/// /// Resource Reference List [Variable bytes]
	///    
	/// /// Resource Stream State data [Variable bytes]
	/// </summary>
	public class ResourceHeader
	{
		public const int INVALID_REFERENCE_INDEX = -1;

		[Flags]
		public enum EResourceReferenceFlags: uint
		{
			NoFlags						= 0,
			STANDARD_DEPENDENCY			= NoFlags,

			// Flag bits
			OffsetBits					= 0x00ffffff,
			FlagBits					= 0xff000000,

			TypeOfStreamingEntity		= 0x10000000,
			StateStreamed				= 0x20000000,
			MediaStreamed				= 0x40000000,
			InstallDependency			= 0x80000000,
			WeakReference				= 0x04000000,

			// Names packers use for the bits above, and bits of their own
			Mandatory					= STANDARD_DEPENDENCY,
			IsStreamingReference		= StateStreamed,
			IsInstallDependency			= InstallDependency,
			IsUsedWhenInstalling		= InstallDependency,
			IsExternal					= 0x02000000,
			Language					= 0x08000000,	// one language's resource of a multi-language resource
			Languages					= 0x01000000,	// one language's resource of a localized resource
			IsDynamicTextListBlock		= Languages,	// a localized text list whose language block is picked when loaded (no flag bit is free)
		};

		private const uint INTEGER_RESOURCEID_BIT = 0x80000000;

		private string type;
		private string platform;
		private int dataSize;
		private int systemMemoryRequirement;
		private int videoMemoryRequirement;
		
		private byte FlagsToByte(EResourceReferenceFlags flags)
		{
			return (byte)((uint) flags >> 24);
		}
		
		private EResourceReferenceFlags ByteToFlags(byte b)
		{
			return (EResourceReferenceFlags) ((uint)b << 24);
		}
		
		private class ReferenceInfo
		{
			public ReferenceInfo(ResourceID id, int index, EResourceReferenceFlags flags)
			{
				this.id = id;
				this.index = index;
				this.flags = flags;
				this.streamingStates = new Set<int>();
			}

			public ResourceID id;
			public int index;
			public EResourceReferenceFlags flags;
			public Set<int> streamingStates;
		}
		
		private readonly List<ReferenceInfo> referencedResources = new List<ReferenceInfo>();
		private readonly Dictionary<ResourceID, ReferenceInfo> referencedResourceMap = new Dictionary<ResourceID, ReferenceInfo>();
		private readonly List<string> streamingStateNames = new List<string>();
		
		/// <summary> Creates a resource header with the specified resource type. </summary>
		public ResourceHeader(string type, string platform)
		{
			this.type = type;
			this.platform = platform;
			this.dataSize = 0;
			this.systemMemoryRequirement = INVALID_REFERENCE_INDEX;
			this.videoMemoryRequirement = INVALID_REFERENCE_INDEX;
		}

		/// <summary> Creates a resource header by loading the resource header portion of a given resource stream. </summary>
		/// <param name="s"> Stream from which will be read the resource header </param>
		/// <param name="getResourceID"> Function to give us a resource ID given a hash </param>
		public ResourceHeader(Stream s, bool littleEndian, Func<RuntimeResourceID, ResourceID> getResourceID = null)
		{
			// The converter takes a big-endian flag, so the little-endian argument is inverted
			// here and in the writer.
			var converter = new EndianBitConverter(!littleEndian);

			// read the fixed resource header info

			// type
			var typeAsInt = Read(s, converter);
			// The type is four ASCII characters packed most significant byte first, so "ABCD"
			// reads back as 0x41424344.
			this.type = IntToType(typeAsInt);

			// reference list size
			var refInfoSize = Read(s, converter);

			// string table size
			var stringTableSize = Read(s, converter);

			// data size
			this.dataSize = Read(s, converter);

			// system memory requirement
			this.systemMemoryRequirement = Read(s, converter);

			// video memory requirement
			this.videoMemoryRequirement = Read(s, converter);

			// read reference info

			var referenceInfo = new List<ReferenceInfo>();
			int numReferenceListEntries = 0;

			if (refInfoSize > 0)
			{
				// read the reference count and the integer resource id bit
				uint dword = (uint)Read(s, converter);
				// The top bit of the count word selects 64-bit integer ids over the string table;
				// the low 31 bits hold the entry count.
				bool usingIntegerResourceIDs = (dword & INTEGER_RESOURCEID_BIT) != 0;
				numReferenceListEntries = (int) dword & 0x7FFFFFFF;

				referenceInfo.Capacity = numReferenceListEntries;

				if (usingIntegerResourceIDs)
				{
					if (getResourceID == null)
					{
						// we're not going to read the resource IDs, so skip them and their flags
						int bytesToSkip = numReferenceListEntries * (sizeof(ulong) + sizeof(byte)) + stringTableSize;
						s.Seek(bytesToSkip, SeekOrigin.Current);
						// Returning here leaves the reference list and streaming state names empty
						// even when the stream holds them.
						return;
					}

					for (int i = 0; i < numReferenceListEntries; ++i)
					{
						var runtimeId = RuntimeResourceID.FromULong(ReadULong(s, converter));
						referenceInfo.Add(new ReferenceInfo(getResourceID(runtimeId), i, EResourceReferenceFlags.NoFlags));
					}

					for (int i = 0; i < numReferenceListEntries; ++i)
					{
						// read each flags individually
						var flags = ByteToFlags((byte)s.ReadByte());

						referenceInfo[i].flags = flags;
					}
				}
				else
				{
					// skip the fixed header size
					Read(s, converter);

					// read the base offset of the reference string table
					int referenceStringTableOffset = Read(s, converter);

					// read the resource reference entries

					var referenceEntries = new List<int>(numReferenceListEntries);

					for (int i = 0; i < numReferenceListEntries; ++i)
					{
						int entry = Read(s, converter);
						referenceEntries.Add(entry);
					}

					// The string table runs from its base offset to the end of the reference list
					// block, e.g. 100 - 24 = 76 bytes.
					int referenceStringTableSize = refInfoSize - referenceStringTableOffset;
					var referenceStringTable = new byte[referenceStringTableSize];
					StreamUtil.ReadAll(s, referenceStringTable, referenceStringTableSize);

					// read string data from the string table

					for (int i = 0; i < numReferenceListEntries; ++i)
					{
						// Each entry packs flags in the top byte and a string table offset in the
						// low 24 bits, so offsets above 0xFFFFFF cannot be stored.
						EResourceReferenceFlags flags = (EResourceReferenceFlags) (referenceEntries[i] & 0xFF000000);
						int offset = referenceEntries[i] & 0x00FFFFFF;

						int j = offset;
						// Names are null-terminated, and the scan relies on a terminator existing
						// before the table ends.
						while (referenceStringTable[j] != 0)
						{
							++j;
						}

						string s1 = Encoding.ASCII.GetString(referenceStringTable, offset, j - offset);

						referenceInfo.Add(new ReferenceInfo(new ResourceID(s1), i, flags));
					}
				}
			}

			// read streaming state info
			
			if (stringTableSize > 0)
			{
				// stream state data
				int numStreamStates = Read(s, converter);

				// skip the base state and the state offset
				Read(s, converter);
				Read(s, converter);

				// read the base offset of the stream state string table
				var baseOffset = Read(s, converter);
				
				// read each reference's associated streaming state indices
				for (var i = 0; i < numReferenceListEntries; i++)
				{
					// Each reference gets a count followed by that many state indices, in
					// reference order, even for references with no states.
					var inumEntries = Read(s, converter);

					for (var j = 0; j < inumEntries; ++j)
					{
						var state = Read(s, converter);
						referenceInfo[i].streamingStates.Add(state);
					}
				}
                
				// read the offset list
				var streamStateEntries = new List<int>(numStreamStates);
				for (var i = 0; i < numStreamStates; ++i)
				{
					var stateOffset = Read(s, converter);
					streamStateEntries.Add(stateOffset);
				}
				
				// read the string table, derive the stream state names by following the offsets from
				// above.

				var streamStringTableSize = stringTableSize - baseOffset;
				var streamStringTable = new byte[streamStringTableSize];
				StreamUtil.ReadAll(s, streamStringTable, streamStringTableSize);
				
				// read the string data from the string table

				for (var i = 0; i < numStreamStates; ++i)
				{
					var offset = streamStateEntries[i];
					var j = offset;

					while (streamStringTable[j] != 0)
					{
						++j;
					}

					var ss1 = Encoding.ASCII.GetString(streamStringTable, offset, j - offset);
					streamingStateNames.Add(ss1);
				}
			}
			
			for (var i = 0; i < numReferenceListEntries; ++i)
			{
				this.referencedResources.Add(referenceInfo[i]);

				// Empty ids stay in the list by position but are left out of the lookup map.
				if (!referenceInfo[i].id.IsEmpty)
				{
					try
					{
						this.referencedResourceMap.Add(referenceInfo[i].id, referenceInfo[i]);
					}
					catch (ArgumentException ex)
					{
						// A duplicate id in the reference list fails the whole header load,
						// wrapped with the offending id.
						throw new ArgumentException(
							string.Format("exception thrown while constructing resource header due to: \"{0}\"",
								referenceInfo[i].id), ex);
					}
				}
			}
		}

		public byte[] GetBytes(bool asLittleEndian, bool useIntegerResourceIDs)
		{
			var ms = new MemoryStream();
			WriteToStream(ms, asLittleEndian, useIntegerResourceIDs);
			return ms.ToArray();
		}


		public void WriteToStream(Stream s, bool asLittleEndian)
		{
			WriteToStream(s, asLittleEndian, false);
		}

		public void WriteToStream(Stream s, bool asLittleEndian, bool useIntegerResourceIDs)
		{
			// pack the type

			var typeAsInt = TypeToInt(this.type);



			// resource reference management

			// get our reference list size

			var referenceListEntryCount = referencedResources.Count;

			// References are placed by their stored index, so indices must be exactly 0..Count-1
			// with no gaps or repeats.
			var tmpResourceRefs = new ReferenceInfo[referenceListEntryCount];
			foreach (var info in this.referencedResources)
			{
				tmpResourceRefs[info.index] = info;
			}


			int referenceListSize = 0;

			// a list of each reference's corresponding offset since it might not be in the right
			// order
			var referenceListEntries = new List<int>(referenceListEntryCount);
			var referenceStringTable = new List<byte>(1024);

            // The string form starts with three ints: count, fixed header size and string table
            // base offset.
            int fixedHeaderSize = sizeof(int) * 3;
			// With 2 references the string table begins at 12 + 4*2 = 20 bytes into the reference
			// block.
			int baseOffset = fixedHeaderSize + sizeof(int) * referenceListEntryCount;

			// calculate the size of the resource reference list, calculate each resource reference
			// entry offset, fill referenceStringTable with sized & null-terminated strings

			if (referenceListEntryCount > 0)
			{
				if (useIntegerResourceIDs)
				{
					// The integer form size is 9 bytes per reference plus the 4-byte count word,
					// e.g. 2 references give 22 bytes.
					referenceListSize = referenceListEntryCount * (sizeof(ulong) + sizeof(byte)) + sizeof(int); // include size of numReferences
				}
				else
				{
					for (int i = 0; i < referenceListEntryCount; ++i)
					{
						var entry = (uint)referenceStringTable.Count;
						// Flags are ORed onto the string offset, so only the top-byte flag bits
						// are meant to appear here.
						entry |= (uint)tmpResourceRefs[i].flags;
						referenceListEntries.Add((int)entry);

						// Ids are written lower-cased, so a header read back may not match the
						// original casing.
						referenceStringTable.AddRange(Encoding.ASCII.GetBytes(tmpResourceRefs[i].id.ToString().ToLowerInvariant()));
						referenceStringTable.Add(0);
					}

					referenceListSize = baseOffset + referenceStringTable.Count;
				}
			}


			var stateStringTable = new List<byte>(1024);

			// streaming state management

			var stateListEntryCount = streamingStateNames.Count;

			var streamStateSize = 0;
			var streamReferences = new List<int>(1024);
			var streamStateListEntries = new List<int>(stateListEntryCount);

			// The state block opens with four ints (count, base state, state offset, string
			// offset), 16 bytes in all.
			var baseState = 16;
			var baseStateOffset = 0;
			var baseStringOffset = 0;

			// calculate the size of the streaming state data, collect each reference's state
			// indices, fill stateStringTable with null-terminated strings

			if (stateListEntryCount > 0)
			{
				for (var i = 0; i < referenceListEntryCount; ++i)
				{
					var stateCount = tmpResourceRefs[i].streamingStates.Count;

					// Only references flagged as streaming entity or state streamed keep their
					// states; others record a zero count.
					if ((tmpResourceRefs[i].flags & EResourceReferenceFlags.TypeOfStreamingEntity) == 0 &&
					    (tmpResourceRefs[i].flags & EResourceReferenceFlags.StateStreamed) == 0)
					{
						stateCount = 0;
					}

					streamReferences.Add(stateCount);

					if (stateCount > 0)
					{
						foreach (var index in tmpResourceRefs[i].streamingStates)
						{
							streamReferences.Add(index);
						}
					}
				}

				// previous state + size of reference count + number of state count entries

				baseStateOffset = baseState + sizeof(int) * streamReferences.Count;

				// size of the stream state information

				baseStringOffset = baseStateOffset + 4 * stateListEntryCount;

				for (var i = 0; i < stateListEntryCount; ++i)
				{
					var offset = stateStringTable.Count;
					streamStateListEntries.Add(offset);
					stateStringTable.AddRange(Encoding.ASCII.GetBytes(streamingStateNames[i]));
					stateStringTable.Add(0);
				}

				streamStateSize = baseStringOffset + stateStringTable.Count;
			}

			var convertor = new EndianBitConverter(!asLittleEndian);
			Write(s, convertor, typeAsInt);
			Write(s, convertor, referenceListSize);
			// The field is named string table size on read but carries the whole streaming state
			// block size.
			Write(s, convertor, streamStateSize);
			Write(s, convertor, this.dataSize);
			Write(s, convertor, this.systemMemoryRequirement);
			Write(s, convertor, this.videoMemoryRequirement);

			if (referenceListEntryCount > 0)
			{
				// write reference info

				uint tmp = (uint) referenceListEntryCount;
				if (useIntegerResourceIDs)
				{
					tmp |= INTEGER_RESOURCEID_BIT;
				}
				Write(s, convertor, tmp);

				if (useIntegerResourceIDs)
				{
					for (int i = 0; i < referenceListEntryCount; ++i)
					{
						// Ids here follow list order, while flags below follow index order, so
						// both orders must agree.
						RuntimeResourceID runtimeID = RuntimeResourceID.FromResourceID(referencedResources[i].id);
						WriteULong(s, convertor, runtimeID.AsULong);
					}
					for (int i = 0; i < referenceListEntryCount; ++i)
					{
						s.WriteByte(FlagsToByte(tmpResourceRefs[i].flags));
					}
				}
				else
				{
					Write(s, convertor, fixedHeaderSize);
					Write(s, convertor, baseOffset);

					for (var i = 0; i < referenceListEntryCount; ++i)
					{
						Write(s, convertor, referenceListEntries[i]);
					}

					Write(s, referenceStringTable);
				}
			}

				// write streaming state info

				if (stateListEntryCount > 0)
				{
					// write streaming state info

					// size of state record

					Write(s, convertor, stateListEntryCount);
					Write(s, convertor, baseState);

					Write(s, convertor, baseStateOffset);
					Write(s, convertor, baseStringOffset);

					for (var i = 0; i < streamReferences.Count; i++)
					{
						Write(s, convertor, streamReferences[i]);
					}

					for (var i = 0; i < stateListEntryCount; ++i)
					{
						Write(s, convertor, streamStateListEntries[i]);
					}

					Write(s, stateStringTable);
				}
		}

		/// <summary>
		/// Always consumes exactly four bytes from the stream.
		/// </summary>
		public int Read(Stream s, EndianBitConverter converter)
		{
			byte[] buffer = new byte[4];
			StreamUtil.ReadAll(s, buffer, buffer.Length);
			return converter.ToInt32(buffer, 0);
		}

		public ulong ReadULong(Stream s, EndianBitConverter converter)
		{
			byte[] buffer = new byte[8];
			StreamUtil.ReadAll(s, buffer, buffer.Length);
			return (ulong)converter.ToInt64(buffer, 0);
		}

		public void Write(Stream s, EndianBitConverter converter, int data)
		{
			byte[] buffer = converter.GetBytes(data);
			s.Write(buffer, 0, buffer.Length);
		}

		public void Write(Stream s, EndianBitConverter converter, uint data)
		{
			byte[] buffer = converter.GetBytes(data);
			s.Write(buffer, 0, buffer.Length);
		}

		public void WriteULong(Stream s, EndianBitConverter converter, ulong data)
		{
			byte[] buffer = converter.GetBytes(data);
			s.Write(buffer, 0, buffer.Length);
		}

		public void Write(Stream s, List<byte> data)
		{
			byte[] buffer = data.ToArray();
			s.Write(buffer, 0, buffer.Length);
		}

		private ReferenceInfo FindReferenceInfo(ResourceID findid)
		{
			ReferenceInfo info;
			referencedResourceMap.TryGetValue(findid, out info);
            return info;
		}

		/// <summary> Retrieves the index of a given resource id. </summary>
		/// <param name="id"> The resource id to look up. </param>
		/// <returns> The index of the resource, or null if the resource id is not referenced. </returns>
		public int? GetReferencedResourceIndex(ResourceID id)
		{
			// Lookups replace the platform first because added ids were stored with the header
			// platform.
			G2Debug.Assert(id.IsValid, string.Format("GetReferencedResourceIndex() : invalid resource id {0}", id));
			G2Debug.Assert(id.IsDerived, string.Format("GetReferencedResourceIndex() : non-derived resource id {0}", id));

			if (!string.IsNullOrEmpty(platform))
			{
				id = id.ReplacePlatform(platform);
			}

			var info = FindReferenceInfo(id);

			if (info == null)
			{
				return null;
			}

			return info.index;
		}
		
		/// <summary> Adds a resource id to the reference list, if not already there. </summary>
		/// <param name="id"> Resource id to add the reference list. </param>
		/// <returns> Index of either existing or newly added resource reference. </returns>
		public int AddReferencedResource(ResourceID id)
		{
			var index = AddReferencedResource(id, EResourceReferenceFlags.NoFlags);
			return index;
		}
		
		/// <summary> Adds a resource id to the reference list, if not already there. </summary>
		/// <param name="id"> Resource id to add the reference list. </param>
		/// <param name="flags"> If id already referenced, new flags are bitwise combined with the existing flags,
		/// if id isn't referenced, the new flags are stored as is. </param>
		/// <returns> Index of either existing or newly added resource reference. </returns>
		public int AddReferencedResource(ResourceID id, EResourceReferenceFlags flags)
		{
			var index = AddReferencedResource(id, flags, new int[0]);
			return index;
		}
		
		/// <summary> Adds a resource id to the reference list, if not already there. </summary>
		/// <param name="id"> Resource id to add the reference list. </param>
		/// <param name="flags"> If id already referenced, new flags are bitwise combined with the existing flags,
		/// if id isn't referenced, the new flags are stored as is. </param>
		/// <param name="streamingStates"> Streaming state(s) in which this reference is active. </param>
		/// <returns> Index of either existing or newly added resource reference. </returns>
		public int AddReferencedResource(ResourceID id, EResourceReferenceFlags flags, IEnumerable<int> streamingStates)
		{
			G2Debug.Assert(id.IsValid, string.Format("Attempted to add invalid resource id {0} to resource header.", id));
			G2Debug.Assert(id.IsDerived, string.Format("Attempted to add non-derived resource id {0} to resource header.", id));

			if (!string.IsNullOrEmpty(platform))
			{
				id = id.ReplacePlatform(platform);
			}

			var reference = FindReferenceInfo(id);

			if (reference != null)
			{
				// An existing reference keeps its index and merges flags; its streaming states are
				// appended below.
				reference.flags = CombineFlags(reference.flags, flags);
			}
			else
			{
				// we need to add it
				reference = new ReferenceInfo(id, referencedResources.Count, flags);
				referencedResources.Add(reference);
				referencedResourceMap.Add(reference.id, reference);
			}

			// States are added into a Set, so repeated states on the same reference collapse to
			// one.
			reference.streamingStates.AddRange(streamingStates);

			return reference.index;
		}
		
		/// <summary> Add a named streaming state. </summary>
		/// <param name="name"> Name of this streaming state. </param>
		/// <returns> Index of the streaming state. </returns>
		public int AddStreamingStateName(string name)
		{
			this.streamingStateNames.Add(name);
			// Names are not deduplicated, so adding the same name twice yields two indices.
			return this.streamingStateNames.Count - 1;
		}

		/// <summary> Retrieves a streaming state name. </summary>
		/// <param name="index"> The index of the streaming state. </param>
		/// <returns> Streaming state name. </returns>
		public string GetStreamingStateName(int index)
		{
			return this.streamingStateNames[index];
		}

		/// <summary> Retrieves a number of streaming states defined in the resource header. </summary>
		/// <returns> Number of streaming states. </returns>
		public int GetStreamingStateCount()
		{
			return this.streamingStateNames.Count;
		}
		
		/// <summary> Retrieves the list of indices to the streaming states defined in the streaming
		/// state list by which this resource is streamed.
		/// </summary>
		/// <param name="id">Resource ID.</param>
		/// <returns> Streaming state(s) list.</returns>
		public IEnumerable<int> GetStreamingStateIndices(ResourceID id)
		{
			// Unlike the index lookup, this does not apply the platform, and an unknown id fails
			// on the null result.
			var info = FindReferenceInfo(id);
			return info.streamingStates;
		}

		private static int TypeToInt(string type)
		{
			// come up with a typecode from the type string

			int typecode;

			// Requires at least four characters; only the low byte of each character is kept.
			typecode =
				(((byte) type[0]) << (8 * 3)) |
				(((byte) type[1]) << (8 * 2)) |
				(((byte) type[2]) << (8 * 1)) |
				(((byte) type[3]));

			return typecode;
		}

		private static string IntToType(int typeAsInt)
		{
			var typeInBytes = new byte[4];

			typeInBytes[0] = (byte)((typeAsInt >> (8 * 3)) & 0xFF);
			typeInBytes[1] = (byte)((typeAsInt >> (8 * 2)) & 0xFF);
			typeInBytes[2] = (byte)((typeAsInt >> (8 * 1)) & 0xFF);
			typeInBytes[3] = (byte)((typeAsInt) & 0xFF);

			var s = Encoding.ASCII.GetString(typeInBytes);
			return s;
		}

		public IEnumerable<ResourceID> GetReferencedResources()
		{
			// Returns a copy so callers cannot change the reference list.
			return this.referencedResources.Select(t => t.id).ToList();
		}

		/// <summary>
		/// Rekeys resource header's resource reference map to a new resource id matching the replaced
		/// resource ID. Calling this method with a newID that's an empty string or null is the same as resetting
		/// a resource ID, i.e. resource id map is empty untill a recooker or a packer calls AddReferenceResource
		/// method.
		/// </summary>
		/// <param name="oldID">Resource id whichs links to be replaced.</param>
		/// <param name="newID">New resources id to link.</param>
		public void ReplaceReferencedResourceID(ResourceID oldID, ResourceID newID)
		{
			var refInfo = this.FindReferenceInfo(oldID);

			// The old key is removed before the check, so a missing old id still leaves the map
			// unchanged but logs an error.
			this.referencedResourceMap.Remove(oldID);

			if (refInfo == null)
			{
				Trace.TraceSink.TraceError("ResourceHeader", "ReplaceReferencedResourceID: info doesn't exist for oldID: {0} (newID: {1})", oldID, newID);
				return;
			}

			// The reference keeps its index, so write order is unaffected by renaming.
			refInfo.id = newID;

			if (!newID.IsNullOrEmpty())
			{
				this.referencedResourceMap.Add(newID, refInfo);
			}
		}

		/// <summary> Retrieves reference flags of a given resource id.</summary>
		/// <param name="id"> The resource id to look up.</param>
		/// <returns> Flags.</returns>
		public EResourceReferenceFlags GetReferenceFlags(ResourceID id)
		{
			var info = FindReferenceInfo(id);

			return info.flags;
		}

		public void SetReferenceFlags(ResourceID id, EResourceReferenceFlags newFlags)
		{
			var info = FindReferenceInfo(id);

			info.flags = newFlags;
		}

		/// <summary>
		/// Removes all streaming states from this resource header, and streaming state
		/// references from each resource reference.
		/// </summary>
		/// <remarks>
		/// This method is fast, only updates meta-data.
		/// </remarks>
		public void StripStreamingStates()
		{
			// clear up streaming state names
			this.streamingStateNames.Clear();

			// clear out state references of each resource reference
			foreach (var referenceInfo in this.referencedResources)
			{
				referenceInfo.streamingStates.Clear();
			}
		}

		/// <summary>
		/// Removes resource references from this header.
		/// </summary>
		/// <remarks>
		/// This method is fast, only updates meta-data.
		/// </remarks>
		public void StripResourceReferences()
		{
			// Both collections must be cleared together, or stale map entries would point to
			// dropped references.
			this.referencedResources.Clear();
			this.referencedResourceMap.Clear();
		}
		
		public bool IsInstallTimeReference(ResourceID id)
		{
			var info = FindReferenceInfo(id);
			
			bool b = (info.flags & EResourceReferenceFlags.InstallDependency) != 0;

			return b;
		}

		public bool IsStateStreamed(ResourceID id)
		{
			var info = FindReferenceInfo(id);
			
			bool b = (info.flags & EResourceReferenceFlags.StateStreamed) != 0;

			return b;
		}

		public bool IsTypeOfStreamingEntity(ResourceID id)
		{
			var info = FindReferenceInfo(id);
			
			bool b = (info.flags & EResourceReferenceFlags.TypeOfStreamingEntity) != 0;

			return b;
		}

		public bool IsMediaStreamed(ResourceID id)
		{
			var info = FindReferenceInfo(id);
			
			bool b = (info.flags & EResourceReferenceFlags.MediaStreamed) != 0;

			return b;
		}

		public bool IsWeakReference(ResourceID id)
		{
			var info = FindReferenceInfo(id);
			
			bool b = (info.flags & EResourceReferenceFlags.WeakReference) != 0;

			return b;
		}

		public string Type
		{
			get
			{
				return this.type;
			}
		}

        public string Platform
        {
            get
            {
                return this.platform;
            }
        }

		public int DataSize
		{
			get
			{
				return this.dataSize;
			}

			set
			{
				this.dataSize = value;
			}
		}

		public int SystemMemoryRequirement
		{
			get
			{
				return this.systemMemoryRequirement;
			}

			set
			{
				this.systemMemoryRequirement = value;
			}
		}

		public int VideoMemoryRequirement
		{
			get
			{
				return this.videoMemoryRequirement;
			}

			set
			{
				this.videoMemoryRequirement = value;
			}
		}

		/// <summary> Combines reference flags according to some rules. </summary>
		/// <param name="a"> First flag. </param>
		/// <param name="b"> Second flag. </param>
		/// <returns> Result of combining <paramref name="a"/> and <paramref name="b"/>. </returns>
		private EResourceReferenceFlags CombineFlags(EResourceReferenceFlags a, EResourceReferenceFlags b)
		{
            // Install time dependency flag combines using "OR"
		    var newFlags = (a | b) & EResourceReferenceFlags.InstallDependency;

			// State and media streaming survive only when both sides have them.
			newFlags |= (a & b) & EResourceReferenceFlags.StateStreamed;
			newFlags |= (a & b) & EResourceReferenceFlags.MediaStreamed;
			newFlags |= (a & b) & EResourceReferenceFlags.WeakReference;

			if ((((uint) a | (uint) b) &
			    (uint) EResourceReferenceFlags.TypeOfStreamingEntity) != 0)
			{
				var streamType = (uint)(EResourceReferenceFlags.TypeOfStreamingEntity | EResourceReferenceFlags.StateStreamed);

				// The streaming entity flag is kept only if each side is either a streaming entity
				// or state streamed.
				if (((uint)a & streamType) != 0 && ((uint)b & streamType) != 0)
				{
					newFlags |= EResourceReferenceFlags.TypeOfStreamingEntity;
				}
			}

			return newFlags;
		}
	}
}
