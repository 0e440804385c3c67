/*
 * Declares lookups by resource ID: existence check, build-info stream, and file path.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System.IO;

namespace RENNOTIX.Tools.Build
{
    public interface IResourceServer
    {
        bool DoesResourceExist(ResourceID id);
        Stream LoadBuildInfo(ResourceID id);
        string ConvertResourceIDToFilePath(ResourceID id);
    }
}
