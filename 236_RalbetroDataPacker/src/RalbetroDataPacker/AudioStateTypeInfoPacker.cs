using System;
using System.IO;
using System.Xml.Serialization;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Resource;
	using RENNOTIX.Tools.TypeSystem;
	
	// TypeInfo packer for Ralbetro States, an implementation of IResourcePacker.
	internal class AudioStateTypeInfoPacker : IResourcePacker
	{
		#region IResourcePacker implementation
		/// <summary>
		/// Builds the ZAudioState type info with one input pin per state in the group. A failed
		/// preamble check is reported as a pack error.
		/// </summary>
		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, System.Collections.Generic.Dictionary<string, string> options )
		{
			EntityType entityTypeObject = PackerUtility.LoadEntityType( new ResourceID( "[modules:/runtime.audio.ralbetro.moduleinfo?ZAudioState.class].pc_entitytypeinfo" ) );

			// Let's get to work on the TypeInfo specified as the target ID by setting the runtime type and blueprint ID
			entityTypeObject.SetRuntimeTypeAndBlueprint( target );
			
			if ( !AddStatePins( source, entityTypeObject ) )
			{
				context.ReportError( "Failed to add state pins!" );
				return false;
			}
			
			// When done, serialize and save the TypeInfo
			using ( Stream dataStream = Singleton<ResourceDatabase>.Instance.CreateResource( target ) )
			{
				EntityType.Serialize( dataStream, entityTypeObject );
			}
			return true;
		}

		public bool AddStatePins( ResourceID source, EntityType entityType )
		{
			// before we can retrieve the data we are interested in, we need to skip a little preamble that will have been added by the exporter
			// RalbetroResourceHelper.SkipResourceHeader ensures that it exists nad is correct, then skips over it
			Stream xmlStream = Singleton<ResourceDatabase>.Instance.LoadResource( source, 100 );
			if ( !RalbetroResourceHelper.SkipResourceHeader( xmlStream ) )
			{
				return false;
			}
			
			// deserialize data from Ralbetro
			XmlSerializer xmlSerializer = new XmlSerializer( typeof(AudioStateGroupData) );
			AudioStateGroupData stateGroupData = (AudioStateGroupData)xmlSerializer.Deserialize( xmlStream );
			// Uses the same name sort as the blueprint packer, so pin order lines up with
			// blueprint state order.
			stateGroupData.States.Sort( ( x, y ) => string.Compare( x.Name, y.Name ) );
			
			// Process the states and add the input pins to the entity TypeInfo
			ResourceID typeInfoId = new ResourceID( "[modules:/base.moduleinfo?void.class].pc_typeinfo" );
			foreach( AudioStateData state in stateGroupData.States )
			{
				// Each pin takes the state name as both its name and display name and carries a
				// void payload. Duplicate state names give duplicate pins.
				PinInfo pinInfo = new PinInfo( state.Name, state.Name, typeInfoId, string.Concat( new string[] { "Set State To '", state.Name, "'" } ) );
				entityType.InputPinInfos.Add( pinInfo );
			}
			return true;
		}
		#endregion
	}
}
