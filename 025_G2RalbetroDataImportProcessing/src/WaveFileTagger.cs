using System;
using System.Linq;

namespace G2RalbetroDataImportProcessing
{
    public static class WaveFileTagger
    {
        /// <summary>
        /// Static initializers run in textual order, but LAST_MODIFIED_ID is a const and is
        /// inlined, so the array already holds "lmod" here.
        /// </summary>
        private readonly static string[] lastModifiedRiffPath = new string[] { "LIST", LAST_MODIFIED_ID };
        private const string LAST_MODIFIED_ID = "lmod";

        public static string GetTag(string filepath, params string[] chunkTagPath)
        {
            var chunks = Riff.RiffUtil.ReadChunksFromFile(filepath);
            var riffChunk = GetRiffRootOrDefault(chunks);
            // Returns null when the path is missing or ends in a container chunk instead of a data
            // chunk.
            return (Riff.RiffUtil.GetSubChunkOrDefault(riffChunk, chunkTagPath) as Riff.DataRiffChunk)?.DataAsString;
        }

        /// <summary>
        /// Sets a tag of this file to the given value
        /// </summary>
        /// <param name="filepath">the file, either wav oder wem, both containing a Riff data chunk structure, listing their tags with chunk ids</param>
        /// <param name="data">the new value for tag</param>
        /// <param name="chunkTagPath">containing the chunkids, starting at "Riff" for wav/wem</param>
        public static void SetTag(string filepath, string data, params string[] chunkTagPath)
        {
            var chunks = Riff.RiffUtil.ReadChunksFromFile(filepath);
            var riffChunk = GetRiffRootOrDefault(chunks);

            if(riffChunk != null)
            {
                var oldTag = Riff.RiffUtil.GetSubChunkOrDefault(riffChunk, chunkTagPath) as Riff.DataRiffChunk;
                if (oldTag == null)
                {
                    // A missing leaf is created under its parent path, which is every id but the
                    // last.
                    oldTag = Riff.RiffUtil.CreateCustomTagLeaveChunk(chunkTagPath.Last(), data);
                    var subpath = chunkTagPath.Take(chunkTagPath.Length - 1).ToArray();
                    Riff.RiffUtil.AddSubChunk(riffChunk, oldTag, subpath);
                }
                else
                {
                    oldTag.DataAsString = data;
                }

                // The whole chunk tree is written back, so the file is rewritten even when only
                // one tag changed.
                Riff.RiffUtil.WriteChunksToFile(chunks, filepath, true);
            }
            else
                throw new ArgumentException("The given file ist not a valid wave file.");
        }

        /// <summary>
        /// Reads the timestamp from a wave file
        /// </summary>
        /// <param name="filepath">the filepath</param>
        /// <returns>a timestamp from file or null</returns>
        public static DateTime? GetLastModifiedTimestamp(string filepath)
        {
            var dataStr = GetTag(filepath, lastModifiedRiffPath);
            // AssumeUniversal treats a string without offset as UTC; the result is converted to
            // local time. Null or unparsable tags yield null.
            if (DateTime.TryParse(dataStr, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AssumeUniversal, out var timestamp))
            {
                return timestamp;
            }
            else return null;
        }

        /// <summary>
        /// Sets the timestamp inside the given wave file
        /// </summary>
        /// <param name="filepath">the filepath of the wave file</param>
        /// <param name="timestamp">the timestamp</param>
        public static void SetLastModifiedTimestamp(string filepath, DateTime timestamp)
        {
            // Round-trip format in UTC, e.g. 2:30 pm at UTC+2 is stored as ...T12:30:00.0000000Z.
            var timestampstr = timestamp.ToUniversalTime().ToString("O", System.Globalization.DateTimeFormatInfo.InvariantInfo);

            SetTag(filepath, timestampstr, lastModifiedRiffPath);
        }

        /// <summary>
        /// Throws InvalidCastException if a "RIFF" chunk exists but is not a container.
        /// </summary>
        private static Riff.ContainerRiffChunk GetRiffRootOrDefault(Riff.RiffChunk[] chunks) => (Riff.ContainerRiffChunk)Riff.RiffUtil.GetChunkWithIdOrDefault(chunks, "RIFF");
    }
}
