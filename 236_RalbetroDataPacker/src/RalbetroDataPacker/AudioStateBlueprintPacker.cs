/*
 * Packs an exported state group into the game's binary blueprint resource. PackResource checks and
 * skips the exporter preamble, deserializes the XML into AudioStateGroupData and sorts the states
 * by name. It then writes a ResourceHeader followed by the binary-serialized group to the target.
 * The static serializer cache supplies a preconfigured CachedBinarySerializer, switched to the
 * requested byte order on each Get.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Exchange;
	using RENNOTIX.Tools.Resource;
	
	// State Blueprint packer, an implementation of IResourcePacker.
	internal class AudioStateBlueprintPacker : RENNOTIX.Tools.Resource.IResourcePacker
	{
		#region IResourcePacker implementation
		public bool PackResource( RENNOTIX.Tools.Resource.IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			// The "t" option is required, and a missing key makes the dictionary indexer throw.
			// Only the presence of "bigendian" matters and its value is ignored, so little endian
			// is the default.
			string platform = options["t"];
			bool littleEndianMode = !options.ContainsKey( "bigendian" );
			
			// before we can retrieve the data we are interested in, we need to skip a little preamble that will have been added by the exporter
			// RalbetroResourceHelper.SkipResourceHeader ensures that it exists nad is correct, then skips over it
			Stream xmlStream = Singleton<ResourceDatabase>.Instance.LoadResource( source, 100 );
			// A wrong or short preamble fails the pack without reporting an error through the
			// context.
			if ( !RalbetroResourceHelper.SkipResourceHeader( xmlStream ) )
			{
				return false;
			}
			
			// deserialize data from Ralbetro
			XmlSerializer xmlSerializer = new XmlSerializer( typeof( AudioStateGroupData ) );
			AudioStateGroupData stateGroupData = (AudioStateGroupData)xmlSerializer.Deserialize( xmlStream );
			// Sorting by name fixes the packed order whatever order the exporter used;
			// AudioStateTypeInfoPacker sorts the same way.
			stateGroupData.States.Sort( ( x, y ) => string.Compare( x.Name, y.Name ) );
			
			// Prepare header file given to the serializer
			ResourceHeader resourceHeader = new ResourceHeader( "WSGB", platform );
			ResourceID entityBlueprintTypeId = new ResourceID( "modules:/runtime.audio.ralbetro.moduleinfo?ZAudioState.class" ).CreateDerivedResourceID( "entityblueprint", "", platform );
			// The blueprint references the platform-specific entity blueprint of the ZAudioState
			// class, flagged as an external install dependency.
			resourceHeader.AddReferencedResource( entityBlueprintTypeId, ResourceHeader.EResourceReferenceFlags.IsExternal | ResourceHeader.EResourceReferenceFlags.IsInstallDependency | ResourceHeader.EResourceReferenceFlags.IsUsedWhenInstalling );

			// finally serialize the states into the format that the game expects
			using ( Stream outputStream = Singleton<ResourceDatabase>.Instance.CreateResource( target ) )
			{
				using ( BinaryWriter binaryWriter = new BinaryWriter( outputStream ) )
				{
					using ( CachedBinarySerializer cachedSerializer = warmSerializerCache.Get( littleEndianMode ) )
					{
						byte[ ] serializedData = cachedSerializer.Serialize( stateGroupData );
						// The header needs the payload size and the data section length, so
						// serialization must come before the header is written. Header and payload
						// then go to the same stream, header first.
						resourceHeader.DataSize = serializedData.Length;
						resourceHeader.SystemMemoryRequirement = BinarySerializer.ExtractDataSectionLength( serializedData );
						resourceHeader.WriteToStream( outputStream, littleEndianMode );
						binaryWriter.Write( serializedData );
						binaryWriter.Flush();
					}
				}
			}
			
			return true;
		}
		#endregion
		
		#region warm serializer cache
		/// <summary>
		/// Cache of serializers for state blueprints; GetFresh builds new instances and leaves byte
		/// order to Get.
		/// </summary>
		public class AudioStateSerializerCache : BinarySerializerCache
		{
			protected override CachedBinarySerializer GetFresh()
			{
				CachedBinarySerializer cachedSerializer = new CachedBinarySerializer();
				cachedSerializer.ChangeSettings( new BinarySerializer.Settings
				                                                {
				                                                	includeRebasingInfo = true,
				                                                	includeObjectIdentities = false,
				                                                	ignoreAlignment = false,
				                                                	avoidDuplicates = true
				                                                } );
				cachedSerializer.RegisterCustomSerializer( new ListToTArrayCustomSerializer() );
				cachedSerializer.RegisterCustomSerializer( new StringToZStringCustomSerializer() );
				return cachedSerializer;
			}

			/// <summary>
			/// Byte order is changed only when it differs from the cached instance's settings. For
			/// example, a little-endian instance requested with packToLittleEndian false is set to
			/// BigEndian with one ChangeSettings call, while a matching request returns it
			/// untouched.
			/// </summary>
			public CachedBinarySerializer Get( bool packToLittleEndian )
			{
				CachedBinarySerializer cachedSerializer = base.Get();
				BinarySerializer.Settings currentSettings = cachedSerializer.GetCurrentSettings();
				Endianness targetEndianness = packToLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;
				if ( currentSettings.targetEndianness != targetEndianness )
				{
					currentSettings.targetEndianness = packToLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;
					cachedSerializer.ChangeSettings( currentSettings );
				}
				return cachedSerializer;
			}
		}
		/// <summary>
		/// Static, so every instance of this packer in the process shares one cache.
		/// </summary>
		private static AudioStateSerializerCache warmSerializerCache = new AudioStateSerializerCache();
		#endregion
	}
}
