/*
 * Runtime event record written into packed animation metadata takes. AMDPacker fills it, and the
 * attributes map each field to its serialized name. Start and duration are fractions, and
 * CustomData holds converted engine event data or stays null.
 */
using System;
using System.ComponentModel.Composition;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Animation.Packers
{
    [G2TypeAttribute("animation.AMDEvent")]
    public class AMDEvent
    {
        [G2NameAttribute("m_uEventId")]
        public UInt32 EventId;
        [G2NameAttribute("m_iBoneSetId")]
        public Int32 BoneSetId;
        [G2NameAttribute("m_fStartFraction")]
        public Single StartFraction;
        [G2NameAttribute("m_fDurationFraction")]
        public Single Duration;
        [G2TypeAttribute("IZVariant"), G2NameAttribute("m_pCustomData")]
        public Object CustomData;
    }
}
