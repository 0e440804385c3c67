/*
 * Packs an exported switch group into the game's binary blueprint resource. The exporter preamble
 * is verified and skipped, and the XML becomes AudioSwitchGroupData with its switches sorted by
 * name. A ResourceHeader and the binary-serialized group are then written to the target. A static
 * cache supplies CachedBinarySerializer instances, set to the requested byte order each time one
 * is taken.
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
	
	// Switch Blueprint packer, an implementation of IResourcePacker.
	internal class AudioSwitchBlueprintPacker : RENNOTIX.Tools.Resource.IResourcePacker
	{
		#region IResourcePacker implementation
		public bool PackResource( RENNOTIX.Tools.Resource.IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			// A missing "t" option throws from the dictionary indexer. "bigendian" only needs to
			// be present and its value is never read, so packing defaults to little endian.
			string platform = options["t"];
			bool littleEndianMode = !options.ContainsKey( "bigendian" );

			// before we can retrieve the data we are interested in, we need to skip a little preamble that will have been added by the exporter
			// RalbetroResourceHelper.SkipResourceHeader ensures that it exists nad is correct, then skips over it
			Stream xmlStream = Singleton<ResourceDatabase>.Instance.LoadResource( source, 100 );
			if ( !RalbetroResourceHelper.SkipResourceHeader( xmlStream ) )
			{
				return false;
			}

			// deserialize data from Ralbetro
			XmlSerializer xmlSerializer = new XmlSerializer( typeof(AudioSwitchGroupData) );
			AudioSwitchGroupData switchGroupData = (AudioSwitchGroupData)xmlSerializer.Deserialize( xmlStream );
			// Name order makes the packed list independent of the exporter's order;
			// AudioSwitchTypeInfoPacker sorts identically.
			switchGroupData.Switches.Sort( ( x, y ) => string.Compare( x.Name, y.Name ) );

			// Prepare header file given to the serializer
			ResourceHeader resourceHeader = new ResourceHeader( "WSWB", platform );
			ResourceID entityBlueprintTypeId = new ResourceID( "modules:/runtime.audio.ralbetro.moduleinfo?ZAudioSwitch.class" ).CreateDerivedResourceID( "entityblueprint", "", platform );
			// Records the platform-specific entity blueprint of the ZAudioSwitch class as an
			// external reference that is an install dependency.
			resourceHeader.AddReferencedResource( entityBlueprintTypeId, ResourceHeader.EResourceReferenceFlags.IsExternal | ResourceHeader.EResourceReferenceFlags.IsInstallDependency | ResourceHeader.EResourceReferenceFlags.IsUsedWhenInstalling );

			// finally serialize the switches into the format that the game expects
			using ( Stream outputStream = Singleton<ResourceDatabase>.Instance.CreateResource( target ) )
			{
				using ( BinaryWriter binaryWriter = new BinaryWriter( outputStream ) )
				{
					using ( CachedBinarySerializer cachedSerializer = warmSerializerCache.Get( littleEndianMode ) )
					{
						byte[ ] serializedData = cachedSerializer.Serialize( switchGroupData );
						// DataSize and SystemMemoryRequirement come from the serialized bytes, so
						// the header can only be written after serializing. It then goes out ahead
						// of the payload on the same stream.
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
		public class AudioSwitchSerializerCache : BinarySerializerCache
		{
			/// <summary>
			/// Builds a new serializer for the base cache; byte order is not set here but by Get.
			/// </summary>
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
			/// ChangeSettings runs only when the cached byte order differs. For example, a
			/// little-endian instance asked for big endian is switched to BigEndian; otherwise it
			/// is returned as is.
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
		/// Static field, so one cache is shared by all instances of this packer.
		/// </summary>
		private static AudioSwitchSerializerCache warmSerializerCache = new AudioSwitchSerializerCache();
		#endregion
	}
}
