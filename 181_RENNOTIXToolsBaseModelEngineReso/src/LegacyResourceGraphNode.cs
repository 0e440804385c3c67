/*
 * Serializable node record holding flags, a size, a pack time starting at zero and referenced
 * resource IDs.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    [Serializable]
    public class LegacyResourceGraphNode {
        public bool root;
        public bool module;
        public bool success;
        public int size;
        public TimeSpan packTime = TimeSpan.Zero;
        public List<ResourceID> references = new List<ResourceID>();
    }
}
