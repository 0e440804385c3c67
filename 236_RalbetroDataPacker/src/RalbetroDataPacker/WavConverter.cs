/*
 * Converts WAV files to WEM by running an external packer executable. ConvertWavToWem creates a
 * uniquely named temp directory and writes into it an XML sources list naming each input, its
 * conversion settings and an index-prefixed destination. It then runs the tool with that list and
 * the directory as output. On exit code 0 the outputs are read back into each WavFile's
 * convertedData; on any other code an exception carries stderr, stdout, the arguments and the
 * input paths. The temp directory is deleted after the run either way.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace RalbetroDataPacker
{
	public class WavConverterError : Exception
	{
		public WavConverterError(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when the tool exits with code 2, so callers can treat that case apart from
	/// WavConverterError.
	/// </summary>
	public class WavConverterWarning : Exception
	{
		public WavConverterWarning(string message)
			: base(message)
		{
		}
	}

	public class WavConverter
	{
		// Public structs and enums

		public struct WavFile
		{
			public string path;
			public string conversionSettings;
			/// <summary>
			/// Filled in place by ReadConvertedFiles; stays null until a conversion succeeds.
			/// </summary>
			public byte[] convertedData;
		}

		// Public methods

		public static void ConvertWavToWem( WavFile[] wavFiles, string wprojPath, string ralbetroPlatform )
		{
			// A fresh GUID in the name keeps concurrent conversions from sharing a temp directory.
			string tempDirectoryPath = Path.Combine( Path.GetTempPath(), "G2-RalbetroWavConverter-" + Guid.NewGuid().ToString() );
			string wsourcesFilePath = Path.Combine( tempDirectoryPath, "sources.wsources" );
			Directory.CreateDirectory( tempDirectoryPath );

			GenerateWSourcesFile( wsourcesFilePath, wavFiles );
			// The sources file must exist before the tool runs, since its path goes on the command
			// line. The temp directory also serves as the tool's output folder.
			PerformConversion( wsourcesFilePath, wavFiles, wprojPath, ralbetroPlatform, tempDirectoryPath );
		}

		// Private methods

		static void GenerateWSourcesFile( string wsourcesPath, WavFile[] wavFiles )
		{
			XmlSerializer serializer = new XmlSerializer( typeof( ExternalSourcesList ) );
			ExternalSourcesList sourcesList = new ExternalSourcesList();
			sourcesList.SchemaVersion = "1";
			sourcesList.Root = "";

			// One source entry per input, in the same order, so entry i of the list corresponds to
			// wavFiles[i].
			sourcesList.Source = new ExternalSourcesListSource[ wavFiles.Length ];

			int sourceIndex = 0;
			foreach( WavFile wavFile in wavFiles )
			{
				ExternalSourcesListSource source = new ExternalSourcesListSource();
				source.Path = wavFile.path;
				source.Conversion = wavFile.conversionSettings;
				// The destination is prefixed with the source index, so two inputs with the same
				// name in different folders get distinct outputs.
				source.Destination = sourceIndex.ToString() + "_" + Path.GetFileName( source.Path );

				sourcesList.Source[ sourceIndex++ ] = source;
			}

			using( FileStream fileStream = new FileStream( wsourcesPath, FileMode.Create ) )
			{
				serializer.Serialize( fileStream, sourcesList );
			}
		}

		static void PerformConversion( string wsourcesPath, WavFile[] wavFiles, string wprojPath, string ralbetroPlatform, string outputPath )
		{
			// Relative path, so it resolves against the current working directory.
			string ralbetroCLIPath = "Ralbetro\\x64\\Release\\bin\\RalbetroPacker.exe";
			
			StringBuilder argumentsBuilder = new StringBuilder();
			argumentsBuilder.AppendFormat( " \"{0}\"", wprojPath );
			argumentsBuilder.AppendFormat( " -ConvertExternalSources {0} \"{1}\"", ralbetroPlatform, wsourcesPath );
			argumentsBuilder.AppendFormat( " -ExternalSourcesOutput {0} \"{1}\"", ralbetroPlatform, outputPath );
			// Note that no arguments are quoted beyond the paths; ralbetroPlatform is inserted raw.
			argumentsBuilder.Append( " -CallFromWrapperApp -NoRalbetroDat -Save -Quiet" );

			using ( var process = new Process() )
			{
				// Both output streams are redirected so their text can go into the exception
				// message, and redirection requires UseShellExecute to be false.
				process.StartInfo = new ProcessStartInfo( ralbetroCLIPath, argumentsBuilder.ToString() )
				{
					RedirectStandardError = true,
					RedirectStandardOutput = true,
					CreateNoWindow = true,
					UseShellExecute = false,
				};

				try
				{
					bool ok = process.Start();
					if ( !ok )
					{
						throw new InvalidOperationException( string.Format( "Could not start RalbetroCLI tool from {0} with args \"{1}\"", ralbetroCLIPath, argumentsBuilder ) );
					}
					// Output is drained while the child runs, so a full redirected pipe buffer
					// cannot block it before exiting.
					var stdErrTask = process.StandardError.ReadToEndAsync();
					var stdOutTask = process.StandardOutput.ReadToEndAsync();
					process.WaitForExit();

					if ( process.ExitCode != 0 )
					{
						string message =
							"StdError: " + stdErrTask.Result + "\n" +
							"StdOut: " + stdOutTask.Result + "\n" +
							"Arguments: " + argumentsBuilder + "\n" +
							"Wave files:\n";
						foreach ( var wavFile in wavFiles )
						{
							message += "  " + wavFile.path + "\n";
						}
						if ( process.ExitCode == 2 )
						{
							throw new WavConverterWarning( message );
						}
						else
						{
							throw new WavConverterError( message );
						}
					}
					// Reached only when the tool exits with code 0.
					ReadConvertedFiles( wavFiles, outputPath );
				}
				finally
				{
					// Deletes the temp directory, with the sources file and any outputs, whether
					// the conversion succeeded or threw.
					Directory.Delete( outputPath, true );
				}
			}
		}

		static void ReadConvertedFiles( WavFile[] wavFiles, string outputPath )
		{
			for( int index = 0; index < wavFiles.Length; ++index )
			{
				// Expects each output at <temp>/<index>_<wav name without extension>.wem. For example,
				// "a/b/hit.wav" at index 0 maps to "0_hit.wem". A missing file throws.
				string wemPath =  Path.Combine( outputPath, index.ToString() + "_" + Path.GetFileNameWithoutExtension( wavFiles[ index ].path ) ) + ".wem";
				// Writing through the array index matters because WavFile is a struct: assigning
				// to a foreach copy would not reach the caller's array.
				wavFiles[ index ].convertedData = File.ReadAllBytes( wemPath );
			}
		}
	}
}
