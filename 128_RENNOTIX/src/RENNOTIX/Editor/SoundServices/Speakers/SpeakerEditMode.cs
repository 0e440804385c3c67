/*
 * Lists the three internal speaker editing modes. Preset is value 0 and therefore the default.
 */
using System.Drawing.Design;
using RENNOTIX;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Tools.SoundModel;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Editor.SoundServices.Speakers
{
	#region SpeakerEditMode

	internal enum SpeakerEditMode
	{
		Preset,
		Manipulator,
		Matrix,
	}

	#endregion
}
