/*
 * Declares the animation node classes of the debugger model, each tagged with one or more
 * ModelNode type-name strings. Only AnimationNode adds state; the rest inherit everything from
 * Node and differ only in type and tag. Several derive from another tagged class, so a type check
 * against the base also matches them.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
    [ModelNode("NODE_BLEND_TREE_ID")]
    public class BlendTreeNode : Node
    {
    }

    [ModelNode("NODE_STATE_MACHINE_ID")]
    public class StateMachineNode : Node
    {
    }

    [ModelNode("NODE_ANIMIOI_ID")]
    public class AnimationNode : Node
    {
        /// <summary>
        /// Set from the single parameter that UpdateNodeStates decodes for this node.
        /// </summary>
        public float Time { get; set; }

        public override void SetStateParameters(float[] parameters)
        {
            // Expects exactly one value, the playback time. An empty array makes parameters[0]
            // throw IndexOutOfRangeException.
            G2Debug.Assert(parameters != null && parameters.Length == 1);
            Time = parameters[0];
        }
    }

    [ModelNode("NODE_ANIM_RENNOTIX_CUTSEQUENCE_ID")]
    public class CutSequenceNode : Node
    {
    }


    [ModelNode("NODE_SINGLEFRAME_ID")]
    public class SingleFrameNode : Node
    {
    }

    [ModelNode("NODE_IOIPELVISOFFSET_ID")]
    public class PelvisOffsetNode : Node
    {
    }

    [ModelNode("NODE_RENNOTIX_MIRROR_ID")]
    public class MirrorNode : Node
    {
    }

    [ModelNode("NODE_RENNOTIX_MIRRORMATCHEVENTS_ID")]
    public class MirrorMatchEventsNode : MirrorNode
    {
    }

    [ModelNode("NODE_PARTIALMIRRORAIM_ID")]
    public class PartialMirrorAimNode : Node
    {
    }

    [ModelNode("NODE_TWO_BONE_IK_ID")]
    public class TwoBoneIKNode : Node
    {
    }

    [ModelNode("NODE_FILTER_TRANSFORMS_ID")]
    public class FilterNode : Node
    {
    }

    [ModelNode("NODE_IOITRANSLATIONSCALE_ID")]
    public class TranslationScaleNode : Node
    {
    }

    [ModelNode("NODE_PLAY_SPEED_MODIFIER_ID")]
    public class PlaySpeedModifierNode : Node
    {
    }

    [ModelNode("NODE_PLAY_SPEED_MODIFIER_MATCH_EVENTS_ID")]
    public class PlaySpeedModifierMatchEventsNode : PlaySpeedModifierNode
    {
    }

    [ModelNode("NODE_BLEND_2_ID")]
    public class Blend2Node : Node
    {
    }

    [ModelNode("NODE_BLEND_2_BLEND_EVENTS_ID")]
    public class Blend2MatchEventsNode : Blend2Node
    {
    }

    [ModelNode("NODE_BLEND_FORWARD_EVENTS_ID")]
    public class Blend2ForwardEventsNode : Blend2Node
    {
    }

    /// <summary>
    /// One class serves four type names, so all of these transition kinds share the same model
    /// behaviour.
    /// </summary>
    [ModelNode("NODE_IOITRANSIT_ID")]
    [ModelNode("NODE_IOIWILDCARDTRANSIT_ID")]
    [ModelNode("NODE_TRANSITION_INPUT_EVENTS")]
    [ModelNode("NODE_TRANSITION")]
    public class TransitionNode : Node
    {
    }

    [ModelNode("NODE_TRANSITION_BLEND_EVENTS")]
    public class TransitionBlendEventsNode : TransitionNode
    {
    }

    [ModelNode("NODE_IOIBLEND2ANDRETARGET_ID")]
    public class Blend2RetargetNode : Blend2Node
    {
    }

    /// <summary>
    /// Derives from Blend2Node rather than Node, so code that tests for Blend2Node also matches
    /// N-way blends; the same holds for BlendNMatchEventsNode.
    /// </summary>
    [ModelNode("NODE_BLEND_N_ID")]
    public class BlendNNode : Blend2Node
    {
    }

    [ModelNode("NODE_BLEND_N_BLEND_EVENTS_ID")]
    public class BlendNMatchEventsNode : Blend2Node
    {
    }
}
