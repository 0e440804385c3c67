/*
 * Builds sound definition masters from a module info resource. Each enum whose name ends in
 * "SoundDefs.EDefinition" becomes a master, with its enum items as the expected definition keys.
 * It also maps an old-format master resource ID to a master name.
 */
namespace RENNOTIX.Tools.SoundModel {
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Moduleinfo;
    using RENNOTIX.Tools.Resource;

    public sealed class SoundDefinitionsMaster {
        private const string SOUNDDEFS_NAME_PATTERN = "SoundDefs.EDefinition";

        public string Name { get; private set; }
        public IEnumerable<EnumInfo.Item> Items { get { return items; } }
        public int ItemCount { get { return items.Count; } }

        private readonly List<EnumInfo.Item> items = new List<EnumInfo.Item>();

        public static string ConvertMasterResourceToName(
            ResourceID resourceID, List<SoundDefinitionsMaster> masters) {
            // Matching is case-insensitive: a master matches when its name appears anywhere in the
            // ID text. The first match in list order wins, and an empty string means no match.
            string idStr = resourceID.ToString().ToLower();
            SoundDefinitionsMaster master =
                masters.Find(m => idStr.Contains(m.Name.ToLower()));
            return master == null ? string.Empty : master.Name;
        }

        public static IEnumerable<SoundDefinitionsMaster> LoadMasters(
            ResourceID masterModuleID) {
            G2Debug.Require(!G2Utility.ResourceIDExtension.IsNullOrEmpty(masterModuleID));
            ModuleInfo moduleInfo = GetModuleInfo(masterModuleID);
            if ((object) moduleInfo == null) {
                throw new System.ArgumentException(
                    string.Format("Can't load {0}", masterModuleID));
            }
            // The query is deferred, so new master objects are created on each enumeration.
            // LoadDefinitions takes a List, so the result must be materialized, for example with
            // ToList.
            return (from enumInfo in moduleInfo.enums
                    where enumInfo.Name.EndsWith(SOUNDDEFS_NAME_PATTERN)
                    select new SoundDefinitionsMaster(enumInfo));
        }

        private SoundDefinitionsMaster(EnumInfo soundDefEnum) {
            Name = GetNameFromEnumTypeName(soundDefEnum.Name);
            items.AddRange(soundDefEnum.items);
        }

        /// <summary>
        /// The constructor is only reached through LoadMasters' filter, so the marker is always
        /// present here.
        /// </summary>
        private static string GetNameFromEnumTypeName(string enumTypeName) {
            int periodIndex = enumTypeName.IndexOf(".EDefinition");
            // Drops the first character and the one before ".EDefinition". For example,
            // "XFooSoundDefs.EDefinition" gives "FooSoundDef".
            return enumTypeName.Substring(1, periodIndex - 2);
        }

        /// <summary>
        /// Returns null only when the resource stream is missing. A deserialization error
        /// propagates to LoadMasters.
        /// </summary>
        private static ModuleInfo GetModuleInfo(ResourceID masterModuleID) {
            using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(masterModuleID, 100)) {
                if (stream != null) {
                    return (ModuleInfo) moduleInfoSerializer.Deserialize(stream);
                }
            }
            return null;
        }

        private static readonly XmlSerializer moduleInfoSerializer =
            new XmlSerializer(typeof(ModuleInfo));
    }
}
