/*
 * Plain data classes whose G2 attributes map each class and field to a named type and member: a
 * take holds event tracks, and each track holds events. Defaults are set inline, so a new take has
 * an empty track list and a SyncTrackIndex of -1.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Animation.Packers
{
	[G2Type("system.morpheme.ZAMDTake")]
	[Serializable]
	public class AMDTake
	{
		[G2Name("m_customData")]
		public object CustomData;
		[G2Name("m_eventTracks")]
		public List<AMDEventTrack> EventTracks = new List<AMDEventTrack>();
		[G2Name("m_nSyncTrackIndex")]
		public int SyncTrackIndex = -1;

		public AMDTake()
		{
		}
	}

	[G2Type("system.morpheme.ZAMDEventTrack")]
	[Serializable]
	public class AMDEventTrack
	{
		[G2Name("m_sName")]
		public string Name = "";
		[G2Name("m_events")]
		public List<AMDEvent> Events = new List<AMDEvent>();

		public AMDEventTrack()
		{
		}
	}

	[G2Type("system.morpheme.ZAMDEvent")]
	[Serializable]
	public class AMDEvent
	{
		[G2Name("m_nEventID")]
		public uint EventId = 0;
		[G2Name("m_fStartFraction")]
		public float StartFraction = 0;
		[G2Name("m_fDuration")]
		public float Duration = 0;
		[G2Name("m_customData")]
		public object CustomData;

		public AMDEvent()
		{
		}
	}
}
