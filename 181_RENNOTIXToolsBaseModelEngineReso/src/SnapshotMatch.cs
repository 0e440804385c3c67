/*
 * Recognises resource-graph snapshot files by their file name and splits the name into scene,
 * platform and capture time. TryParse matches only the file-name part of the path, so folders
 * never affect the match, but on success it keeps the whole path.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// A resource-graph snapshot file named as PackResourceGraph names it:
    /// "&lt;scene&gt;_&lt;platform&gt;-&lt;yyyy-MM-dd HH.mm.ss&gt;.info[.gz]".
    /// </summary>
    public sealed class SnapshotMatch {
        /// <summary>
        /// The scene group is greedy and the platform cannot hold an underscore, so for
        /// "a_b_pc-..." the scene is "a_b" and the platform "pc".
        /// </summary>
        private static readonly Regex pattern = new Regex(@"^(?<scene>.+)_(?<platform>[^_]+)-(?<time>\d{4}-\d{2}-\d{2} \d{2}\.\d{2}\.\d{2})\.info(\.gz)?$", RegexOptions.IgnoreCase);

        public string Path { get; private set; }
        public string SceneName { get; private set; }
        public string Platform { get; private set; }
        public DateTime Time { get; private set; }
        /// <summary>
        /// Looked up from the platform text on every read; nothing is cached here.
        /// </summary>
        public TargetPlatform TargetPlatform { get { return Singleton<TargetPlatformFactory>.Instance[Platform]; } }

        public static bool TryParse(string path, out SnapshotMatch match) {
            match = null;
            Match m = pattern.Match(System.IO.Path.GetFileName(path));
            if (!m.Success) return false;
            match = new SnapshotMatch {
                Path = path,
                SceneName = m.Groups["scene"].Value,
                Platform = m.Groups["platform"].Value,
                Time = DateTime.ParseExact(m.Groups["time"].Value, "yyyy-MM-dd HH.mm.ss", CultureInfo.InvariantCulture)
            };
            return true;
        }
    }
}
