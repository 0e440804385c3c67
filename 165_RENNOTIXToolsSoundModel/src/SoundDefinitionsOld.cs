/*
 * Older definitions layout that names its master by resource ID; it is read only when MasterName
 * is empty.
 */
namespace RENNOTIX.Tools.SoundModel {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using RENNOTIX.Tools.G2Utility;

    [Serializable]
    public class SoundDefinitionsOld {
        public ResourceID MasterID;
        public ResourceID ParentID;
        public List<SoundDefinitionEntry> Entries;
    }
}
