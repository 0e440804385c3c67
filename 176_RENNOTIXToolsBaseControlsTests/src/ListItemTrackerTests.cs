/*
 * Checks ListItemTracker.Update against a ground truth kept on the items themselves. Each State
 * holds a data source of Item objects whose selected flag marks the real selection. It also holds
 * the index map and item counter set that the tracker maintains. A test selects some positions,
 * then changes the list through Replace or Reset. These capture the old selection, mutate the
 * list, build the matching collection-change event and pass it to UpdateAndVerify. That method
 * runs the tracker and checks its diff, its selection-changed flag and both of its structures
 * against what the flags now say.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using NUnit.Framework;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.ToolsBase.Controls.Tests {
	[TestFixture]
	public static class ListItemTrackerTests {
		#region test code

		/// <summary>
		/// Equality and hash use only the label, so two items with the same label compare equal
		/// whatever their selected flag. The test lists repeat every label twice to exercise this.
		/// </summary>
		private sealed class Item {
			public readonly string label;
			public bool selected;

			public Item(string label) {
				this.label = label;
			}

			public override bool Equals(object obj) {
				return (obj is Item && this.label == ((Item) obj).label);
			}

			public override int GetHashCode() {
				return this.label.GetHashCode();
			}

			public override string ToString() {
				// The trailing asterisk marks selected items in assertion output.
				if (!this.selected) { return (this.label); }
				return (this.label + "*");
			}
		}

		private sealed class State {
			/// <summary>
			/// These two structures are handed to the tracker. SetSelected seeds them, and Update
			/// keeps them in step with the list afterwards.
			/// </summary>
			public readonly Map<int, bool> selectedIndices = new Map<int, bool>();
			public readonly CounterSet<object> selectedItems = new CounterSet<object>();
			public readonly List<object> dataSource = new List<object>();
			/// <summary>
			/// Holds the diff returned by the most recent Update call.
			/// </summary>
			public DiffList<int> lastDiff;

			public State(params string[] labels) {
				this.dataSource.AddRange(ListItemTrackerTests.MakeItems(labels));
			}

			/// <summary>
			/// Selecting updates the tracker's structures and the item's own flag together, so both
			/// views start out agreeing. Each index must lie inside the data source.
			/// </summary>
			public void SetSelected(bool select, params int[] indices) {
				foreach (int index in indices) {
					if (select) {
						this.selectedIndices.Add(index, true);
						this.selectedItems.Add(this.dataSource[index]);
					}
					else {
						this.selectedIndices.Remove(index);
						this.selectedItems.Remove(this.dataSource[index]);
					}
					((Item) this.dataSource[index]).selected = select;
				}
			}

			public void Reset(params string[] newLabels) {
				// The old selection is read before the list changes. The flags travel with the
				// items, so reading afterwards would give the new state.
				var oldItems = GetSelectedItemsInDataSource().ToList();
				var oldIndices = GetSelectedIndicesInDataSource().ToList();
				var newItems = new List<object>(newLabels.Length);
				// Each label reuses an equal item still left in the old list, together with its
				// flag, and removes it from that list. A repeated label then takes the next equal
				// item, or a fresh unselected one. Example: the old list holds "5" at positions 5
				// and 11, so labels "5","5" pick up those two instances in that order.
				foreach (string label in newLabels) {
					Item item = new Item(label);
					int index = this.dataSource.IndexOf(item);
					if (index != -1) {
						item = ((Item) this.dataSource[index]);
						this.dataSource.RemoveAt(index);
					}
					newItems.Add(item);
				}

				// The new order replaces the list wholesale, and the tracker only gets a Reset
				// event carrying no items.
				this.dataSource.Clear();
				this.dataSource.AddRange(newItems);
				this.UpdateAndVerify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), oldItems, oldIndices);
			}

			public void Replace(int firstChangedIndex, int removeCount, IEnumerable<object> addedItems) {
				var oldItems = GetSelectedItemsInDataSource().ToList();
				var oldIndices = GetSelectedIndicesInDataSource().ToList();
				// Removed items are copied out before RemoveRange so the event can carry them.
				var removedItems = new List<object>(removeCount);
				for (int i = 0; i < removeCount; ++i) {
					removedItems.Add(this.dataSource[firstChangedIndex + i]);
				}

				this.dataSource.RemoveRange(firstChangedIndex, removeCount);
				this.dataSource.InsertRange(firstChangedIndex, addedItems);

				NotifyCollectionChangedEventArgs e;
				// Removal plus insertion becomes Replace, and removal alone becomes Remove.
				// Anything else becomes Add, so zero removals with an empty sequence still yields
				// an Add of no items.
				if (removeCount > 0 && !EnumerableUtil.IsNullOrEmpty(addedItems)) {
					e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedItems.ToList(), removedItems, firstChangedIndex);
				}
				else if (removeCount > 0) {
					e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, firstChangedIndex);
				}
				else {
					e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems.ToList(), firstChangedIndex);
				}

				this.UpdateAndVerify(e, oldItems, oldIndices);
			}

			private void UpdateAndVerify(NotifyCollectionChangedEventArgs e, List<object> prevSelectedItems, List<int> prevSelectedIndices) {
				var newItems = GetSelectedItemsInDataSource().ToList();
				// Expected index changes: the previous selected indices are recorded as removals,
				// then the current ones as additions.
				var newIndices = new DiffList<int>();
				newIndices.RemoveRange(prevSelectedIndices);
				newIndices.AddRange(GetSelectedIndicesInDataSource());

				bool selectionChanged;
				this.lastDiff = ListItemTracker.Update(this.selectedIndices, this.selectedItems, this.dataSource, e, out selectionChanged);

				// Selection counts as changed only when the selected items differ as a multiset.
				// Removing "0","1" ahead of a selection at 2,3,4 shifts the indices to 0,1,2 but
				// expects false.
				Assert.That(selectionChanged, Is.EqualTo(!prevSelectedItems.IsPermutationOf(newItems)));
				Assert.That(this.lastDiff.Added, Is.EquivalentTo(newIndices.Added), "Added mismatch");
				Assert.That(this.lastDiff.Removed, Is.EquivalentTo(newIndices.Removed), "Removed mismatch");

				// Flatten must give one entry per selected position, so equal items selected twice
				// appear twice.
				var totalSelectedItems = this.selectedItems.Flatten().ToList();
				Assert.That(totalSelectedItems, Is.EquivalentTo(newItems));

				var totalSelectedIndices = GetSelectedIndicesInDataSource().ToList();
				// The tracker's index map keys must be exactly the flagged positions.
				var indxInSelectedIndices = this.selectedIndices.Select(item => item.Key).ToList();
				Assert.That(indxInSelectedIndices, Is.EquivalentTo(totalSelectedIndices));
			}

			private IEnumerable<object> GetSelectedItemsInDataSource() {
				return this.dataSource.Cast<Item>().Where(item => (item.selected)).Cast<object>();
			}

			/// <summary>
			/// Yields the positions of flagged items, the ground truth for selected indices.
			/// </summary>
			private IEnumerable<int> GetSelectedIndicesInDataSource() {
				for (int i = 0; i < this.dataSource.Count; ++i) {
					if (!((Item) this.dataSource[i]).selected) { continue; }
					yield return (i);
				}
			}
		}

		/// <summary>
		/// With no labels this gives an empty sequence, which the remove tests use as the inserted
		/// range.
		/// </summary>
		private static IEnumerable<object> MakeItems(params string[] labels) {
			return (labels.Select(label => ListItemTrackerTests.MakeItem(label)));
		}

		private static object MakeItem(string label) {
			return (new Item(label));
		}

		#endregion

		#region test cases

		#region remove

		[Test]
		public static void RemoveBeforeSelection() {
			// Twelve items carry labels 0 to 5 twice. Selecting 2, 3 and 4 and then removing the
			// first two moves the same items to 0, 1 and 2.
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(0, 2, MakeItems());
		}

		[Test]
		public static void RemoveAtSelectionZero() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 0);
			state.Replace(0, 1, MakeItems());
		}

		[Test]
		public static void RemoveInsideSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			// Removing positions 2 and 3 drops two selected items and leaves "4" selected at index
			// 2.
			state.Replace(2, 2, MakeItems());
		}

		[Test]
		public static void RemoveAfterSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(5, 1, MakeItems());
		}

		#endregion

		#region add

		[Test]
		public static void AddBeforeSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(0, 0, MakeItems("A", "B"));
		}

		[Test]
		public static void AddAtSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			// Inserting two items at 2 pushes the selection to 4, 5 and 6.
			state.Replace(2, 0, MakeItems("A", "B"));
		}

		[Test]
		public static void AddAtSelectionZero() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 0, 1, 2);
			state.Replace(0, 0, MakeItems("A", "B"));
		}

		[Test]
		public static void AddInsideSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			// Inserting two items at 3 splits the selection into 2, 5 and 6.
			state.Replace(3, 0, MakeItems("A", "B"));
		}

		[Test]
		public static void AddAfterSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(5, 0, MakeItems("A", "B"));
		}

		#endregion

		#region replace

		[Test]
		public static void ReplaceBeforeSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(0, 1, MakeItems("A", "B"));

			state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			// Replacing items 0 to 2 with two items removes selected "2" and shifts "3" and "4"
			// left to 2 and 3.
			state.Replace(0, 3, MakeItems("A", "B"));
		}

		[Test]
		public static void ReplaceInsideSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(3, 1, MakeItems("A", "B"));

			state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(3, 3, MakeItems("A", "B"));
		}

		[Test]
		public static void ReplaceAfterSelection() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			state.Replace(5, 1, MakeItems("A", "B"));

			state = new State("0", "1", "2", "3", "4", "5", "6", "7", "8");
			state.SetSelected(true, 2, 3, 4);
			// With nine distinct labels, positions 5 to 7 give way to two items after an unchanged
			// selection.
			state.Replace(5, 3, MakeItems("A", "B"));
		}

		#endregion

		#region reset

		[Test]
		public static void Reset() {
			var state = new State("0", "1", "2", "3", "4", "5", "0", "1", "2", "3", "4", "5");
			state.SetSelected(true, 2, 3, 4);
			// This reset drops "2" and keeps "3" and "4" as the same instances, now at positions 2
			// and 3, so the selection changes.
			state.Reset("0", "1", "3", "4", "5", "5", "6");
			state.SetSelected(true, 0, 4, 5);
			// Three "5" labels meet only two selected "5" items, so the third gets a fresh
			// unselected item. The selected "0" is dropped.
			state.Reset("5", "6", "5", "5", "7", "8", "9");
			state.Reset("0", "5", "6", "5", "5", "7", "8", "9");
		}

		#endregion

		#endregion
	}
}
