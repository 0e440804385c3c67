/*
 * Gives the length and the line file names of an event resource, based on the wav resources listed
 * in its Dependencies property. The dependency string is split into an optional prefix and
 * '|'-separated entries, and only entries ending in wav are kept. Entries for the preferred
 * language are used when any exist, otherwise all languages are used. Only dependencies that exist
 * on disk are turned into wav helpers. When the properties change, the helper moves its
 * DataChanged subscriptions from the old wav dependencies to the new ones, so a change in any wav
 * is raised again as a change of this event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Misc {
    public class RalbetroEventResourceHelper : ResourceHelper
    {

        /// <summary>
        /// Matched without regard to case against the start of each dependency entry, before the
        /// prefix is added.
        /// </summary>
        const string PREFERRED_DEPENDENCY_LANGUAGE = "english(us)";

        
        internal RalbetroEventResourceHelper(ResourceID resource) : base(resource) {}


        /// <summary>
        /// Real-time length in seconds of this temp dialogue
        /// </summary>
        public double Length {
            get
            {
               // The constant 0.1 acts as a floor: with no wav dependencies the length is 0.1, and
               // a wav with no Duration, which reports -1, never wins.
               return WavDependencies.Select(w => w.Duration).Concat(new[] { 0.1 }).Max();
            }
        }

        public ISet<string> LineFilenames {
            get
            {
                // A set, so two wavs that differ only in folder collapse to one name as far as the
                // comparer treats them as equal.
                HashSet<string> result = new HashSet<string>(new FilenameEqualityComparer());

                var waveResourceIDs = WavDependencies.Select(w => w.Resource.InnermostSourceResourceID);
                foreach (var waveResourceID in waveResourceIDs)
                {
                    string id = waveResourceID.ToString();
                    // Keeps the last segment after either kind of slash, so "a/b\c.wav" gives
                    // "c.wav".
                    string filename = id.Split(new char[] {'/', '\\'}).LastOrDefault();
                    if (filename == null) filename = id;
                    
                    result.Add(filename);
                }
                return result;
            }
        }

        private IEnumerable<WavResourceHelper> WavDependencies {
            get {
                string dependencyList = GetResourceProperty("Dependencies");
                        
                // The Ralbetro event resource references wav resources for all languages. 
                // Try using the preferred one and otherwise use any
                List<ResourceID> preffered = GetDependencies(dependencyList, PREFERRED_DEPENDENCY_LANGUAGE);
                // If no entry is in the preferred language, the string is parsed again without a
                // language filter.
                List<ResourceID> fallback = preffered.Any() ? preffered : GetDependencies(dependencyList);
                IEnumerable<ResourceID> existing = fallback.Where(Singleton<ResourceDatabase>.Instance.IsExistingFile);
                // OfType drops any helper the manager returns that is not a WavResourceHelper.
                return existing.Select(ResourceHelperManager.Instance.GetResourceInfo).OfType<WavResourceHelper>();
            }
        }

        private List<ResourceID> GetDependencies(Dictionary<string, string> resourceProperties) {
            // Used by the change-subscription methods; a null map or a missing "Dependencies" key
            // yields an empty list.
            if (resourceProperties == null) return new List<ResourceID>(0);

            string dependencyList;
            resourceProperties.TryGetValue(@"Dependencies", out dependencyList);
            return GetDependencies(dependencyList);
        }

        private List<ResourceID> GetDependencies(string dependencyString, string filterLanguage = null) {
            if (string.IsNullOrEmpty(dependencyString)) return new List<ResourceID>(0);

            // Source bank
            string prefix = string.Empty;
            IEnumerable<string> dependencies = null;
            // Text before '#' is the prefix and text after it holds the entries; sections after a
            // second '#' are ignored.
            string[] sections = dependencyString.Split(new[] { '#' });
            if (sections.Length == 1) {
                dependencies = sections[0].Split(new[] { '|' });
            } else {
                prefix = sections[0];
                dependencies = sections[1].Split(new[] { '|' });
            }
            if (filterLanguage != null)
                dependencies = dependencies.Where(dep => IsDepedencyInLanguage(dep, filterLanguage));

            IEnumerable<string> wavDependencies = dependencies.Select(dependency => prefix + dependency).Where(IsWaveDependencyUri);
            return wavDependencies.Select(uri => new ResourceID(uri)).ToList();
        }

        private static bool IsWaveDependencyUri(string dependencyUri) {
            return PathUtil.GetExtensionWithoutDot(dependencyUri) == "wav";
        }

        private static bool IsDepedencyInLanguage(string depency, string language) {
            return depency.StartsWith(language + @"/", StringComparison.OrdinalIgnoreCase);
        }

        protected override string GetDerivedExtension() {
            return "wwisebank";
        }

        


        /// <summary>
        /// Unsubscribes using the old properties, so handlers attached to dependencies that are
        /// removed do not stay behind.
        /// </summary>
        protected override void BeforePropertiesChange(Dictionary<string, string> resourceProperties) {
            UnregisterForChanges(resourceProperties);
        }

        protected override void AfterPropertiesChange(Dictionary<string, string> resourceProperties) {
            // Subscribes to every wav dependency in every language, with no filter and no
            // existence check, not only those used for Length.
            RegisterForChanges(resourceProperties);
        }

        private void RegisterForChanges(Dictionary<string, string> resourceProperties) {
            foreach (ResourceID id in GetDependencies(resourceProperties)) {
                var dep = (WavResourceHelper)ResourceHelperManager.Instance.GetResourceInfo(id);
                dep.DataChanged += OnWavResourceChanged;
            }
        }

        private void UnregisterForChanges(Dictionary<string, string> resourceProperties) {
            foreach (ResourceID id in GetDependencies(resourceProperties))
            {
                var dep = (WavResourceHelper)ResourceHelperManager.Instance.GetResourceInfo(id);
                dep.DataChanged -= OnWavResourceChanged;
            }
        }

        private void OnWavResourceChanged(ResourceID _) {
            RaiseDataChanged();
        }
    }
}
