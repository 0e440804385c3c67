/*
 * Reads text, passes it through Scramble and writes the bytes out, by default over the same file.
 * Scramble carries a 32-bit key from character to character and folds each output byte back into
 * it, so each scrambled byte depends on every earlier character.
 */
using System.IO;
using System.Text;

namespace IniFileScrambler
{
	/// <summary>
	/// Scrambles INI files. The output has a plain "[Scrambled]" header line.
	/// The scrambled characters follow it, and a hash of the original content comes last.
	/// </summary>
	public static class ProtectedIniFileUtils
	{
		public static void ScrambleFile(string plainTextIniFilePath)
		{
			ScrambleFile(plainTextIniFilePath, plainTextIniFilePath);
		}
		
		public static void ScrambleFile(string plainTextIniFilePath, string scrambedIniDestinationFilePath)
		{
			// The whole file is read and the reader closed before File.Create truncates the
			// destination, and that order lets the one-argument overload overwrite its own source.
			string rawContent;
			using (StreamReader reader = new StreamReader(plainTextIniFilePath))
			{
				rawContent = reader.ReadToEnd();
			}

			using (FileStream stream = File.Create(scrambedIniDestinationFilePath))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				byte[] output = ProtectedIniFileUtils.ScrambleWithHeader(rawContent);
				writer.Write(output);
			}
		}
		
		public static byte[] ScrambleWithHeader(string content)
		{
			return Scramble(content, "[Scrambled]\r\n");
		}
		
		static byte[] Scramble(string content, string plainTextHeader = null)
		{
			uint num = 3730894165U;
			byte[] result;

			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				if (!string.IsNullOrEmpty(plainTextHeader))
				{
					byte[] headerBytes = Encoding.UTF8.GetBytes(plainTextHeader);
					writer.Write(headerBytes, 0, headerBytes.Length);
				}

				for (int i = 0; i < content.Length; i++)
				{
					char c = content[i];

					// The char is cast to byte, which keeps its low 8 bits, then rotated left by 3
					// (0x41 becomes 0x0A) and XORed with the key's low byte.
					byte transform1 = (byte) (ProtectedIniFileUtils.RollLeftByte((byte) c, 3) ^ (byte) num);
					uint transform2 = (uint) transform1;
					num = ProtectedIniFileUtils.RollLeftUInt(num, 5) ^ transform2;

					writer.Write(transform1);
				}
				// BinaryWriter appends the hash as four little-endian bytes, and unlike the
				// scrambled bytes it is computed from the full 16-bit char values.
				writer.Write(ProtectedIniFileUtils.GetHash(content));

				result = stream.ToArray();
			}
			
			return result;
		}
		
		static uint GetHash(string s)
		{
			uint num = 3775886127U;
			foreach (char c in s)
			{
				uint num2 = (uint)c;
				num = ProtectedIniFileUtils.RollLeftUInt(num, 13) ^ num2;
			}
			return num;
		}
		
		static uint RollLeftUInt(uint value, int bits)
		{
			return value << bits | value >> 32 - bits;
		}
		
		static byte RollLeftByte(byte value, int bits)
		{
			return (byte) ((int) value << bits & 255 | (int) value >> 8 - bits);
		}
	}
}
