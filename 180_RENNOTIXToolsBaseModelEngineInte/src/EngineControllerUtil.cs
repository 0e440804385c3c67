/*
 * Holds the EntityID of the default edit camera and its runtime ID, computed once when the class
 * is first initialized.
 */
using RENNOTIX.Tools.G2Utility;
using System.Security.Permissions;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public static class EngineControllerUtil
	{
		public static readonly EntityID DEFAULT_CAMERA_ENTITYID = new EntityID("Edit_Camera");
		public static readonly ulong DEFAULT_CAMERA_RUNTIME_ID = DEFAULT_CAMERA_ENTITYID.ToRuntimeID();
	}
}
