/*
 * Serializes trees of RIFF chunks into a writable, seekable stream through a single BinaryWriter.
 * WriteChunk writes a chunk's id bytes and size, then either a data chunk's raw bytes or a
 * container's form type followed by each sub-chunk written recursively, then pads.
 */
using System;
using System.IO;


namespace G2RalbetroDataImportProcessing.Riff {
    public class RiffWriter : IDisposable {

        /// <summary>
        /// Created by the constructor and owned by this instance; disposing the writer also closes
        /// the stream passed in.
        /// </summary>
        private BinaryWriter writer;

        public RiffWriter(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (!stream.CanWrite) {
                throw new ArgumentException("Must be able to write to the stream");
            }
            if (!stream.CanSeek) {
                throw new ArgumentException("The stream given must be able to seek");
            }
            writer = new BinaryWriter(stream);
        }

        public void Dispose() {
            if (writer != null) {
                writer.Close();
                writer.Dispose();
                // Nulling the field makes repeated Dispose calls do nothing.
                writer = null;
            }
        }

        public void WriteChunk(RiffChunk chunk) {
            WriteCommonFields(chunk);
            if (chunk is DataRiffChunk) {
                WriteLeaveChunkSpecifics((DataRiffChunk)chunk);
            }
            else if (chunk is ContainerRiffChunk) {
                WriteContainerSpecifics((ContainerRiffChunk)chunk);
            }
            else {
                throw new ArgumentException("The given chunk's type '" + chunk.GetType().FullName + "' was unexpected and couldn't be written.");
            }
            // Runs after every chunk, nested children included, so each following chunk starts at
            // the 2-byte alignment RiffUtil computes.
            WriteAnyPadding();
        }

        private void WriteAnyPadding() {
            // Uses the stream's absolute position, so alignment is measured from the start of the
            // stream.
            int paddingNeeded = RiffUtil.GetPaddingToMatchAlignment(2, (int) writer.BaseStream.Position);
            for (int i = 0; i < paddingNeeded; i++) {
                writer.Write((byte) 0);
            }
        }

        private void WriteCommonFields(RiffChunk chunk) {
            writer.Write(chunk.IdAsBytes);
            writer.Write(chunk.Size);
        }

        private void WriteLeaveChunkSpecifics(DataRiffChunk leave) {
            writer.Write(leave.Data);
        }

        private void WriteContainerSpecifics(ContainerRiffChunk container) {
            writer.Write(container.formTypeAsBytes);
            // Children are written in SubChunks order, each with its own header and padding.
            foreach (RiffChunk child in container.SubChunks) {
                WriteChunk(child);
            }
        }

    }
}
