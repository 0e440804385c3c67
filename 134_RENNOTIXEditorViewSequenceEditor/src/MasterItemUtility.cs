/*
 * Keeps slave items in a sequence tied to master items, which are items whose time range other
 * items follow. An item becomes a slave by storing its master and the offsets of its two edges
 * from the master's edges. When a master is resized, those offsets are used to move and resize
 * each slave so it keeps the same distance from both master edges. Items after the master are
 * shifted by the change in length. Links to masters that are gone are cleared.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	internal class MasterItemUtility
	{
		private readonly SequenceEntityWrapper sequence;
		public MasterItemUtility(SequenceEntityWrapper sequenceEntityWrapper)
		{
			sequence = sequenceEntityWrapper;
		}
		public void DetachItemsFromMasterItem(ItemBase masterItem)
		{
			foreach (var item in sequence.GetAllItems())
			{
				if (item.MasterItemToFollow == masterItem)
					item.MasterItemToFollow = null;
			}
		}

		/// <summary>
		/// Snapshots the items so the membership test covers the whole sequence; any item whose
		/// master is not in it gets its link set to null.
		/// </summary>
		public void DetachItemsFromMissingMasterItems()
		{
			var list = new List<ItemBase>(sequence.GetAllItems());
			foreach (var item in list)
			{
				if (item.MasterItemToFollow != null && !list.Contains((ItemBase)item.MasterItemToFollow))
					item.MasterItemToFollow = null;
			}
		}

		public void AdjustSlaveItemsToMaster(ItemBase masterItem, ItemResizeMode resizeMode)
		{
			foreach (var item in SlaveItemsOfMasterItem(masterItem))
			{
				G2Debug.Assert(item.SlaveMode == ItemBase.SlaveFollowMode.BothEdges);
				item.Track.MoveItemTo(item, masterItem.Start + item.LeftEdgeMasterOffset);
				// Example: master now spans 10 to 30 and the item has offsets +2 and -2, so the
				// item moves to 12 and its new length is 30 - 2 - 12 = 16.
				double newLength = (masterItem.End + item.RightEdgeMasterOffset) - item.Start;
				item.Track.ResizeItem(item, newLength, resizeMode);
			}
		}

		public void ResizeMasterItemAndMoveAllNeighbors(ItemBase masterItem, double newLength, ItemResizeMode resizeMode)
		{
			// Neighbours are shifted before the resize because the filter reads masterItem.End.
			// After a growing resize, items between the old and new end would be skipped.
			double diff = newLength - masterItem.Length;
			foreach (var item in ItemsRightOfMasterRange(masterItem))
			{
				item.Track.MoveItemTo(item, item.Start + diff);
			}

			masterItem.Track.ResizeItem(masterItem, newLength, resizeMode);

			AdjustSlaveItemsToMaster(masterItem, resizeMode);
		}

		public IEnumerable<ItemBase> SlaveItemsOfMasterItem(ItemBase masterItem)
		{
			foreach (var item in sequence.GetAllItems())
			{
				if (item.MasterItemToFollow == masterItem && item != masterItem)
					yield return item;
			}
		}
		
		/// <summary>
		/// Iterates a snapshot taken when enumeration starts, and the bounds are inclusive, so an
		/// item starting exactly at the master's end counts.
		/// </summary>
		public IEnumerable<ItemBase> ItemsRightOfMasterRange(ItemBase masterItem)
		{
			var list = new List<ItemBase>(sequence.GetAllItems());
			foreach (var item in list)
			{
				if (item != masterItem && item.Start >= masterItem.End)
					yield return item;
			}
		}

		public bool ItemWithinMasterRange(ItemBase item, ItemBase masterItem)
		{
			return item.Start >= masterItem.Start && item.End <= masterItem.End;
		}

		/// <summary>
		/// Returns the first master in sequence order whose range holds the item. For a master item
		/// this may be the item itself.
		/// </summary>
		public ItemBase FindMasterRangeForItem(ItemBase item)
		{
			var list = new List<ItemBase>(sequence.GetAllItems());
			foreach (var master in list)
			{
				if (master.IsMasterItem && ItemWithinMasterRange(item, master))
					return master;
			}
			return null;
		}

		public ItemBase FindMasterRangeAtTime(double time)
		{
			return sequence.GetAllItems().FirstOrDefault(item => item.IsMasterItem && time >= item.Start && time <= item.End);
		}

		public void AttachItemToMasterRange(ItemBase item, ItemBase masterItem)
		{
			// Masters never follow another master.
			if (item.IsMasterItem)
				return;

			item.MasterItemToFollow = masterItem;
			if (masterItem != null)
			{
				// Example: master 10 to 20 and item 12 to 18 give offsets +2 and -2.
				item.LeftEdgeMasterOffset = item.Start - masterItem.Start;
				item.RightEdgeMasterOffset = item.End - masterItem.End;
				item.SlaveMode = ItemBase.SlaveFollowMode.BothEdges;
			}
		}

		public void SetAsSlaveIfWithinMasterRange(ItemBase item)
		{
			// A null result is passed on, which detaches the item.
			var master = FindMasterRangeForItem(item);
			AttachItemToMasterRange(item, master);
		}

		public void SetSlaveItemsInsideRange(ItemBase masterItem)
		{
			foreach (var item in sequence.GetAllItems())
			{
				if (item != masterItem && ItemWithinMasterRange(item, masterItem))
				{
					AttachItemToMasterRange(item, masterItem);
				}
			}
		}
	}
}
