/*
 * Supplies a protocol version and two port numbers, one for RPC and one for a file server, as
 * read-only static properties backed by private static fields.
 */
namespace RENNOTIX.Tools.Resource
{
    public class ResourceCacheVersionSettings
    {
        public static int ProtocolVersion { get { return protocolVersion; } }
        public static int RPCPort { get { return rpcPort; } }
        public static int FileServerPort { get { return fileServerPort; } }

        private static int protocolVersion = 4;
        private static int rpcPort = 15206;
        private static int fileServerPort = 15207;
    }
}
