/*
 * Loads a sound definitions resource and fits its entry list to a named master. LoadDefinitions
 * parses the XML, deserializes it as SoundDefinitions, and records the raw keys if the caller
 * asked for them. It then fills in MasterName from the older MasterID layout when the name is
 * missing. Only after that does it hand the result to ReconcileEntriesWithMasterKeys. The master
 * list passed in must already hold the master named by the file, or loading fails.
 */
namespace RENNOTIX.Tools.SoundModel {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.Exchange;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Moduleinfo;
    using RENNOTIX.Tools.Resource;

    [Serializable]
    public class SoundDefinitions {
        public string MasterName;
        public ResourceID ParentID;
        public List<SoundDefinitionEntry> Entries;

        public static SoundDefinitions LoadDefinitions(
            ResourceID definitionsID,
            List<SoundDefinitionsMaster> masters,
            HashSet<string> preReconcileKeysOrNull = null) {
            var xmlDocument = new XmlDocument();
            // External resources are not resolved while the document is parsed.
            xmlDocument.XmlResolver = null;
            using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(definitionsID, 100)) {
                if (stream == null) {
                    throw new InvalidDataException(
                        string.Format("Couldn't load definitions file '{0}'", definitionsID));
                }
                xmlDocument.Load(stream);
            }
            SoundDefinitions result = (SoundDefinitions)
                G2XmlSerializer.DefaultInstance.DeserializeNode(
                    typeof(SoundDefinitions), xmlDocument.DocumentElement);
            // Keys are copied here, before reconciliation can rename or drop entries, so the
            // caller sees them exactly as stored in the file.
            if (preReconcileKeysOrNull != null) {
                CollectionUtil.AddRange(preReconcileKeysOrNull,
                    result.Entries.Select(entry => entry.Key));
            }
            // Older files have no MasterName. The same root node is deserialized again as
            // SoundDefinitionsOld to read its MasterID.
            if (string.IsNullOrEmpty(result.MasterName)) {
                SoundDefinitionsOld old = (SoundDefinitionsOld)
                    G2XmlSerializer.DefaultInstance.DeserializeNode(
                        typeof(SoundDefinitionsOld), xmlDocument.DocumentElement);
                if (ResourceID.IsNullOrEmpty(old.MasterID)) {
                    throw new InvalidDataException(
                        string.Format("Could not load either new or old format"));
                }
                // If no master name occurs in the resource ID, this yields an empty string, and
                // the Ensure below then fails.
                result.MasterName = SoundDefinitionsMaster.ConvertMasterResourceToName(
                    old.MasterID, masters);
            }
            G2Debug.Ensure(!string.IsNullOrEmpty(result.MasterName));
            if (result.Entries == null) {
                Trace.TraceSink.TraceError("Sound Definition",
                    string.Format("No sound definition entries found while loading {0}", definitionsID));
                throw new InvalidDataException("Empty sound definition entries");
            }
            ReconcileEntriesWithMasterKeys(result, masters);
            return result;
        }

        public class InvalidMasterNameException : Exception {
            public InvalidMasterNameException(string message) : base(message) { }
        }

        /// <summary>
        /// Rebuilds Entries in the master's item order, matching keys case-insensitively. A matched
        /// entry keeps its data but takes the master's casing, an unmatched item gets a new entry,
        /// and entries the master lacks are dropped. For example, entries "footstep" and "Old"
        /// against master items "Footstep" and "Jump" give the renamed footstep entry, then a new
        /// "Jump".
        /// </summary>
        public static void ReconcileEntriesWithMasterKeys(
            SoundDefinitions soundDefinitions, List<SoundDefinitionsMaster> masters) {
            G2Debug.Require(soundDefinitions.Entries != null);
            G2Debug.Require(masters != null);
            SoundDefinitionsMaster correspondingMaster =
                masters.Find(m => m.Name == soundDefinitions.MasterName);
            // The name match here is case-sensitive, unlike the key matching below.
            if (correspondingMaster == null) {
                throw new InvalidMasterNameException(
                    string.Format("Unable to find a SoundDefinitionsMaster named {0}",
                        soundDefinitions.MasterName));
            }
            // Two entries whose keys differ only in case make ToDictionary throw an
            // ArgumentException.
            var oldEntries =
                soundDefinitions.Entries.ToDictionary(e => e.Key.ToLower(), e => e);
            soundDefinitions.Entries = new List<SoundDefinitionEntry>();
            foreach (EnumInfo.Item enumItem in correspondingMaster.Items) {
                string newEnumName = enumItem.name;
                var oldEntryOrNull = DictionaryUtil.GetValueOrDefault(oldEntries, newEnumName.ToLower());
                if (oldEntryOrNull != null) {
                    oldEntryOrNull.Key = newEnumName;
                    soundDefinitions.Entries.Add(oldEntryOrNull);
                }
                else {
                    soundDefinitions.Entries.Add(new SoundDefinitionEntry(newEnumName));
                }
            }
            // After the rebuild there is exactly one entry per master item.
            G2Debug.Ensure(
                soundDefinitions.Entries.Count ==
                    (correspondingMaster == null ? 0 : correspondingMaster.ItemCount));
        }
    }
}
