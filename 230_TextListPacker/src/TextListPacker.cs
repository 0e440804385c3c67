/*
 * Packs an XML list of named text entries into a binary TELI resource. PackResource reads the
 * platform from the "t" option and turns each Entry element into a pair: the CRC32 of its ASCII
 * name, and its trimmed text. WriteTextList then writes the header, the entry count, and each
 * entry's hash, length, UTF-8 bytes and a terminator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace TextListPacker
{
	/// <summary>
	/// A resource packer that packs a XML text list into a TELI resource.
	/// </summary>
	public class TextListPacker : IResourcePacker
	{
		/// <summary>
		/// Per-entry overhead is a 4-byte hash, a 4-byte length and a 1-byte terminator.
		/// </summary>
		const int HEADER_SIZE = 4 + 1 + 4;

		public bool PackResource( IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options )
		{
			string platform = options[ "t" ];
			bool isPlatformLittleEndian = Singleton<TargetPlatformFactory>.Instance[ platform ].LittleEndian;

			XmlDocument doc = new XmlDocument();
			doc.Load( source.GetFilePathFromResourceDatabase() );

			// Entries keep document order, and names that hash alike are not merged.
			List<KeyValuePair<uint, string>> hashToTextPairs
				= doc.DocumentElement.SelectNodes( "Entry" )
					.OfType<XmlElement>()
					.Select( el => new KeyValuePair<uint, string>( CRC32.Compute( Encoding.ASCII.GetBytes( el.GetAttribute( "name" ) ) ), el.InnerText.Trim().Replace( "&nbsp;", " " ) ) )
					.ToList();

			WriteTextList( target, hashToTextPairs, platform, isPlatformLittleEndian );

			return true;
		}

		public static void WriteTextList( ResourceID target, List<KeyValuePair<uint, string>> hashToTextPairs, string platform, bool packToLittleEndian )
		{
			// For texts "Hi" and "", this gives (9+2)+(9+0)=20, and the 4-byte count makes
			// DataSize 24.
			int sizeOfStrings = hashToTextPairs.Sum( pair => HEADER_SIZE + Encoding.UTF8.GetByteCount( pair.Value ) );
			int entryCountSize = sizeof( int );
			int dataSize = sizeOfStrings + entryCountSize;

			ResourceHeader header = new ResourceHeader( "TELI", platform );

			using ( Stream stream = Singleton<ResourceDatabase>.Instance
				.CreateResource( target ) )
			using ( BinaryWriter writer = new BinaryWriter( stream ) )
			{
				header.DataSize = dataSize;
				header.WriteToStream( stream, packToLittleEndian );

				// On big-endian targets the integers are byte-swapped, but the string bytes are
				// written unchanged.
				writer.Write( packToLittleEndian ? hashToTextPairs.Count : EndianBitConverter.Swap( hashToTextPairs.Count ) );

				foreach ( KeyValuePair<uint, string> pair in hashToTextPairs )
				{
					uint hash = pair.Key;
					string text = pair.Value;
					byte[] encodedString = Encoding.UTF8.GetBytes( text );

					writer.Write( packToLittleEndian ? hash : EndianBitConverter.Swap( hash ) );
					writer.Write( packToLittleEndian ? encodedString.Length : EndianBitConverter.Swap( encodedString.Length ) );
					writer.Write( encodedString );
					// A char written through the default UTF-8 encoding takes one byte, which the
					// stored length excludes.
					writer.Write( '\0');// append null terminator just in case
				}

				writer.Flush();
			}
		}
	}
}
