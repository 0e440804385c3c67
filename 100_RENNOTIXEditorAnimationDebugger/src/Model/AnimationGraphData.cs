/*
 * Holds the per-graph part of a debugger snapshot: an entity reference and four base64 strings,
 * each given a name by a G2Name attribute. Equals compares all five fields, and GetHashCode XORs
 * their hashes.
 */
using System;
using RENNOTIX.Tools.Exchange;
using JetBrains.Annotations;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	[Serializable]
	[G2Type( "SAnimationGraphData" )]
	[UsedImplicitly]
	public class AnimationGraphData : IEquatable< AnimationGraphData >
	{
		[UsedImplicitly]
		[G2Name( "EntityReference" )]
		public ER64 EntityReference;
		
		[UsedImplicitly]
		[G2Name( "SignatureBase64" )]
		public string SignatureBase64;
		
		[UsedImplicitly]
		[G2Name( "ActiveNodesBase64" )]
		public string ActiveNodesBase64;

		[G2Name( "PlayingAnimationsBase64" )]
		[UsedImplicitly]
		public string PlayingAnimationsBase64;

		[G2Name( "AccumulatedDataBase64" )]
		[UsedImplicitly]
		public string AccumulatedDataBase64;

		/// <summary>
		/// String fields on either instance may be null; null fields compare equal to each other.
		/// </summary>
		public bool Equals( AnimationGraphData other )
		{
			if( ReferenceEquals( other, null ) )
				return false;
			
			if( ReferenceEquals( this, other ) )
				return true;

			// EntityReference uses ER64's own Equals; the strings use the static string.Equals,
			// which compares ordinally and accepts nulls.
			return
				EntityReference.Equals( other.EntityReference ) &&
				string.Equals( SignatureBase64, other.SignatureBase64 ) &&
				string.Equals( ActiveNodesBase64, other.ActiveNodesBase64 ) &&
				string.Equals( PlayingAnimationsBase64, other.PlayingAnimationsBase64 ) &&
				string.Equals( AccumulatedDataBase64, other.AccumulatedDataBase64 );
		}

		/// <summary>
		/// Null strings contribute 0 through Hash, matching Equals, which treats two nulls as
		/// equal.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = EntityReference.Hash();
			hash ^= SignatureBase64.Hash();
			hash ^= ActiveNodesBase64.Hash();
			hash ^= PlayingAnimationsBase64.Hash();
			hash ^= AccumulatedDataBase64.Hash();
			return hash;
		}
	}
}
