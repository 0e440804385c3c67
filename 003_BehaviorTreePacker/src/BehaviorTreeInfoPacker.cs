/*
 * Generates entity type info for a behavior tree from its source. It loads a fixed base entity
 * type, binds it to the target, and parses the source into a BehaviorTreeInfo. It then adds one
 * property per reference and two input pins per input-pin condition, and serializes the result to
 * the target resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace BehaviorTreePacker
{
    public class BehaviorTreeInfoPacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            source = new ResourceID(source.ToString().ToLowerInvariant());
            target = new ResourceID(target.ToString().ToLowerInvariant());
            // The loaded base type is modified in memory and written out to the target, not back
            // to its source.
            EntityType multiCamInfo = PackerUtility.LoadEntityType(new ResourceID("[modules:/hitman5.moduleinfo?zbehaviortreeentity.class].pc_entitytypeinfo"));
            multiCamInfo.SetRuntimeTypeAndBlueprint(target);

            using (var sourceStream = new StreamReader(ResourceDatabase.Instance.LoadResource(source)))
            {
                BehaviorTreeInfo info = BehaviorTreeParser.CreateInfo(sourceStream);

                foreach (var reference in info.m_references)
                {
                    string type;
                    string dataType;
                    // List references get the prefix "list_" and an array-of-reference type;
                    // single references get "ref_" and a plain reference type.
                    if (reference.m_bList)
                    {
                        type = "list_";
                        dataType = "[modules:/base.moduleinfo?tarray<zentityref >.class]([modules:/runtime.entity.moduleinfo?zentityref.class].pc_typeinfo).pc_typeinfo";
                    }
                    else
                    {
                        type = "ref_";
                        dataType = "[modules:/runtime.entity.moduleinfo?zentityref.class].pc_typeinfo";
                    }

                    var metaInfo = new Dictionary<string, string>();
                    metaInfo.Add("INIT", "");
                    metaInfo.Add("READABLE", "True");
                    metaInfo.Add("RTEDITABLE", "True");
                    metaInfo.Add("DISPLAYNAME", reference.m_sName);

                    multiCamInfo.PropertyInfos.Add(new PropertyInfo(type + reference.m_sName, new ResourceID(dataType), metaInfo));
                }

                // Each condition yields a set/reset pin pair; condition "Alert" gives "true_Alert"
                // and "false_Alert".
                foreach (var condition in info.m_inputPinConditions)
                {
                    multiCamInfo.InputPinInfos.Add(new PinInfo("true_" + condition.m_sName, "Trigger " + condition.m_sName, new ResourceID("[modules:/base.moduleinfo?void.class].pc_typeinfo"), "Sets the condition " + condition.m_sName + " as true in the next behavior tree evaluation."));
                    multiCamInfo.InputPinInfos.Add(new PinInfo("false_" + condition.m_sName, "Reset " + condition.m_sName, new ResourceID("[modules:/base.moduleinfo?void.class].pc_typeinfo"), "Sets the condition " + condition.m_sName + " as false in the next behavior tree evaluation."));
                }
            }

            // Writing happens after the source reader is closed. No exception is caught here, so
            // failures propagate, and otherwise the result is always true.
            using (Stream sink = ResourceDatabase.Instance.CreateResource(target))
            {
                EntityType.Serialize(sink, multiCamInfo);
            }

            return true;
        }
    }
}
