/*
 * Lists the three 3D sound rolloff modes, each mapped by attribute to a G2 name, with the enum
 * tagged by its own G2 type name.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.SoundServices 
{

    [G2TypeAttribute("ESOUND_3DROLLOFF_TYPE")]
    [Serializable]
    public enum Sound3DRolloffType 
    {
        [G2Name("SOUND_3D_LINEAR_ROLLOFF")]
        Linear = 0,
        [G2Name("SOUND_3D_LOGARITHMIC_ROLLOFF")]
        Logarithmic = 1,
        [G2Name("SOUND_3D_CUSTOM_ROLLOFF")]
        Custom = 2
    }    
}
