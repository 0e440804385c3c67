/*
 * Serializable data record pairing a foot with a float frame, its type and fields mapped by
 * attributes to external names.
 */
using RENNOTIX.Tools.G2Utility;
using System;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    [Serializable]
    [G2Type("ZAT2Controller.SGeneratedFootstepEvent")]
    public class FootstepEvent
    {
        [G2Name("m_eFoot")]
        public FootEnum Foot;

        /// <summary>
        /// Frame is a float, so it can hold a fractional value.
        /// </summary>
        [G2Name("m_fFrame")]
        public float Frame;
    }
}
