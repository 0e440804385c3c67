/*
 * Engine play states mapped through G2 attributes; the values start at 1, so zero names no state.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	[G2Type("EPlayMode")]
	public enum PlayMode
	{
		[G2Name("PLAYMODE_STOPPED")]						Stopped = 1,
		[G2Name("PLAYMODE_PAUSED")]							Paused = 2,
		[G2Name("PLAYMODE_PLAYING")]						Playing = 3
	}
}
