/*
 * Helpers around the RIFF chunk model: reading and writing whole chunk lists through the reader
 * and writer, path lookups that walk container children by id, insertion that creates missing
 * containers, size arithmetic with 2-byte alignment, fixed-width ASCII conversion, and a text dump
 * of a chunk tree. Sizes computed here follow the layout the reader parses: an 8-byte header plus
 * data for leaves and a 12-byte header for containers, each rounded up to an even length.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace G2RalbetroDataImportProcessing.Riff
{
    static class RiffUtil
    {
        public const string RIFF_ID = "RIFF";
        public const string LIST_ID = "LIST";

        /// <summary>
        /// Ids of chunks that contain child chunks.
        /// </summary>
        private static readonly string[] containerIds = new string[]{
           RiffUtil.RIFF_ID,
           RiffUtil.LIST_ID
       };

        /// <summary>
        /// Encoding for chunk ids & data.
        /// </summary>
        private static readonly Encoding chunkEncoding = Encoding.ASCII;

        /// <summary>
        /// ToArray runs inside the using block because reading is lazy, and disposing the reader
        /// closes the stream passed in.
        /// </summary>
        public static RiffChunk[] ReadChunksFromStream(Stream stream)
        {
            using (var reader = new RiffReader(stream))
            {
                return reader.ReadChunks().ToArray();
            }
        }

        /// <summary>
        /// The opened file is closed when ReadChunksFromStream disposes its reader.
        /// </summary>
        public static RiffChunk[] ReadChunksFromFile(string filePath)
        {
            var fileStream = File.OpenRead(filePath);
            return ReadChunksFromStream(fileStream);
        }

        public static void WriteChunksToStream(RiffChunk[] chunks, Stream stream)
        {
            using (var writer = new RiffWriter(stream))
            {
                foreach (var chunk in chunks)
                {
                    writer.WriteChunk(chunk);
                }
            }
        }

        /// <summary>
        /// A read-only file is made writable only when force is true; otherwise the flag is left
        /// alone. FileMode.Create then creates the file or truncates it.
        /// </summary>
        public static void WriteChunksToFile(RiffChunk[] chunks, string filePath, bool force = false)
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.IsReadOnly)
            {
                if (force)
                {
                    fileInfo.IsReadOnly = false;
                }
            }

            var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            WriteChunksToStream(chunks, fileStream);
        }

        /// <summary>
        /// Returns the bytes needed to reach the next multiple of the alignment, which must be a
        /// power of two for the mask to work. With alignment 2 and position 5, mask is 1 and (2 -
        /// 1) &amp; 1 = 1; position 4 gives (2 - 0) &amp; 1 = 0.
        /// </summary>
        public static int GetPaddingToMatchAlignment(int powerOfTwoAlignment, int position)
        {
            var mask = powerOfTwoAlignment - 1;
            var alignedOffset = (powerOfTwoAlignment - (position & mask)) & mask;
            return alignedOffset;
        }

        public static bool IsContainerId(string chunkId)
        {
            return containerIds.Contains(chunkId);
        }

        /// <summary>
        /// Follows the id path from root and throws, naming the whole path, when any step is
        /// missing.
        /// </summary>
        public static RiffChunk GetSubChunk(RiffChunk root, params string[] ids)
        {
            var subChunk = GetSubChunkOrDefault(root, ids);
            if (subChunk == null)
            {
                var exceptionMessage = string.Format("The chunk with id '{0}' has no sub chunk with id path {1}.", root.Id, string.Join("/", ids));
                throw new ArgumentException(exceptionMessage);
            }

            return subChunk;
        }

        /// <summary>
        /// Tries each root in order and returns the first non-null match, or null.
        /// </summary>
        public static RiffChunk GetSubChunkOrDefault(RiffChunk[] roots, params string[] ids)
        {
            return roots.Select((root) => GetSubChunkOrDefault(root, ids)).FirstOrDefault((chunk) => chunk != null);
        }

        /// <summary>
        /// An empty path returns root itself. A missing step yields null, and the recursion carries
        /// it to the end because GetDirectSubChunkOrDefault returns null for anything that is not a
        /// container, null included.
        /// </summary>
        public static RiffChunk GetSubChunkOrDefault(RiffChunk root, params string[] ids)
        {
            if (ids.Length == 0)
            {
                return root;
            }

            var currentId = ids[0];
            var subChunk = GetDirectSubChunkOrDefault(root, currentId);
            return GetSubChunkOrDefault(subChunk, ids.Skip(1).ToArray());
        }

        public static RiffChunk GetDirectSubChunk(RiffChunk root, string id)
        {
            var subChunk = GetDirectSubChunkOrDefault(root, id);

            if (subChunk == null)
            {
                var exceptionMessage = string.Format("The chunk with id '{0}' does not have a sub chunk with id '{1}'.", root.Id, id);
                throw new ArgumentException(exceptionMessage);
            }

            return subChunk;
        }

        /// <summary>
        /// Searches only direct children, and the first child with a matching id wins; leaf chunks
        /// have no children.
        /// </summary>
        public static RiffChunk GetDirectSubChunkOrDefault(RiffChunk root, string id)
        {
            var container = root as ContainerRiffChunk;
            if (container != null)
            {
                return container.SubChunks.FirstOrDefault((c) => c.Id == id);
            }

            return null;
        }

        public static RiffChunk GetChunkWithIdOrDefault(this IEnumerable<RiffChunk> chunks, string id)
        {
            return chunks.FirstOrDefault((chunk) => chunk.Id == id);
        }

        /// <summary>
        /// Finds or builds the container path below root and appends the chunk there, growing that
        /// container and its parent chain.
        /// </summary>
        public static void AddSubChunk(ContainerRiffChunk root, RiffChunk subChunk, params string[] chunkTagPathToContainer)
        {
            var container = FindOrCreateContainerChunk(root, chunkTagPathToContainer);
            container.AddSubChunk(subChunk);
        }

        /// <summary>
        /// When a step has no matching child, a new empty LIST container with form type INFO is
        /// added, with Size 4 covering only the form type; its id is LIST whatever tag was asked
        /// for. An existing child that is not a container makes the walk throw.
        /// </summary>
        private static ContainerRiffChunk FindOrCreateContainerChunk(ContainerRiffChunk root, params string[] chunkTagPath)
        {
            if (chunkTagPath.Length == 0)
            {
                return root;
            }

            var chunkTag = chunkTagPath[0];

            var childChunk = GetDirectSubChunkOrDefault(root, chunkTag);
            ContainerRiffChunk childContainer;
            if (childChunk == null)
            {
                childContainer = GetAsContainerOrThrow(root);
                childChunk = new ContainerRiffChunk(RiffUtil.LIST_ID, 4, childContainer, ContainerRiffChunk.FORM_TYPE_INFO_ID);
                childContainer.AddSubChunk(childChunk);
            }

            var parentContainer = GetAsContainerOrThrow(childChunk);

            return FindOrCreateContainerChunk(parentContainer, chunkTagPath.Skip(1).ToArray());
        }

        private static ContainerRiffChunk GetAsContainerOrThrow(RiffChunk root)
        {
            var parentContainer = root as ContainerRiffChunk;
            if (parentContainer == null)
            {
                var exceptionMessage = string.Format("The chunk with id {0} is not a container.", root.Id);
                throw new InvalidOperationException(exceptionMessage);
            }

            return parentContainer;
        }

        /// <summary>
        /// True if any root contains the full path; an empty path counts as found.
        /// </summary>
        public static bool HasSubChunks(RiffChunk[] roots, params string[] ids)
        {
            return roots.Select((root) => HasSubChunks(root, ids)).Any((res) => res);
        }

        public static bool HasSubChunks(RiffChunk root, params string[] ids)
        {
            if (ids.Length == 0)
            {
                return true;
            }

            var currentId = ids[0];
            var subChunk = GetDirectSubChunkOrDefault(root, currentId);
            if (subChunk == null)
            {
                return false;
            }

            return HasSubChunks(subChunk, ids.Skip(1).ToArray());
        }

        /// <summary>
        /// With a positive size the result is cut or zero-padded to exactly that length: "abc" with
        /// size 4 gives three bytes and a zero. Size 0 keeps the encoded length.
        /// </summary>
        public static byte[] GetBytes(string text, int size = 0)
        {
            var bytes = chunkEncoding.GetBytes(text);
            if (size > 0)
            {
                if (bytes.Length != size)
                {
                    Array.Resize<byte>(ref bytes, size);
                }
            }

            return bytes;
        }

        public static string GetString(byte[] data)
        {
            return chunkEncoding.GetString(data);
        }

        /// <summary>
        /// Total bytes the chunk takes in a file: header, payload and pad byte. A leaf of Size 5
        /// gives 8 + 5 = 13, padded to 14; a container adds its children's totals to a 12-byte
        /// header instead of using its stored Size.
        /// </summary>
        public static uint GetTotalChunkSize(RiffChunk chunk)
        {
            if (chunk is DataRiffChunk)
            {
                return GetTotalDataRiffChunkSize((DataRiffChunk)chunk);
            }

            if (chunk is ContainerRiffChunk)
            {
                return GetTotalContainerRiffChunkSize((ContainerRiffChunk)chunk);
            }

            throw new ArgumentException("The chunk of type '" + chunk.GetType().FullName + "' is unexpected.");
        }

        private static uint GetTotalDataRiffChunkSize(DataRiffChunk chunk)
        {
            return PadSizeTo16BitBoundaries(8 + chunk.Size);
        }

        private static uint GetTotalContainerRiffChunkSize(ContainerRiffChunk container)
        {
            const int HEADER_SIZE = 12;

            // Summed as long and then narrowed to uint.
            var totalSize = HEADER_SIZE + container.SubChunks.Sum((c) => (long)GetTotalChunkSize(c));

            return PadSizeTo16BitBoundaries((uint)totalSize);
        }

        private static uint PadSizeTo16BitBoundaries(uint size)
        {
            return size + (uint)GetPaddingToMatchAlignment(2, (int)size);
        }

        public delegate void LogDelegate(string format, params object[] args);

        /// <summary>
        /// Current indentation shared by all DumpChunk calls: one tab is added before a container's
        /// children and removed after them.
        /// </summary>
        static string ident = string.Empty;

        /// <summary>
        /// Logs the id and size. A container also logs its child count and form type, then dumps
        /// each child on a new line prefixed with indentation and an arrow.
        /// </summary>
        public static void DumpChunk(RiffChunk c, LogDelegate log)
        {
            log("{0} - {1} bytes", c.Id, c.Size);

            var container = c as ContainerRiffChunk;
            if (container != null)
            {
                log(" {0} sub chunks formType {1}{2}", container.SubChunks.Length, container.FormType, Environment.NewLine);
                ident += "\t";
                foreach (var subChunk in container.SubChunks)
                {
                    log("{0}--> ", ident);
                    RiffUtil.DumpChunk(subChunk, log);
                }
                ident = ident.Substring(0, ident.Length - 1);
            }
            else
            {
                log(Environment.NewLine);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static void DumpChunkToConsole(RiffChunk c)
        {
            // Console.Write fits LogDelegate through its overload that takes a format string and
            // arguments.
            DumpChunk(c, Console.Write);
        }

        /// <summary>
        /// Builds a parentless leaf whose Size is the ASCII byte count of the text, with no
        /// terminator or padding added, ready to be placed with AddSubChunk.
        /// </summary>
        public static DataRiffChunk CreateCustomTagLeaveChunk(string tag, string text)
        {
            var bytes = RiffUtil.GetBytes(text);
            var size = (uint)bytes.Length;
            return new DataRiffChunk(tag, size, null, bytes);
        }
    }
}
