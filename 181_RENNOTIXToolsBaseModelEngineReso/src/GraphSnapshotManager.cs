/*
 * Finds snapshot info files in one directory and filters them by scene name and target platform.
 * The ResourceID overload derives these filters and passes them on to the string overload, which
 * does the file listing and matching. A null filter matches everything.
 */
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    public sealed class GraphSnapshotManager {
        private readonly string basePath;
        public GraphSnapshotManager(string basePath) {
            this.basePath = basePath;
        }
        public IEnumerable<SnapshotMatch> GetSnapshots() {
            return GetSnapshots(null, null);
        }
        /// <summary>
        /// A null scene applies no filter. A scene whose name cannot be derived yields an empty
        /// list. A platform filter is set only for derived resources, looked up from the resource's
        /// extension.
        /// </summary>
        public IEnumerable<SnapshotMatch> GetSnapshots(ResourceID scene) {
            TargetPlatform targetPlatform = null;
            string sceneName = null;
            if(scene != null) {
                sceneName = SceneName.GetSceneNameFromResourceID(scene);
                if(sceneName == null) return new List<SnapshotMatch>();
                if(scene.IsDerived) targetPlatform = Singleton<TargetPlatformFactory>.Instance[scene.PlatformFromExtension];
            }
            return GetSnapshots(sceneName, targetPlatform);
        }
        public IEnumerable<SnapshotMatch> GetSnapshots(string sceneName, TargetPlatform targetPlatform) {
            // Only the top level of basePath is searched for names containing ".info", and files
            // that SnapshotMatch cannot parse are skipped.
            string[] filenames = Directory.GetFiles(basePath, "*.info*", SearchOption.TopDirectoryOnly);
            List<SnapshotMatch> list = new List<SnapshotMatch>();
            SnapshotMatch snapshotMatch;
            foreach(string filename in filenames) if(SnapshotMatch.TryParse(filename, out snapshotMatch)) {
                bool sameScene = sceneName == null || snapshotMatch.SceneName.ToLowerInvariant() == sceneName.ToLowerInvariant();
                // The snapshot's platform is lowercased and compared with targetPlatform.Name
                // exactly as given, while scene names are lowercased on both sides.
                bool sameTargetPlatform = targetPlatform == null || snapshotMatch.Platform.ToLowerInvariant() == targetPlatform.Name;
                if(sameScene) if(sameTargetPlatform) list.Add(snapshotMatch);
            }
            return list;
        }
    }
}
