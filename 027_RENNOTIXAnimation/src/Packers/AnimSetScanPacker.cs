/*
 * Scans an animation set and records one sub-resource per variation, so each variation can be
 * packed separately. PackResource deserializes the set through the imported model service. It
 * builds an id for every variation by replacing the root parameters with '/<name>.asva'. Each id
 * is stored both as a sub-resource parented to the set and as a file reference, and the scan data
 * is then serialized into the target resource.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.IO;
using System.ComponentModel.Composition;
using RENNOTIX.ComponentModel.Composition;

namespace RENNOTIX.Animation.Packers
{
    public class AnimSetScanPacker : IResourcePacker
    {
        [Import]
        AnimationModelService _modelService;

        public AnimSetScanPacker()
        {
            CompositionHost.SatisfyImportsOnce(this);
        }

        public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
        {
            AnimationSet animSet = null;

            // load the anim set and deserialize it
            using (Stream animSetStream = Singleton<ResourceDatabase>.Instance.LoadResource(sourceID, 100))
            {
                try
                {
                    animSet = _modelService.DeserializeAnimationSet(animSetStream);
                }
                catch (Exception ex)
                {
                    // On failure the inner message is reported if present, nothing is written, and
                    // false is returned.
                    context.ReportError("Could not deserialize animation set: " + (ex.InnerException ?? ex).Message);
                    return false;
                }
            }

            // pass variations off to be scanned
            ResourceScanData scanData = new ResourceScanData();
            foreach( string variationName in animSet.VariationNames )
            {
                SubResourceScanData subResScanData = new SubResourceScanData()
                {
                    id = sourceID.ReplaceRootParameters("/" + variationName + ".asva"),
                    parent = sourceID
                };

                scanData.subResources.Add(subResScanData);
                scanData.fileReferencedResources.Add(subResScanData.id);
            }

            // store scan data
            using (Stream targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
            {
                ResourceScanData.Serialize(targetStream, scanData);
            }
			
            return true;
        }
    }
}
