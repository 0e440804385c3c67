/*
 * Parses a readable, seekable stream into a tree of RIFF chunks. Each chunk is read as id,
 * little-endian size and payload, followed by a skip to the next even position. Payloads of RIFF
 * and LIST chunks are parsed again from a memory stream into children whose parent is the
 * container. Reading is lazy: chunks are read only while the result is enumerated, so enumeration
 * must finish before the reader is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace G2RalbetroDataImportProcessing.Riff
{
    public class RiffReader : IDisposable
    {
        private BinaryReader reader;

        public RiffReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (!stream.CanRead)
            {
                throw new ArgumentException("Must be able to read from the stream given.");
            }

            if (!stream.CanSeek)
            {
                throw new ArgumentException("The stream given must be able to seek");
            }

            this.reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Closing the BinaryReader also closes the stream given to the constructor; nulling the
        /// field makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.reader != null)
            {
                this.reader.Close();
                this.reader.Dispose();
                this.reader = null;
            }
        }

        public IEnumerable<RiffChunk> ReadChunks()
        {
            return ReadChunks(this.reader, null);
        }

        public async Task<IEnumerable<RiffChunk>> ReaddChunksAsync()
        {
            var res = await Task.Run(this.ReadChunks);
            return res;
        }

        /// <summary>
        /// Runs until the end of the stream, so the same loop serves both the top level and,
        /// through ReadContainerChunk, the bytes of a single container.
        /// </summary>
        private IEnumerable<RiffChunk> ReadChunks(BinaryReader br, RiffChunk parent)
        {
            Stream s = br.BaseStream;
            while (s.Position < s.Length)
            {
                byte[] rawId = br.ReadBytes(4);
                string id = Encoding.ASCII.GetString(rawId);

                var size = br.ReadUInt32();

                // Checks the declared size against the bytes left before allocating. The message
                // subtracts the 8 header bytes just read, so the position points at the chunk
                // start.
                ThrowIfSizeIsLargerThanStreamLEngth(size, s, id);

                var data = br.ReadBytes((int)size);

                // An odd-sized chunk is followed by one pad byte. For children, the position is
                // measured within the container's payload stream.
                SkipToWordBoundary(br);

                RiffChunk chunk;

                if (RiffUtil.IsContainerId(id))
                {
                    chunk = ReadContainerChunk(id, size, parent, data);
                }
                else
                {
                    chunk = new DataRiffChunk(id, size, parent, data);
                }

                yield return chunk;
            }
        }

        private static void ThrowIfSizeIsLargerThanStreamLEngth(uint size, Stream stream, string id)
        {
            if (size > stream.Length - stream.Position)
            {
                var exceptionMessage = "The chunk '{0}' at position {1} has an invalid size of {2} bytes. Is this a RIFF file?";
                var exceptionMessageTxt = string.Format(exceptionMessage, id, stream.Position - 8, size);
                throw new InvalidDataException(exceptionMessageTxt);
            }
        }

        private ContainerRiffChunk ReadContainerChunk(string id, uint size, RiffChunk parent, byte[] data)
        {
            ContainerRiffChunk chunk;

            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms))
                {
                    // The first four payload bytes are the form type; the child chunks follow
                    // them.
                    var rawFormType = br.ReadBytes(ContainerRiffChunk.FORM_TYPE_SIZE);
                    var formType = System.Text.Encoding.ASCII.GetString(rawFormType);

                    // The container is created first so its children can reference it as parent,
                    // and SubChunks is filled afterwards; its Size stays the value read from the
                    // stream.
                    chunk = new ContainerRiffChunk(id, size, parent, formType);
                    var children = this.ReadChunks(br, chunk).ToArray();

                    chunk.SubChunks = children;
                }
            }

            return chunk;
        }

        private static void SkipToWordBoundary(BinaryReader br)
        {
            var padding = RiffUtil.GetPaddingToMatchAlignment(2, (int)br.BaseStream.Position);
            if (padding > 0)
            {
                br.ReadBytes(padding);
            }
        }
    }
}
