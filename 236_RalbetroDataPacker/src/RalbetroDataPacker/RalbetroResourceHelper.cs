using System.IO;
using System.Text;

namespace RalbetroDataPacker
{
	class RalbetroResourceHelper
	{
		public static string ExporterVersionString { get { return "G2WWEX4"; } }
		public static int SkipBlockSize 
		{ 
			get {
				int timeStampBlockSize = 4 * sizeof( int ); // 16 byte gap of unknown data?
				int exporterVersionBlockSize = 4 * sizeof( int ); // 16 byte gap of unknown data?
				int dataSizeBlockSize = sizeof( int ); // dataSize, which is actually read by XmlSerializer
				return timeStampBlockSize + exporterVersionBlockSize + dataSizeBlockSize;
			}
		}

		/// <summary>
		/// Reads the 7-byte ASCII tag "G2WWEX4", then skips 4+4×4+4×4+4 = 36 bytes. Returns false
		/// on a short read or a tag mismatch; the stream must be seekable.
		/// </summary>
		public static bool SkipResourceHeader( Stream stream )
		{
			byte[ ] versionStringBytes = new byte[ ExporterVersionString.Length ];
			if ( stream.Read( versionStringBytes, 0, versionStringBytes.Length ) != versionStringBytes.Length )
			{
				return false;
			}

			// next up is a check to make sure we got the right file format, let's check the version string
			string versionString = new string( Encoding.ASCII.GetChars( versionStringBytes ) );
			if ( ExporterVersionString != versionString )
			{
				return false;
			}

			// there is a bunch of extra data that we don't care about, so let's just skip it...
			stream.Seek( SkipBlockSize, SeekOrigin.Current );
			return true;
		}
	}
}
