/*
 * Mutable holder of a resource's parent ID, directory flag and last write time.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.Protocol
{
    /**
     * ResourceInfo specialized for the file:/ protocol.
     */
    public class ProtocolResourceInfo
    {
        #region Interface

        public ResourceID parentId;
        public bool isDirectory;
        public DateTime lastWriteTime;

        #endregion
    }
}
