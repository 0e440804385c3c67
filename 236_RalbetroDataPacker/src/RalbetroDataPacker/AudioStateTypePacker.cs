/*
 * Packs the state type resource by handing source, target and options unchanged to
 * EntityTypePackerUtility.PackEntityTypeFactory with the WSGT tag and the ZAudioState class path,
 * and returns its result.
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
	
	// State Type packer, an implementation of IResourcePacker.
	internal class AudioStateTypePacker : IResourcePacker
	{
		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			return EntityTypePackerUtility.PackEntityTypeFactory( context, source, target, options, "WSGT", "modules:/runtime.audio.ralbetro.moduleinfo?ZAudioState.class" );
		}
	}
}
