/*
 * Serialized entry of a packed animation set variation: a name plus resource pointers to an
 * animation and an optional bone mask.
 */
using System;
using System.ComponentModel.Composition;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Animation.Packers
{
    [Serializable]
    [G2TypeAttribute("runtime.morpheme.SPackedAnimSetEntry")]
    public class AnimSetEntry
    {
    	[G2NameAttribute("m_sName")]
        public string Name;
    	[G2FieldTypeAttribute("TResourcePtr<ZAnimationResource>"), G2NameAttribute("m_pAnimation")]
        public ResourceID Animation;
    	/// <summary>
    	/// Defaults to Empty, so an entry without a mask still serializes a value.
    	/// </summary>
    	[G2FieldTypeAttribute("TResourcePtr<ZBoneMaskResource>"), G2NameAttribute("m_pBoneMask")]
        public ResourceID BoneMask = ResourceID.Empty;
    }
}
