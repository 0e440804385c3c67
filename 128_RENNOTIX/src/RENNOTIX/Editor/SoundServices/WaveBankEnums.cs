/*
 * Defines serializable wave bank settings as enums for format, memory load type, platform and
 * sound type, plus a resource struct. Each type carries a G2Type name. None of these enums sets
 * explicit values, so each numbers its members from 0 in the order written.
 */
using System;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Editor.SoundServices.NodeTypes;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SoundModel;
using MetaDB;
using TreeNode = Aga.Controls.Tree.Node;

namespace RENNOTIX.Editor.SoundServices
{
	#region WaveBankFormat

	[G2Type( "EWaveBankFormat" )]
	[Serializable]
	public enum WaveBankFormat
	{
		/// <summary>
		/// The default value 0, which is also what an uninitialized WaveBankFormat holds.
		/// </summary>
		WAVEBANK_FORMAT_DEFAULT,
		WAVEBANK_FORMAT_PCM,
		WAVEBANK_FORMAT_COMPRESSED,
	}

	#endregion

	#region WaveBankLoadType

	[G2Type( "EWaveBankMemoryLoadType" )]
	[Serializable]
	public enum WaveBankLoadType
	{
		/// <summary>
		/// RAM is 0. Reordering these members changes any load type that is stored as a number.
		/// </summary>
		WAVEBANK_RAM,
		WAVEBANK_COMPRESSEDRAM,
		WAVEBANK_STREAM,
		WAVEBANK_STREAMFROMMEMORY,
	}

	#endregion

	#region WaveBankPlatform

	[G2Type( "EWaveBankPlatform" )]
	[Serializable]
	public enum WaveBankPlatform
	{
		/// <summary>
		/// The default platform is 0, followed by PC, PS3 and XBOX360 as 1 to 3.
		/// </summary>
		WAVEBANK_PLATFORM_DEFAULT,
		WAVEBANK_PLATFORM_PC,
		WAVEBANK_PLATFORM_PS3,
		WAVEBANK_PLATFORM_XBOX360,
	}

	#endregion

	#region WaveBankResource

	[G2Type( "SWaveBankResource" )]
	[Serializable]
	public struct WaveBankResource
	{
		/// <summary>
		/// The only field of the struct, so default(WaveBankResource) holds just
		/// default(WaveBankPackParameters).
		/// </summary>
		public WaveBankPackParameters DefaultParameters;
	}

	#endregion

	#region WaveBankSoundType

	[G2Type( "EWaveBankSoundType" )]
	[Serializable]
	public enum WaveBankSoundType
	{
		/// <summary>
		/// 2D is 0, 3D is 1 and VOLUME is 2.
		/// </summary>
		WAVEBANK_SOUNDTYPE_2D,
		WAVEBANK_SOUNDTYPE_3D,
		WAVEBANK_SOUNDTYPE_VOLUME,
	}

	#endregion
}
