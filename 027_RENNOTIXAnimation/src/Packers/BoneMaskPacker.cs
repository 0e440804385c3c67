/*
 * Packs a bone mask as an array of per-bone weights for one rig. OnPackResource deserializes the
 * mask, loads the rig named by the target id's first parameter, and asks the mask for weights
 * matching that rig. The result is serialized as a plain float list. Unlike the variation packer,
 * there is no fallback rig.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.Exchange;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Animation.Packers
{
    public class BoneMaskPacker : PackerBase
    {
        /// <summary>
        /// Declares no imports, so it skips composition; BMSK is the header resource type.
        /// </summary>
        public BoneMaskPacker()
            : base("BMSK")
        {
        }

        protected override Byte[] OnPackResource(ResourceID source, ResourceID target)
        {
            source = new ResourceID(source.ToString().ToLowerInvariant());
            target = new ResourceID(target.ToString().ToLowerInvariant());

            AnimationBoneMask boneMask = null;

            // load the animation bone mask
            using (Stream animBoneMaskStream = Singleton<ResourceDatabase>.Instance.LoadResource(source, 100))
            {
                try
                {
                    boneMask = AnimationBoneMask.Deserialize(animBoneMaskStream);
                }
                catch (Exception ex)
                {
                    // The inner exception's message is reported when there is one, and nothing is
                    // packed.
                    PackerContext.ReportError("Could not deserialize animation bone mask: " + (ex.InnerException ?? ex).Message);
                    return null;
                }
            }

            // get the target rig resource from the target id
            ResourceID targetRigResource;
            // The rig must come from the target id; without a parameter nothing is packed.
            if (target.Parameters.Count > 0)
            {
                targetRigResource = new ResourceID(target.Parameters[0]);
            }
            else
            {
                PackerContext.ReportError("No rig specified for animation bone mask!");
                return null;
            }

            // load our target rig
            CharacterRig targetRig = CharacterRig.Load(targetRigResource); 
            if (targetRig == null)
            {
                PackerContext.ReportError("Can't load rig '" + targetRigResource + "'!");
                return null;
            }

            // get bone mask weights for our target rig
            float[] weights = boneMask.GetWeightsForRig(targetRig);
            // A null result is reported with both resource ids, and nothing is packed.
            if (weights == null)
            {
                PackerContext.ReportError("Bone(s) specified in '" + source + "' not found in rig '" + targetRigResource + "'!");
                return null;
            }
            
            BinarySerializer serializer = new BinarySerializer();

            // Only the list converter is needed because the payload is just floats, which are
            // copied into a List for it.
            serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());

            return serializer.Serialize(new List<float>(weights));
        }
    }
}
