// Stands in for ManagedZLib's Decompress stream (the ManagedZLib library is not served):
// reads a zlib stream (RFC 1950) by checking its 2-byte header and handing the deflate data
// on to System.IO.Compression.DeflateStream.
using System;
using System.IO;
using System.IO.Compression;

namespace ManagedZLib
{
    public class Decompress : IDisposable
    {
        private readonly Stream input;
        private DeflateStream inflater;

        public Decompress(Stream input)
        {
            this.input = input;
        }

        /// <summary>
        /// Reads up to count inflated bytes; fewer only at the end of the data.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (inflater == null)
            {
                int cmf = input.ReadByte();
                int flg = input.ReadByte();
                if (cmf < 0 || flg < 0 || (cmf & 0x0F) != 8 || (cmf * 256 + flg) % 31 != 0)
                    throw new InvalidDataException("Not a zlib stream: bad header.");
                if ((flg & 0x20) != 0)
                    throw new InvalidDataException("zlib streams with a preset dictionary are not supported.");
                inflater = new DeflateStream(input, CompressionMode.Decompress, true);
            }

            int total = 0;
            while (total < count)
            {
                int read = inflater.Read(buffer, offset + total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }

        public void Dispose()
        {
            if (inflater != null)
                inflater.Dispose();
        }
    }
}
