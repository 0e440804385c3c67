using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Provides full set of helper methods for the camera, including both serializable and non-serializable ones.
	/// </summary>
	public interface IEngineCameraController : IEngineCameraControllerList
	{
		/// <summary>
		/// Entity reference for the camera we are using to view the game.
		/// </summary>
		EntityReference DefaultCamera { get; }

		/// <summary>
		/// Entity reference for the main "active" camera in the level. In gameplay, this is usually the room.
		/// </summary>
		EntityReference MainActiveCamera { get; }

		/// <summary>
		/// World transform of the main active camera in the scene.
		/// </summary>
		Matrix43 MainActiveCameraWorldTransform { get; set; }
	}

	/// <summary>
	/// Provides set of helper methods for the camera.
	/// </summary>
	public interface IEngineCameraControllerList
	{
		/// <summary>
		/// The world transform of the game camera.
		/// Sets the View camera if no camera is active, otherwise sets the active camera.
		/// </summary>
		Matrix43 DefaultCameraWorldTransform { get; set; }

		/// <summary>
		/// Sets the far distance of the view or gamecamera.
		/// </summary>
		float DefaultCameraFarDistance { set; }

		/// <summary>
		/// Sets the near distance of the view or gamecamera.
		/// </summary>
		float DefaultCameraNearDistance { set; }

		/// <summary>
		/// Set the world transform of the main active camera in the scene.
		/// Doesn't cause anything to happen if there is no main active camera.
		/// </summary>
		Matrix43 MainActiveCameraWorldTransform { set; }

		/// <summary>
		/// Moves the view camera to the given world position.
		/// </summary>
		void MoveCameraToPosition(Vector3 pos);
	}
}
