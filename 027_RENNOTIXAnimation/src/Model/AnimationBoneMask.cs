/*
 * Loads a per-bone weight mask from JSON and expands it into one weight per rig bone. Bones the
 * mask does not name inherit the weight of their nearest resolved ancestor, so weighting one bone
 * also covers the bones below it.
 */
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationBoneMask
    {
        /// <summary>
        /// Disposing the reader also closes the stream that was passed in.
        /// </summary>
        internal static AnimationBoneMask Deserialize(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize(reader, typeof(AnimationBoneMask)) as AnimationBoneMask;
            }
        }
        
        [JsonProperty("BoneWeights")]
        private Dictionary<string, float> _boneWeights;

        internal AnimationBoneMask()
        {
            _boneWeights = new Dictionary<string, float>();
        }

        /// <summary>
        /// Returns null if the mask names a bone the rig lacks. Named weights go through
        /// G2Math.Clamp with bounds 0 and 1.
        /// </summary>
        internal float[] GetWeightsForRig(CharacterRig rig)
        {
            var bone_weights = new float[rig.Bones.Count];
            var bone_weights_are_set = new bool[rig.Bones.Count];
            int index;

            foreach (var kv in _boneWeights)
            {
                index = rig.Bones.FindIndex(bone => (bone.Name == kv.Key));

                if (index >= 0)
                {
                    bone_weights[index] = G2Math.Clamp(kv.Value, 0.0F, 1.0F);
                    bone_weights_are_set[index] = true;
                }
                else
                {
                    return null;
                }
            }

            for (int i = 0; i < bone_weights.Length; i++)
            {
                if (!bone_weights_are_set[i])
                {
                    float weight = 0.0F;
                    uint parent = rig.Bones[i].Parent;

                    while (parent != uint.MaxValue)
                    {
                        // A parent at an earlier index has already been finalised by this loop, so
                        // its weight is used as it is. uint.MaxValue marks a bone with no parent,
                        // which leaves the weight at 0. Example: root(0), spine(1, parent 0),
                        // arm(2, parent 1) with mask {spine: 0.5} gives [0, 0.5, 0.5].
                        if (parent < i || bone_weights_are_set[parent])
                        {
                            weight = bone_weights[parent];
                            break;
                        }

                        parent = rig.Bones[(int)parent].Parent;
                    }

                    bone_weights[i] = weight;
                }
            }

            return bone_weights;
        }
    }
}
