/*
 * Implements a resource packer that passes each request, with its arguments unchanged, to a new
 * ZMaterialPacker and returns that packer's result.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Packers.Utility;

namespace G2materialpacker
{
    class G2MaterialPacker: IResourcePacker
    {

        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            // Each call builds its own instance, so this class shares nothing between packing
            // requests.
            ZMaterialPacker materialPacker = new ZMaterialPacker();
            return materialPacker.PackResource(context, source, target, options);
        }

    }
}
