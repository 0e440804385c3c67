/*
 * Declares the calls a client makes to the resource cache server: connect, query, report an
 * uploaded resource with its hashes and dependencies, and disconnect.
 */
namespace ResourceCacheServer
{
    using System;
    using System.Collections.Generic;
    using RENNOTIX.Tools.G2Utility;

    public interface IResourceCacheServer
    {
        ConnectInfo Connect(ClientInfo clientInfo);
        void Disconnect(Guid clientID);
        QueryResult Query(Guid clientID, QueryInfo query);
        void ResourceUploaded(Guid clientID, Guid uploadedFilename, ResourceID resourceID, MD5 md5, MD5 buildInfoMD5, List<ResourceVersionID> dependencies);
    }
}
