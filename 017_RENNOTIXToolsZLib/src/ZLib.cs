using System;
using System.Linq;
using System.IO;

namespace RENNOTIX.Tools.ZLib
{
    /// <summary>
    /// Provides frontend access to the ZLib API.
    /// </summary>
    public static class ZLib
    {
        /// <summary>
        /// Extracts the decompressed data from the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer containing the compressed data.</param>
        /// <param name="expectedOutputBufferSize">The expected output size of the decompressed data.</param>
        /// <returns>The decompressed data.</returns>
        public static byte[] DecompressBuffer(byte[] buffer, long expectedOutputBufferSize)
        {
            using (var inputStream = new MemoryStream(buffer))
            {
                // Allocated outside the try, so a negative size throws OverflowException rather
                // than ZLibException.
                byte[] outputBuffer = new byte[expectedOutputBufferSize];

                using (ManagedZLib.Decompress decompressor = new ManagedZLib.Decompress(inputStream))
                {
                    var outputStreamSize = 0;

                    try
                    {
                        outputStreamSize = decompressor.Read(outputBuffer, 0, outputBuffer.Length);
                    }
                    catch (Exception e)
                    {
                        // Any decompressor failure surfaces as ZLibException carrying the full
                        // exception text, including its stack trace.
                        throw new ZLibException(e.ToString());
                    }

                    // A single Read fills at most the buffer, so only a shortfall fails here;
                    // output beyond the expected size goes unnoticed.
                    if (outputStreamSize != outputBuffer.Length)
                        throw new ZLibException("ZLib Decompression Error: Expected {0} bytes, {1} was read.", expectedOutputBufferSize, outputStreamSize);

                    return outputBuffer;
                }
            }
        }
    }
}
