/*
 * Packs a map from content kind to byte array into one buffer and unpacks it again. The layout is
 * a 4-byte entry count, then for each entry a 4-byte type, a 4-byte length and the raw bytes, all
 * in BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace ResourceCacheServer
{
	public class ResourceCacheServerData
	{
		public enum ContentType : uint
		{
			Resource,
			BuildInfo,
			TextOutput,
			ErrorOutput
		}


		public static byte[] Serialize( Dictionary< ContentType, byte[] > data )
		{
			// Each entry costs 8 header bytes plus its data; for example, a single BuildInfo entry
			// of 10 bytes gives 4 + (4 + 4 + 10) = 22 bytes.
			int serializedSize = 4 + data.Sum( pair => 4 + 4 + pair.Value.Length );

			var ret = new byte[ serializedSize ];
			int offset = 0;

			var countBytes = BitConverter.GetBytes( ( UInt32 ) data.Count );
			Array.Copy( countBytes, 0, ret, offset, countBytes.Length );
			offset += countBytes.Length;

			foreach ( var pair in data )
			{
				var type = pair.Key;
				var dataBytes = pair.Value;

				var typeBytes = BitConverter.GetBytes( ( UInt32 ) type );
				Array.Copy( typeBytes, 0, ret, offset, typeBytes.Length );
				offset += typeBytes.Length;

				var lengthBytes = BitConverter.GetBytes( ( UInt32 ) dataBytes.Length );
				Array.Copy( lengthBytes, 0, ret, offset, lengthBytes.Length );
				offset += lengthBytes.Length;

				Array.Copy( dataBytes, 0, ret, offset, dataBytes.Length );
				offset += dataBytes.Length;
			}

			return ret;
		}


		public static Dictionary< ContentType, byte[] > Deserialize( byte[] serializedData )
		{
			int offset = 0;
			// A header read past the end of the buffer makes BitConverter throw ArgumentException.
			var count = BitConverter.ToUInt32( serializedData, offset );
			offset += 4;

			var ret = new Dictionary< ContentType, byte[] >();

			for ( int i = 0; i < count; ++i )
			{
				var type = ( ContentType ) BitConverter.ToUInt32( serializedData, offset );
				offset += 4;

				var length = BitConverter.ToUInt32( serializedData, offset );
				offset += 4;

				// Compares as unsigned, so a declared length longer than the remaining bytes
				// throws here instead of being copied.
				if ( length > ( uint ) ( serializedData.Length - offset ) )
				{
					throw new ArgumentException( "Content length exceeds the size of the serialized data.", "serializedData" );
				}

				var data = new byte[ length ];
				Array.Copy( serializedData, offset, data, 0, length );
				offset += ( int ) length;

				// A repeated type overwrites the earlier entry.
				ret[ type ] = data;
			}

			return ret;
		}
	}
}
