/*
 * Gives each sound source layout a value equal to its channel count: Mono 1, Stereo 2 and
 * Surround71 8.
 */
using System.Drawing.Design;
using RENNOTIX;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Tools.SoundModel;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Editor.SoundServices.Speakers
{
	#region SoundSourceType

	public enum SoundSourceType
	{
		Mono = 1,
		Stereo = 2,
		Surround71 = 8,
		/// <summary>
		/// Other is -1 and Unknown is 0, the default.
		/// </summary>
		Other = -1,
		Unknown = 0
	}

	#endregion
}
