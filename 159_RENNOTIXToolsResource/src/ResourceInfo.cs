using System;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// What the file system says about a source resource: whether it exists, is read-only, and when
    /// it was last written. The resource server hands it to clients through "GetResourceInfo".
    /// </summary>
    public class ResourceInfo
    {
        public bool Exists { get; set; }
        public bool IsReadOnly { get; set; }
        public DateTime LastModificationTime { get; set; }
    }
}
