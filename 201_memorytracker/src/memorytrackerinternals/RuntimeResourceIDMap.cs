/*
 * Loads a gzip-compressed text file from the project's Runtime folder into a dictionary that maps
 * runtime resource ids to resource ids, and looks ids up through the indexer.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

using RENNOTIX.Tools.G2Utility;

namespace memorytrackerinternals
{
    internal sealed class RuntimeResourceIDMap
    {
        public static readonly string RID64_MAP_FILENAME = "runtimeresourceids.gz";


        public ResourceID this[RENNOTIX.Tools.G2Utility.RuntimeResourceID rid]
        {
            get
            {
                // A missing id yields the default ResourceID value instead of an exception.
                ResourceID ret;
                map.TryGetValue(rid, out ret);
                return ret;
            }
        }


        public void Load()
        {
            string path = PathUtil.Combine(new string[] { ProjectPath.Path, "Runtime", RID64_MAP_FILENAME });
            map.AddRange(GetIDMap(path));
        }


        /// <summary>
        /// This is a lazy iterator: the file opens when Load starts enumerating it and closes when
        /// enumeration ends.
        /// </summary>
        static IEnumerable<KeyValuePair<RENNOTIX.Tools.G2Utility.RuntimeResourceID, ResourceID>> GetIDMap(string path)
        {
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (GZipStream gzip = new GZipStream(file, CompressionMode.Decompress))
            using (TextReader reader = new StreamReader(gzip))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line skips its first character, reads characters 1 to 16 as a hex
                    // 64-bit id and takes the text from index 19 as the resource id. For example,
                    // the hex field 00000000000000FF gives 255. A line that is too short or has a
                    // bad hex field throws.
                    ulong rid64 = ulong.Parse(line.Substring(1, 16), System.Globalization.NumberStyles.HexNumber);
                    RENNOTIX.Tools.G2Utility.RuntimeResourceID rid = RENNOTIX.Tools.G2Utility.RuntimeResourceID.FromULong(rid64);
                    ResourceID resID = line.Substring(19).AsResourceID();
                    yield return new KeyValuePair<RENNOTIX.Tools.G2Utility.RuntimeResourceID, ResourceID>(rid, resID);
                }
            }
        }


        readonly Dictionary<RENNOTIX.Tools.G2Utility.RuntimeResourceID, ResourceID> map = new Dictionary<RENNOTIX.Tools.G2Utility.RuntimeResourceID, ResourceID>();

    }
}
