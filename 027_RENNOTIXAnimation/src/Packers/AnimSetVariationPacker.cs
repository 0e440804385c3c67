/*
 * Packs one variation of an animation set into a list of runtime entries, each pointing at a
 * rig-specific animation and an optional bone mask. OnPackResource parses the variation name from
 * the source id, deserializes the whole set, and takes the target rig from the target id's first
 * parameter or else from the set. For every Single entry definition it derives animation and bone
 * mask ids for that rig and platform and records them as mandatory references. The entry list is
 * then serialized with the same converters AMDPacker uses.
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
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Animation.Packers
{
    /// <summary>
    /// Packer for the animset runtime per variation
    /// </summary>
    public class AnimSetVariationPacker : PackerBase
    {
        public AnimSetVariationPacker()
            : base("ASVA")
        {
            CompositionHost.SatisfyImportsOnce(this);
        }
        
        protected override Byte[] OnPackResource(ResourceID source, ResourceID target)
        {
            // Lowercasing the ids makes the parsed variation name lowercase.
            source = new ResourceID(source.ToString().ToLowerInvariant());
            target = new ResourceID(target.ToString().ToLowerInvariant());

            // '/combat.asva' gives LastIndexOf('.') = 7 and Substring(1, 6) = 'combat', reversing
            // the id AnimSetScanPacker builds; a dot after the slash is required.
            String variationName = source.RootParameters;
            variationName = variationName.Substring(1, variationName.LastIndexOf(".") - 1); // the RootParameters starts w/ the '/', remove it
            if (EnumerableUtil.IsEmpty(variationName))
            {
                PackerContext.ReportError("Expected variation name root parameter in the resource id: " + source);
                return null;
            }

            AnimationSet animSet = null;

            AnimationSetVariation animVariation = null;
            
            //load the anim set and get the variation
            using (Stream animSetStream = Singleton<ResourceDatabase>.Instance.LoadResource(source.Root, 100))
            {
                try
                {
                    animSet = _modelService.DeserializeAnimationSet(animSetStream);
                }
                catch (Exception ex)
                {
                    // The inner exception's message is reported when there is one, and nothing is
                    // packed.
                    PackerContext.ReportError("Could not deserialize animation set: " + (ex.InnerException ?? ex).Message);
                    return null;
                }
                // May be null; packing then still writes an empty entry list.
                animVariation = animSet.FindVariation(variationName);
            }

            //create a list of anim entries we are going to serialize.
            List<AnimSetEntry> allEntries = new List<AnimSetEntry>();

            //get the target rig resource from the target id
            ResourceID targetRigResource;
            // An explicit rig in the target id takes precedence over the rig stored on the set.
            if (target.Parameters.Count > 0)
            {
                targetRigResource = new ResourceID(target.Parameters[0]);
            }
            else if (!animSet.Rig.IsEmpty)
            {
                targetRigResource = animSet.Rig;
            }
            else
            {
                PackerContext.ReportError("No rig specified on the animation set!");
                return null;
            }

            // Opened only to confirm the rig exists, then disposed unread; a null stream is
            // reported as a missing rig.
            using(Stream targetRigStream = Singleton<ResourceDatabase>.Instance.LoadResource(targetRigResource, 100))
            {
               if (targetRigStream == null)
               {
                    PackerContext.ReportError("The specified rig '" + targetRigResource + "' doesn't exist!" );
                    return null;
               }
            }

            if (animVariation != null) // can happen when the variation hasn't been made yet
            {
                foreach (AnimationSetEntryDefinition entryDef in animSet.EntryDefinitions)
                {
                    // Every Single definition adds exactly one entry, so entries keep definition
                    // order.
                    if (entryDef.EntryType == AnimationSetEntryType.Single)
                    {
                        List<ResourceID> variationResources = animVariation.GetAnimationsWithInheritance(entryDef);

                        if (variationResources.Count > 0)
                        {
                            // Only the first resource found through inheritance is used.
                            ResourceID anim = variationResources[0];
                            // The source animation id becomes an id derived for this rig and
                            // platform, and both the entry and the reference point at that derived
                            // id.
                            anim = anim.CreateDerivedResourceID("animation", targetRigResource.ToString(), Platform);
                            ResourceID boneMask = ResourceID.Empty;
                            ResourceID animBoneMask = animVariation.GetBoneMaskWithInheritance(entryDef);
                            //make sure the entry fits to the variation
                            if (animBoneMask != null && !animBoneMask.IsEmpty)
                            {
                                boneMask = animBoneMask.CreateDerivedResourceID("bonemask", targetRigResource.ToString(), Platform);
                                // Recorded as mandatory on the output header before serialization.
                                AddReferencedResource(boneMask, ResourceHeader.EResourceReferenceFlags.Mandatory);
                            }
                            AddReferencedResource(anim, ResourceHeader.EResourceReferenceFlags.Mandatory);
                            allEntries.Add(new AnimSetEntry { Name = entryDef.Name, Animation = anim, BoneMask = boneMask });
                        }
                        else
                        {
                            // Without an animation the entry is still added with empty ids, so
                            // later entries keep their positions.
                            allEntries.Add(new AnimSetEntry { Name = entryDef.Name, Animation = ResourceID.Empty, BoneMask = ResourceID.Empty });
                        }
                    }
                    else
                    {
                        // Non-Single definitions are reported and skipped; the remaining entries
                        // are still packed and written.
                        PackerContext.ReportError(string.Format("Definition type of {0} is not Single. Right now only Single is supported", entryDef.Name));
                    }
                }
            }

            // serialize
            BinarySerializer serializer = new BinarySerializer();
            serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
            serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
            serializer.RegisterCustomSerializer(new ObjectToZVariantCustomSerializer());
            serializer.RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer(false));
            serializer.RegisterCustomSerializer(new BinarySerializationHelper.ResourceIDToResourcePtrCustomSerializer(ResourceHeader));
            // An empty list is still serialized and written when the variation is missing.
            return serializer.Serialize(allEntries);
        }

        /// <summary>
        /// Filled through CompositionHost in the constructor.
        /// </summary>
        [Import]
        AnimationModelService _modelService;
    }
}
