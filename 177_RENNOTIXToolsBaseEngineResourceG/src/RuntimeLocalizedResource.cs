/*
 * Decodes a localized resource's payload into a map from two-character language code to referenced
 * ResourceID. The payload is one skipped byte followed by fixed 8-byte records. Each record holds
 * two single-byte language characters, two zero bytes, and a 4-byte index into the header's
 * referenced-resource list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public static class RuntimeLocalizedResource
	{
		public static Dictionary<string, ResourceID> Deserialize(Stream stream, ResourceHeader header, bool littleEndian, IErrorContext context) 
		{
			// Record count comes from the payload size: a DataSize of 17 gives (17 - 1) / 8 = 2
			// records, and a leftover partial record is ignored.
			int pairCount = (header.DataSize - 1) / 8;
			ResourceID[] referencedResources = header.GetReferencedResources().ToArray();
			EndianBitConverter converter = new EndianBitConverter(!littleEndian);
			Dictionary<string, ResourceID> localeToResourceMap = new Dictionary<string, ResourceID>();
			try
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					reader.ReadByte();
					for (int iPair = 0; iPair < pairCount; ++iPair)
					{
						// Language string, is always null-terminated. 
						string language = new string(new[] {(char) reader.ReadByte(), (char) reader.ReadByte()});
						char nullByte1 = reader.ReadChar();
						char nullByte2 = reader.ReadChar();
						G2Debug.Assert(nullByte1 == '\0' && nullByte2 == '\0');
						// Index has to be byte-flipped for big endian, potentially.
						int referenceIndex = converter.ToInt32(reader.ReadBytes(4), 0);
						// An out-of-range index discards the whole map; a repeated language keeps
						// the resource from its last record.
						if (referenceIndex < 0 || referenceIndex >= referencedResources.Length)
						{
							ErrorContextUtil.ReportError(context, "Reference index out of range: {0}", referenceIndex);
							return null;
						}
						localeToResourceMap[language] = referencedResources[referenceIndex];
					}
				}
			}
			catch (IOException e)
			{
				ErrorContextUtil.ReportError(context, "Unable to read localized resource: {0}", e.Message);
				return null;
			}
			return localeToResourceMap;
		}
	}
}
