/*
 * Declares the sound plugin's selection hooks for Ralbetro banks and physics impact matrices, its
 * checks for bank IDs and ambience membership, and a flags enum of sound aspects.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Services
{
    /// <summary>
    /// HYBRID is _2D | _3D, value 3, so testing for either _2D or _3D is true on HYBRID, and NONE
    /// is 0.
    /// </summary>
    [Flags]
    public enum SoundAspect
    {
        NONE = 0x0,
        _2D = 0x1,
        _3D = 0x2,
        HYBRID = _2D | _3D
    }

    public interface ISoundService : IPlugin
    {
        void OnNewRalbetroBankSelected(ResourceID id, bool bOpenWindow);
        void OnNewPhysicsImpactMatrixSelected(Entity entity, bool bOpenWindow);
        bool IsRalbetroBankID(ResourceID id);
        bool IsAmbience(Entity ent);
        bool IsElementInAmbienceGroup(Entity ent, Entity parent);
    }
}
