/*
 * Lists the reverb presets as a serializable enum whose type and members carry G2 names, with Off
 * first.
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
	#region ReverbPreset

	/// <summary>
	/// G2Type ties this enum to the name ESoundReverbPreset. Serializable lets it take part in .NET
	/// serialization.
	/// </summary>
	[G2Type( "ESoundReverbPreset" )]
	[Serializable]
	public enum SoundReverbPreset
	{
		/// <summary>
		/// Off has the implicit value 0, so an uninitialized field of this type reads as Off. Each
		/// G2Name pairs a member with an e-prefixed name.
		/// </summary>
		[G2Name( "eOff" )] Off,
		[G2Name( "eGeneric" )] Generic,
		[G2Name( "ePaddedCell" )] PaddedCell,
		[G2Name( "eRoom" )] Room,
		[G2Name( "eBathroom" )] Bathroom,
		[G2Name( "eLivingroom" )] Livingroom,
		[G2Name( "eAuditorium" )] Auditorium,
		[G2Name( "eConcerthall" )] Concerthall,
		[G2Name( "eCave" )] Cave,
		[G2Name( "eArena" )] Arena,
		[G2Name( "eHangar" )] Hangar,
		[G2Name( "eCarpettedHallway" )] CarpettedHallway,
		[G2Name( "eHallway" )] Hallway,
		[G2Name( "eStoneCorridor" )] StoneCorridor,
		[G2Name( "eAlley" )] Alley,
		[G2Name( "eForest" )] Forest,
		[G2Name( "eCity" )] City,
		[G2Name( "eMountains" )] Mountains,
		[G2Name( "eQuarry" )] Quarry,
		[G2Name( "ePlain" )] Plain,
		[G2Name( "eParkingLot" )] ParkingLot,
		[G2Name( "eSewerPipe" )] SewerPipe,
		[G2Name( "eUnderWater" )] UnderWater,
		[G2Name( "eDrugged" )] Drugged,
		[G2Name( "eDizzy" )] Dizzy,
		/// <summary>
		/// Psychotic is the last of the 26 members, with value 25. Inserting a member above it
		/// changes the number of every member that follows.
		/// </summary>
		[G2Name( "ePsychotic" )] Psychotic,
	}

	#endregion
}
