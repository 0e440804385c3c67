using System;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// BoneResourceItemEditor adds the concept of blend to and blend from game knobs added if
	/// either the policy RunAiInGaps is true and there is empty time in Game, or if there's an
	/// item adjascent which is in the Game
	/// </summary>
	class BoneResourceItemEditor : AnimationResourceItemEditorBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BoneResourceItemEditor" /> class.
		/// </summary>
		/// <param name="boneResourceItem">The bone resource item.</param>
		public BoneResourceItemEditor(BoneResourceItem boneResourceItem) : base(boneResourceItem)
		{
		}

		#region Public event handlers
		/// <summary>
		/// Gets the bone resource item.
		/// <seealso cref="RENNOTIX.Editor.View.SequenceEditor.Items.BoneResourceItem">BoneResourceItem</seealso>
		/// </summary>
		/// <value>The bone resource item.</value>
		internal BoneResourceItem BoneResourceItem
		{
			get { return (BoneResourceItem)Item; }
		}

		/// <summary>
		/// Determines whether to show left blend handle.
		/// <para>The handle is shown iff either we've got policy RunAIInGaps enabled and the 
		/// previous item exists and isn't adjascent, or if the previous item exists and is a GameAnimationResourceItem</para>
		/// </summary>
		/// <returns><c>true</c> if [should show left handle]; otherwise, <c>false</c>.</returns>
		protected override bool ShouldShowLeftHandle()
		{
			ItemBase prevItem = BoneResourceItem.GetPreviousItem();
			// The left side also shows a handle when running AI in gaps and the previous item
			// touches this one, which the right side does not check.
			return (WillBlendToFromGame(prevItem) || WillBlendLastFrame(prevItem));
		}

		/// <summary>
		/// Determines whether to show right blend handle.
		/// <para>The handle is shown iff either we've got policy RunAIInGaps enabled and the 
		/// next item exists and isn't adjascent, or if the next item exists and is a GameAnimationResourceItem</para>
		/// </summary>
		/// <returns><c>true</c> if [should show right handle]; otherwise, <c>false</c>.</returns>
		protected override bool ShouldShowRightHandle()
		{
			// The right side only uses the gap or game-item rule, never the last-frame rule.
			return (WillBlendToFromGame(BoneResourceItem.GetNextItem()));
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Determines whether the animation will blend to/froms the game on the provided item side.
		/// </summary>
		/// <param name="adjacentItem">Item which may far/near whichever will be processed further to determine 
		/// whether the entity should blend to/from game upon encounter there.</param>
		/// <returns><c>true</c> if will game; otherwise, <c>false</c>.</returns>
		private bool WillBlendToFromGame(ItemBase adjacentItem)
		{
			// With AI running in gaps, an edge that does not meet another item blends to or from
			// game; a missing neighbour counts as not adjoining, so the first or last item also
			// gets a handle.
			if (BoneResourceItem.BoneTrack.RunAIInGaps && !IsAdjoining(adjacentItem))
			{
				return true;
			}
			// A neighbouring game animation always means blending, even when it touches this item.
			if (adjacentItem is GameAnimationItem)
			{
				return true;
			}
			return false;
		}
		private bool WillBlendLastFrame(ItemBase prevItem)
		{
			// The game-item case is already covered by WillBlendToFromGame, so this rule only
			// covers ordinary adjoining items.
			if (prevItem is GameAnimationItem)
			{
				return false;
			}
			if (BoneResourceItem.BoneTrack.RunAIInGaps && IsAdjoining(prevItem))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Determines whether or not two items have the exact same start/end times.
		/// </summary>
		/// <param name="item">The candidate item.</param>
		/// <returns><c>true</c> if [is adjoining] [the specified item]; otherwise,
		/// <c>false</c>.</returns>
		private bool IsAdjoining(ItemBase item)
		{
			if (item == null)
			{
				return false;
			}
			// Tolerance of 0.00001 seconds absorbs floating-point drift when comparing edges;
			// either end touching counts, so the neighbour's side is not checked.
			if (Math.Abs(item.End - BoneResourceItem.Start) < 0.00001)
			{
				return true;
			}
			if (Math.Abs(BoneResourceItem.End - item.Start) < 0.00001)
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
