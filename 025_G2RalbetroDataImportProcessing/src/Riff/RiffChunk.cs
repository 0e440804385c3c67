/*
 * Models a RIFF chunk tree in memory: a base chunk with a four-character id, a size and a parent
 * link, a leaf variant holding raw bytes, and a container variant with a form type and child
 * chunks. Size changes are pushed up the parent chain, so each ancestor's stored size keeps
 * covering its children after a leaf's text is replaced or a child is added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace G2RalbetroDataImportProcessing.Riff
{
    [System.Diagnostics.DebuggerDisplay("{Id} - {Size} bytes")]
    public class RiffChunk
    {
        public const int ID_SIZE = 4;
        public const int SIZE_SIZE = 4;

        public RiffChunk(string id, uint size, RiffChunk parent = null)
        {
            this.Id = id;
            this.Size = size;
            this.Parent = parent;
        }

        public string Id { get; private set; }
        public uint Size { get; internal set; }
        public RiffChunk Parent { get; internal set; }

        /// <summary>
        /// Encodes the id and forces it to exactly four bytes, truncating or zero-padding, so a
        /// header always spends ID_SIZE bytes on it.
        /// </summary>
        public byte[] IdAsBytes { get { return RiffUtil.GetBytes(this.Id, RiffChunk.ID_SIZE); } }

        /// <summary>
        /// Yields the parent, the grandparent and so on up to the root, excluding this chunk
        /// itself; a chunk without a parent yields nothing.
        /// </summary>
        public IEnumerable<RiffChunk> AllParents
        {
            get
            {
                RiffChunk current = this;
                while (current.Parent != null)
                {
                    yield return current.Parent;
                    current = current.Parent;
                }
            }
        }

        /// <summary>
        /// Adds the same difference to this chunk and every ancestor. The subtraction is unsigned,
        /// so a smaller newSize wraps around, and adding the wrapped value wraps back to the right
        /// result: going from Size 10 to 6 adds 4294967292, giving 6.
        /// </summary>
        protected void UpdateSize(uint newSize)
        {
            var sizeDiff = newSize - this.Size;
            this.Size += sizeDiff;
            foreach (var item in this.AllParents)
            {
                item.Size += sizeDiff;
            }
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Id} - {Size} bytes")]
    public class DataRiffChunk : RiffChunk
    {
        public DataRiffChunk(string id, uint size, RiffChunk parent, byte[] data)
            : base(id, size, parent)
        {
            this.Data = data;
        }

        public byte[] Data { get; private set; }

        public string DataAsString
        {
            get
            {
                return RiffUtil.GetString(this.Data);
            }
            set
            {
                var dataAsBytes = RiffUtil.GetBytes(value);

                var sizeDiff = dataAsBytes.Length - this.Data.Length;
                var newSize = (uint)(this.Size + sizeDiff);
                // A chunk's own Size excludes its pad byte, so only ancestors take padDiff. Going
                // from Size 5 to 6 gives 0 - 1, which wraps to uint.MaxValue and so removes the
                // old pad byte from each ancestor.
                uint padDiff = (newSize % 2) - (this.Size % 2);

                this.Data = dataAsBytes;
                // The size moves by the byte difference of the new text, and ancestors also follow
                // the change of the pad byte, so this chunk and every ancestor stay consistent.
                this.UpdateSize(newSize);
                foreach (var item in this.AllParents)
                {
                    item.Size += padDiff;
                }
            }
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Id} - {Size} bytes {SubChunks.Length} sub chunks")]
    public class ContainerRiffChunk : RiffChunk
    {
        public const int FORM_TYPE_SIZE = 4;
        public const string FORM_TYPE_INFO_ID = "INFO";

        public ContainerRiffChunk(string id, uint size, RiffChunk parent, string formType)
            : this(id, size, parent, formType, Enumerable.Empty<RiffChunk>())
        {
        }

        public ContainerRiffChunk(string id, uint size, RiffChunk parent, string formType, IEnumerable<RiffChunk> subChunks)
            : base(id, size, parent)
        {
            this.FormType = formType;
            this.SubChunks = subChunks.ToArray();
        }

        public string FormType { get; private set; }
        public RiffChunk[] SubChunks { get; internal set; }

        public byte[] formTypeAsBytes { get { return RiffUtil.GetBytes(this.FormType, ContainerRiffChunk.FORM_TYPE_SIZE); } }

        /// <summary>
        /// Grows this container and its ancestors by the chunk's padded total size, header
        /// included. The added chunk's Parent is not set here; it keeps the parent it was created
        /// with.
        /// </summary>
        public void AddSubChunk(RiffChunk chunk)
        {
            this.SubChunks = this.SubChunks.Concat(new RiffChunk[] { chunk }).ToArray();
            var diffSize = RiffUtil.GetTotalChunkSize(chunk);
            this.UpdateSize((uint)(this.Size + diffSize));
        }
    }
}
