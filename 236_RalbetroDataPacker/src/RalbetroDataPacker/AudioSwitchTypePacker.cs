/*
 * Packs the switch type resource by delegating entirely to
 * EntityTypePackerUtility.PackEntityTypeFactory. Source, target and options pass through unchanged
 * with the WSWT tag and the ZAudioSwitch class path, and its result is returned as is.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools.Exchange;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Packers.Utility;
	using RENNOTIX.Tools.Resource;
	using RENNOTIX.Tools.TypeSystem;
	
	// Switch Type packer, an implementation of IResourcePacker.
	internal class AudioSwitchTypePacker : RENNOTIX.Tools.Resource.IResourcePacker
	{
		#region IResourcePacker implementation
		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			return EntityTypePackerUtility.PackEntityTypeFactory( context, source, target, options, "WSWT", "modules:/runtime.audio.ralbetro.moduleinfo?ZAudioSwitch.class" );
		}
		#endregion
	}
}
