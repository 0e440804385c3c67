using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RENNOTIX.Tools.ResourceFiles
{
	/// <summary>
	/// Reads a texture file: its size, the pixel layout of its data (ExportType, e.g.
	/// "R8G8B8A8") and the raw pixel data of each named version it holds. Layout as read here
	/// (little endian): int32 width, int32 height, string exportType, int32 version count, then
	/// per version a string name, an int32 byte count and the bytes; strings are length-prefixed
	/// UTF-8.
	/// </summary>
	public sealed class TextureFileReader : IDisposable
	{
		private readonly Dictionary<string, byte[]> versions = new Dictionary<string, byte[]>(StringComparer.InvariantCultureIgnoreCase);

		public TextureFileReader(string fileName)
		{
			using (var reader = new BinaryReader(File.OpenRead(fileName), Encoding.UTF8))
			{
				Width = reader.ReadInt32();
				Height = reader.ReadInt32();
				ExportType = reader.ReadString();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = reader.ReadString();
					int length = reader.ReadInt32();
					versions[name] = reader.ReadBytes(length);
				}
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public string ExportType { get; private set; }

		/// <summary>
		/// The pixel data of the named version, or null when the file has no such version.
		/// </summary>
		public byte[] GetVersionData(string versionName)
		{
			byte[] data;
			return versions.TryGetValue(versionName, out data) ? data : null;
		}

		public void Dispose()
		{
			versions.Clear();
		}
	}
}
