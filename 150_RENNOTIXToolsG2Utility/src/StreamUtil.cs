using System;
using System.IO;

namespace RENNOTIX.Tools.G2Utility
{
	public static class StreamUtil
	{
		/// <summary>
		/// Reads exactly count bytes into the buffer; false when the stream ends first.
		/// </summary>
		public static bool ReadAll(Stream stream, byte[] buffer, int count)
		{
			int offset = 0;
			while (offset < count)
			{
				int read = stream.Read(buffer, offset, count - offset);
				if (read <= 0)
					return false;
				offset += read;
			}
			return true;
		}

		/// <summary>
		/// Reads exactly count bytes; throws EndOfStreamException when the stream ends first.
		/// </summary>
		public static byte[] ReadBytes(Stream stream, long count)
		{
			byte[] buffer = new byte[count];
			if (!ReadAll(stream, buffer, buffer.Length))
				throw new EndOfStreamException();
			return buffer;
		}

		/// <summary>
		/// Opens the file for reading; false (and a null stream) when it cannot be opened.
		/// </summary>
		public static bool TryOpen(string path, out Stream stream)
		{
			try
			{
				stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			stream = null;
			return false;
		}
	}
}
