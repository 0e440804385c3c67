/*
 * Holds one captured debugger snapshot: per-graph data, two capture window bounds and a base64
 * string table. G2Type and G2Name attributes give names to the type and to each field. Equality
 * compares all four fields, and the hash XORs the fields' hashes, with null counting as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	[Serializable]
	[UsedImplicitly]
	[G2Type( "SAnimationDebuggerData" )]
	public class AnimationDebuggerData : IEquatable< AnimationDebuggerData >
	{
		[G2Name( "AnimationGraphs" )]
		[UsedImplicitly]
		public List< AnimationGraphData > AnimationGraphs;
		
		[UsedImplicitly]
		[G2Name( "CaptureWindowStart" )]
		public uint CaptureWindowStart;
		
		[UsedImplicitly]
		[G2Name( "CaptureWindowEnd" )]
		public uint CaptureWindowEnd;

		[G2Name( "EventTrackStringTableBase64" )]
		[UsedImplicitly]
		public string EventTrackStringTableBase64;

		/// <summary>
		/// Graphs are compared element by element and in order through AnimationGraphData.Equals.
		/// Both lists must be non-null; a null string table equals only another null one.
		/// </summary>
		public bool Equals( AnimationDebuggerData other )
		{
			// A null argument is unequal, and the same instance returns true before the list is
			// compared.
			if( ReferenceEquals( other, null ) )
				return false;

			if( ReferenceEquals( this, other ) )
				return true;

			return
				AnimationGraphs.SequenceEqual( other.AnimationGraphs ) &&
				CaptureWindowStart == other.CaptureWindowStart &&
				CaptureWindowEnd == other.CaptureWindowEnd &&
				string.Equals( EventTrackStringTableBase64, other.EventTrackStringTableBase64 );
		}

		/// <summary>
		/// Each field's hash comes from Hash, which gives 0 for null. Example: equal
		/// CaptureWindowStart and CaptureWindowEnd values hash alike and cancel to 0 under XOR.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = AnimationGraphs.Hash();
			hash ^= CaptureWindowStart.Hash();
			hash ^= CaptureWindowEnd.Hash();
			hash ^= EventTrackStringTableBase64.Hash();
			return hash;
		}
	}
}
