/*
 * Provides shared defaults for the camera: a reference to the entity with the fixed default camera
 * ID and a fixed Matrix43 transform.
 */
using RENNOTIX.Tools;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
 

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public static class EngineHelpers
    {
        static public EntityReference DefaultCameraRef
        {
            // A new EntityReference is built on every read.
            get { return new EntityReference(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID); }
        }

        /// <summary>
        /// Built once, when the class is first used, from four Vector3 rows.
        /// </summary>
        static public readonly Matrix43 DEFAULT_CAMERA_INITIAL_TRANSFORM = new Matrix43( new Vector3(0.778828f,0.627237f,0.000000f), new Vector3(-0.227988f,0.283088f,0.931602f), new Vector3(0.584336f,-0.725558f,0.363479f),  new Vector3(1.753014f,-2.176690f,1.090443f));
    }

}
