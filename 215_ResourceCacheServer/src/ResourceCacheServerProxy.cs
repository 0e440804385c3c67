/*
 * Forwards each interface call as a named remote call over one connection, opened in the
 * constructor, and raises an event when that connection drops. All methods share that readonly
 * connection, so the constructor must succeed before any call. Connect and Query cast the returned
 * object to their result type, while Disconnect and ResourceUploaded use CallNoReturn and get no
 * result back.
 */
namespace ResourceCacheServer
{
    using System;
    using System.Collections.Generic;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Connection;

    public class ResourceCacheServerProxy : IResourceCacheServer
    {
        public ResourceCacheServerProxy(string address, int port)
        {
            this.connection = Singleton<ConnectionManager>.Instance.CreateConnection(address, port, 15000);
            // A null connection becomes a RemoteCallException, so a proxy is never built without a
            // connection.
            if (this.connection == null)
            {
                throw new RemoteCallException($"Connection to {address}:{port} could not be made");
            }
            this.connection.Disconnected += new GenericDelegates.VoidFunc(this.OnDisconnected);
            // The connection is registered as an outgoing site named ResourceCacheServer before
            // any Call or CallNoReturn below uses it.
            Singleton<RemoteCallManager>.Instance.RegisterOutgoingRemoteSite(this.connection, "ResourceCacheServer");
        }

        public ConnectInfo Connect(ClientInfo clientInfo)
        {
            return (ConnectInfo) Singleton<RemoteCallManager>.Instance.Call(this.connection, "Connect", new object[] { clientInfo });
        }

        public void Disconnect(Guid clientID)
        {
            Singleton<RemoteCallManager>.Instance.CallNoReturn(this.connection, "Disconnect", new object[] { clientID });
        }

        private void OnDisconnected()
        {
            // Copying the event to a local before the null check means a handler removed in
            // between cannot lead to invoking null.
            ResourceCacheServerDisconnectedHandler resourceDatabaseDisconnected = this.ResourceDatabaseDisconnected;
            if (resourceDatabaseDisconnected != null)
            {
                resourceDatabaseDisconnected.Invoke();
            }
        }

        public QueryResult Query(Guid clientID, QueryInfo query)
        {
            return (QueryResult) Singleton<RemoteCallManager>.Instance.Call(this.connection, "Query", new object[] { clientID, query });
        }

        public void ResourceUploaded(Guid clientID, Guid uploadedFilename, ResourceID resourceID, MD5 md5, MD5 buildInfoMD5, List<ResourceVersionID> dependencies)
        {
            Singleton<RemoteCallManager>.Instance.CallNoReturn(this.connection, "ResourceUploaded", new object[] { clientID, uploadedFilename, resourceID, md5, buildInfoMD5, dependencies });
        }

        private readonly Connection connection;

        public event ResourceCacheServerDisconnectedHandler ResourceDatabaseDisconnected;

        public delegate void ResourceCacheServerDisconnectedHandler();
    }
}
