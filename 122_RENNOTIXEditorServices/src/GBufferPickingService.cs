/*
 * Declares a serializable G-buffer sample, mapped by G2Type to SGBufferSample, and a plugin that
 * accepts one.
 */
using System;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services
{
    [Serializable]
    [G2Type("SGBufferSample")]

    public struct GBufferSample
    {
        public Vector3 normal;

        public Vector3 diffuse;
        public Vector3 specular;

        public Vector3 accumulatedLight;

        public float glossiness;
        public float translucency;
        public float ao;

        /// <summary>
        /// Stored as a raw int code, not as an enum.
        /// </summary>
        public int shadingModel;
    };

    public interface IGBufferPickingService : IPlugin
    {
        void SetGBufferSample(GBufferSample sample);
    }
}
