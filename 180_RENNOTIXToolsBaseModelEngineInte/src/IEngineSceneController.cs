using System;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// See IEngineSceneControllerList for programmatic functionality.
	/// These events cannot be passed through cross-AppDomain/MBR boundaries.
	/// </summary>
	public interface IEngineSceneController : IEngineSceneControllerList
	{
		/// <summary>
		/// Fired when pins are signaled on the entities.
		/// </summary>
		event PinsSignaledHandler PinsSignaled;

		/// <summary>
		/// Like PinsSignaled, these events stay on this interface because they cannot cross
		/// AppDomain boundaries.
		/// </summary>
		event StateUpdateHandler StateUpdate;

		event EventHandler StatesReset;
	}
}
