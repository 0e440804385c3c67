using System;
using System.IO;
using System.Collections.Generic;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Exchange;
	using RENNOTIX.Tools.Resource;
	using RENNOTIX.Tools.TypeSystem;

	class WemPacker : IResourcePacker
	{
		/// <summary>
		/// Converts one wav into a "WWEM" resource. The target ID must carry exactly one parameter,
		/// the conversion ShareSet name.
		/// </summary>
		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			string platform = options[ "t" ];
			bool littleEndianMode = !options.ContainsKey( "bigendian" );

			string wavFilePath = source.GetFilePathFromResourceDatabase();
			string ralbetroProjectPath = new ResourceID( options[ "ralbetroProject" ] ).GetFilePathFromResourceDatabase();
			// Throws for any platform other than pc, orbis or durango; this happens before the try
			// block, so the exception propagates.
			string ralbetroPlatform = G2ToRalbetroPlatform( platform );

			List<string> targetArgs = target.Parameters;
			if ( targetArgs.Count != 1 )
			{
				context.ReportError( "Invalid or no parameters in target ID: there should be exactly 1 parameter specifying Ralbetro conversion settings ShareSet." );
				return false;
			}
			string conversionSettings = targetArgs[ 0 ];

			WavConverter.WavFile[] wavFiles = new WavConverter.WavFile[] { new WavConverter.WavFile()
				{
				 path = wavFilePath,
				 conversionSettings = conversionSettings
				} };

			// create a resource ID for each conversion setting, to add as a dependency
			List<ResourceID> references = new List<ResourceID>();
			// Registering the conversion file as a dependency lets edits to the ShareSet trigger a
			// repack.
			string conversionPath = Path.Combine( Path.GetDirectoryName( ralbetroProjectPath ), "ExportedRalbetroData/Conversions", conversionSettings + ".wwiseconversion" );
			ResourceID conversionId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID( conversionPath );
			references.Add( conversionId );

			try
			{
				// we invoke the Ralbetro CLI app to convert the WAV files, passing in an XML file that specifies their conversion settings
				WavConverter.ConvertWavToWem( wavFiles, ralbetroProjectPath, ralbetroPlatform );
				
				byte[] convertedData = wavFiles[ 0 ].convertedData;
				if ( convertedData == null )
				{
					return false;
				}

				ResourceHeader wemHeader  = new ResourceHeader( "WWEM", platform );
				using ( Stream outputStream = Singleton<ResourceDatabase>.Instance.CreateResource( target ) )
				{
					wemHeader.DataSize = convertedData.Length;
					wemHeader.WriteToStream( outputStream, littleEndianMode );
					outputStream.Write( convertedData, 0, convertedData.Length );
				}

				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies( references );

				return true;
			}
			catch ( WavConverterWarning exWarning )
			{
				// If the Ralbetro project was set up to abort on first error, some output was produced, so don't return false in this case
				// there is still the gobal error attribute that will be set to bar if the target will not be installed correctly, it just
				// generally leads to another crash later on anyways, since pack errors are not very visible
				context.ReportError( exWarning.Message );
				// A warning still counts as a successful pack, though nothing is written here
				// because the converter threw before ReadConvertedFiles ran.
				return true;
			}
			catch ( Exception ex )
			{
				context.ReportError( ex.Message );
				return false;
			}
		}

		private string G2ToRalbetroPlatform( string platform )
		{
			if ( "pc" == platform )
			{
				return "Windows";
			}
			else if ( "orbis" == platform )
			{
				return "PS4";
			}
			else if ( "durango" == platform )
			{
				return "XboxOne";
			}

			throw new Exception( string.Format( "G2ToRalbetroPlatform - unrecognized platform: \"{0}\"", platform ) );
		}
	}
}
