using System;
using System.IO;
using System.Xml.Serialization;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Resource;
	using RENNOTIX.Tools.TypeSystem;
	
	// TypeInfo packer for Ralbetro Switches, an implementation of IResourcePacker.
	internal class AudioSwitchTypeInfoPacker : IResourcePacker
	{
		#region IResourcePacker implementation
		/// <summary>
		/// Builds the ZAudioSwitch type info with one "Set Switch To" input pin per switch.
		/// </summary>
		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, System.Collections.Generic.Dictionary<string, string> options )
		{
			EntityType entityTypeObject = PackerUtility.LoadEntityType( new ResourceID( "[modules:/runtime.audio.ralbetro.moduleinfo?ZAudioSwitch.class].pc_entitytypeinfo" ) );

			// Let's get to work on the TypeInfo specified as the target ID by setting the runtime type and blueprint ID
			entityTypeObject.SetRuntimeTypeAndBlueprint( target );
			
			if ( !AddSwitchPins( source, entityTypeObject ) )
			{
				context.ReportError( "Failed to add switch pins!" );
				return false;
			}
			
			// When done, serialize and save the TypeInfo

			using ( Stream dataStream = Singleton<ResourceDatabase>.Instance.CreateResource( target ) )
			{
				EntityType.Serialize( dataStream, entityTypeObject );
			}
			return true;
		}

		public bool AddSwitchPins( ResourceID source, EntityType entityType )
		{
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
			// Sorted the same way as in the switch blueprint packer so indices match.
			switchGroupData.Switches.Sort( ( x, y ) => string.Compare( x.Name, y.Name ) );

			// Process the switches and add the input pins to the entity TypeInfo
			ResourceID typeInfoId = new ResourceID( "[modules:/base.moduleinfo?void.class].pc_typeinfo" );
			foreach( AudioSwitchData switchData in switchGroupData.Switches )
			{
				// Switch names are used both as pin names and display names, with a void payload
				// type.
				PinInfo pinInfo = new PinInfo( switchData.Name, switchData.Name, typeInfoId, string.Concat( new string[] { "Set Switch To '", switchData.Name, "'" } ) );
				entityType.InputPinInfos.Add( pinInfo );
			}
			return true;
		}
		#endregion
	}
}
