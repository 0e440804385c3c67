/*
 * Packs a behavior tree type resource in one of two forms, chosen by the "outputBlueprint" option.
 * In blueprint form, it reads the source text and builds an info object with
 * BehaviorTreeParser.CreateInfo. It serializes that object with a serializer from a static cache
 * and writes an "AIBB" header followed by those bytes. In the other form, it writes only an "AIBX"
 * header with two references and no body. The nested cache keeps serializer settings shared across
 * calls and changes the target endianness only when a request differs from the current setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;

namespace BehaviorTreePacker
{
	class BehaviorTreeTypePacker : IResourcePacker
	{
		public class BehaviorTreeSerializerCache : BinarySerializerCache
		{
			/// <summary>
			/// Builds a serializer with rebasing info, duplicate avoidance, respected alignment and
			/// no object identities, plus TArray and ZString custom serializers; endianness is left
			/// for Get to set.
			/// </summary>
			protected override CachedBinarySerializer GetFresh()
			{
				var newSerializer = new CachedBinarySerializer();
				newSerializer.ChangeSettings(new BinarySerializer.Settings
				{
					includeRebasingInfo = true,
					includeObjectIdentities = false, // whether the game should accurately recreate references to objects that are referenced in multiple locations
					ignoreAlignment = false, // whether the game should ignore the defined alignment of objects during serialization
					avoidDuplicates = true,
				});
				newSerializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
				newSerializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
				return newSerializer;
			}

			/// <summary>
			/// Takes a serializer from the base cache and adjusts only its endianness. For example,
			/// a serializer last set to big endian and requested as little endian gets one
			/// ChangeSettings call, while a request that already matches skips the call.
			/// </summary>
			public CachedBinarySerializer Get(bool packToLittleEndian)
			{
				var s = base.Get();
				var settings = s.GetCurrentSettings();
				Endianness toWhat = packToLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;

				if (settings.targetEndianness != toWhat)
				{
					settings.targetEndianness = packToLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;
					s.ChangeSettings(settings);
				}
				return s;
			}
		}
		/// <summary>
		/// Static, so all PackResource calls on all instances share one cache.
		/// </summary>
		private static BehaviorTreeSerializerCache warmSerializerCache = new BehaviorTreeSerializerCache();

		public bool PackResource(IResourcePackerContext context, ResourceID idSource, ResourceID idTarget, Dictionary<string, string> options)
		{
			idSource = new ResourceID(idSource.ToString().ToLowerInvariant());
			idTarget = new ResourceID(idTarget.ToString().ToLowerInvariant());
			string resourceType = options["t"];
			// Little endian is the default; only the presence of "bigendian" selects big endian.
			bool isLittleEndian = !options.ContainsKey("bigendian");
			bool outputBlueprint = options.ContainsKey("outputBlueprint");
			ResourceHeader aibbResource;

			if (outputBlueprint)
			{
				aibbResource = new ResourceHeader("AIBB", resourceType);
				ResourceID entityBlueprintID = new ResourceID("modules:/hitman5.moduleinfo?zbehaviortreeentity.class").CreateDerivedResourceID("entityblueprint", "", resourceType);
				aibbResource.AddReferencedResource(entityBlueprintID, unchecked((ResourceHeader.EResourceReferenceFlags)(-2147483648)));

				// The blueprint references both the entity blueprint derived from the shared
				// entity class and the "aibz" resource derived from the source.
				ResourceID behaviorResourceId = idSource.CreateDerivedResourceID("aibz", "", resourceType);
				aibbResource.AddReferencedResource(behaviorResourceId, unchecked((ResourceHeader.EResourceReferenceFlags)(-2147483648)));

				Stream dataStream = Singleton<ResourceDatabase>.Instance.CreateResource(idTarget);
				BehaviorTreeInfo info;

				// The reader is disposed as soon as the info is built, before serialization
				// starts.
				using (var sr = new System.IO.StreamReader(Singleton<ResourceDatabase>.Instance.LoadResource(idSource, 100)))
					info = BehaviorTreeParser.CreateInfo(sr);
				
				{
					byte[] buffer = null;
					using (var warmSerializer = warmSerializerCache.Get(isLittleEndian))
						buffer = warmSerializer.Serialize(info);

					aibbResource.DataSize = buffer.Length;
					// The memory requirement is read from the data section length inside the
					// serialized buffer.
					aibbResource.SystemMemoryRequirement = BinarySerializer.ExtractDataSectionLength(buffer);
					// The header goes to the stream first so the buffer follows it; disposing the
					// BinaryWriter also closes dataStream.
					aibbResource.WriteToStream(dataStream, isLittleEndian);
					using (var writer = new BinaryWriter(dataStream))
					{
						writer.Write(buffer);
						writer.Flush();
					}
				}
			}
			else
			{
				aibbResource = new ResourceHeader("AIBX", resourceType);
				ResourceID entityTypeID = new ResourceID("modules:/hitman5.moduleinfo?zbehaviortreeentity.class").CreateDerivedResourceID("entitytype", "", resourceType);
				aibbResource.AddReferencedResource(entityTypeID, unchecked((ResourceHeader.EResourceReferenceFlags)(-2147483648)));

				// The entity blueprint derived from the target's source ID ties this type resource
				// to its blueprint.
				ResourceID entityBlueprint = idTarget.SourceResourceID.CreateDerivedResourceID("entityblueprint");
				aibbResource.AddReferencedResource(entityBlueprint, unchecked((ResourceHeader.EResourceReferenceFlags)(-2147483648)));

				Stream dataStream = Singleton<ResourceDatabase>.Instance.CreateResource(idTarget);
				aibbResource.WriteToStream(dataStream, isLittleEndian);

				// Closing the stream completes the header-only output.
				dataStream.Close();
			}

			// Returns true in both forms; failures show up only as exceptions.
			return true;
		}
	}
}
