/*
 * Declares one packing call taking a context, source and target resource IDs, and string options.
 */
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Resource
{
    public interface IResourcePacker
    {
        bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options);
    }
}
