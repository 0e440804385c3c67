/*
 * Tests G2Utility collections and observable state. DiffList must cancel opposite changes.
 * CounterSet, MultiMap, Set and the ordered Map are tested along with Map's ranges and key
 * shifting. Observable properties feed an aggregate, an ObservableSet replaces its contents, and
 * an asynchronous aggregate binding list is changed from a worker thread while a Windows Forms
 * thread pumps messages.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.G2Utility.Threading;

namespace Tests.G2Utility
{
	[TestFixture]
	public class CollectionTypesTests
	{
		[Test]
		public void DiffList_OppositeChangesCancel()
		{
			// Per the assertions, 1, found only in the first sequence, counts as added, and 4,
			// found only in the second, counts as removed.
			var diff = new DiffList<int>(new[] { 1, 2, 3 }, new[] { 2, 3, 4 });
			Assert.That(diff.Added, Is.EquivalentTo(new[] { 1 }));
			Assert.That(diff.Removed, Is.EquivalentTo(new[] { 4 }));

			// An index moving 5 -> 6 -> 7 leaves only 5 removed and 7 added.
			diff = new DiffList<int>();
			diff.Remove(5);
			diff.Add(6);
			diff.Remove(6);
			diff.Add(7);
			Assert.That(diff.Removed, Is.EquivalentTo(new[] { 5 }));
			Assert.That(diff.Added, Is.EquivalentTo(new[] { 7 }));

			// GetValueChange(7, 5) cancels both pending entries, added 7 and removed 5. A change
			// from a value to itself is empty.
			diff.Update(DiffListUtil.GetValueChange(7, 5));
			Assert.That(diff.IsEmpty, Is.True);
			Assert.That(DiffListUtil.IsNullOrEmpty(DiffListUtil.GetValueChange("a", "a")), Is.True);
		}

		[Test]
		public void CounterSet_KeyDiffReportsOnlyKeysThatAppearOrVanish()
		{
			var set = new CounterSet<string>(new[] { "a", "a", "b" });
			Assert.That(set.GetCount("a"), Is.EqualTo(2));
			Assert.That(set.Remove("b"), Is.EqualTo(0));
			Assert.That(set.Keys, Is.EquivalentTo(new[] { "a" }));

			var change = new DiffList<string>();
			change.Remove("a");
			change.Add("c");
			// Removing one a leaves its count at 1, so a is not reported. c goes from 0 to 1 and
			// is reported as added.
			DiffList<string> keyDiff = set.UpdateComputeKeyDiff(change);
			Assert.That(keyDiff.Removed, Is.Empty);
			Assert.That(keyDiff.Added, Is.EquivalentTo(new[] { "c" }));
			Assert.That(set.Flatten(), Is.EquivalentTo(new[] { "a", "c" }));
		}

		[Test]
		public void MultiMap_CountsPairsAndDropsEmptyKeys()
		{
			var map = new MultiMap<string, int> { { "a", 1 }, { "a", 2 }, { "b", 3 } };
			Assert.That(map.Count, Is.EqualTo(3));
			Assert.That(map["a"], Is.EqualTo(new[] { 1, 2 }));
			// An absent key yields an empty list, and the list returned for c is the one the map
			// keeps.
			Assert.That(map["missing"], Is.Empty);
			map["c"].Add(4);
			Assert.That(map["c"], Is.EqualTo(new[] { 4 }), "values added to a key's list are kept");

			Assert.That(map.Remove("b", 3) && map.Remove("c"), Is.True);
			Assert.That(map.ContainsKey("b"), Is.False);
			Assert.That(new MultiMap<string, int>(map).ToList(), Is.EquivalentTo(new[] { new KeyValuePair<string, int>("a", 1), new KeyValuePair<string, int>("a", 2) }));
		}

		[Test]
		public void Set_EqualsByItemsAndRemoveRangeGivesRemovalDiff()
		{
			var set = new Set<int> { 1, 2 };
			set.AddRange(new[] { 2, 3 });
			Assert.That(set.Count, Is.EqualTo(3));
			Assert.That(set.RemoveRange().Removed, Is.EquivalentTo(new[] { 1, 2, 3 }));
			Assert.That(set.Equals(new Set<int> { 3, 2, 1 }), Is.True);
			Assert.That(set.Equals(new Set<int> { 1, 2 }), Is.False);
		}

		[Test]
		public void Map_RangeEndsBetweenKeys()
		{
			var map = new Map<int, string> { { 4, "four" }, { 10, "ten" } };
			// Range bounds need not be keys: 3 to 5 covers only 4, and 5 to 9 falls between 4 and
			// 10.
			Assert.That(map.FindRange(3, 5).Select(pair => pair.Key), Is.EqualTo(new[] { 4 }));
			Assert.That(map.FindRange(5, 9).Select(pair => pair.Key), Is.Empty);
			Assert.That(map.Keys, Is.EqualTo(new[] { 4, 10 }));
		}

		[Test]
		public void Map_ShiftKeysThroughRange()
		{
			var map = new Map<int, bool> { { 1, true }, { 5, true }, { 6, true }, { 9, true } };
			// Removes key 5, then lowers each key from 5 upward by one through the enumerator: 6
			// becomes 5 and 9 becomes 8.
			map.RemoveRange(map.FindRange(5, 5));
			Map<int, bool>.NodeRange range = map.FindRange(5, int.MaxValue);
			IEnumerator<KeyValuePair<int, bool>> enumerator = range.GetEnumerator();
			while (enumerator.MoveNext())
				map.SetKey(enumerator, enumerator.Current.Key - 1);
			Assert.That(map.Keys, Is.EqualTo(new[] { 1, 5, 8 }));

			var other = new Map<int, bool> { { 2, false } };
			map.Swap(other);
			Assert.That(map.Keys, Is.EqualTo(new[] { 2 }));
			Assert.That(other.Count, Is.EqualTo(3));
		}

		private sealed class Host : ObservablePropertyHost
		{
		}

		[Test]
		public void ObservableProperty_ChangeReachesAggregateAndHost()
		{
			var host = new Host();
			var changedNames = new List<string>();
			host.PropertyChanged += (sender, e) => changedNames.Add(e.PropertyName);
			var first = new ObservableProperty<bool>(true);
			// second and all are registered on host under a name, so their changes reach
			// host.PropertyChanged. Setting the same value twice reports Second only once.
			var second = new ObservableProperty<bool>(true, host, "Second");
			var all = new AggregateReadOnlyObservableProperty<bool>(EnumerableUtil.AllTrue, host, "All");
			all.AddProperties(first, second);
			Assert.That(all.Value, Is.True);

			second.Value = false;
			second.Value = false;
			Assert.That(all.Value, Is.False);
			Assert.That(changedNames, Is.EquivalentTo(new[] { "Second", "All" }));

			all.RemoveProperties(second);
			Assert.That(all.Value, Is.True);
		}

		[Test]
		public void ObservableSet_ReplaceWithQueryReportsNewItems()
		{
			var set = new ObservableSet<int>(new[] { 1, 2 });
			System.Collections.IList reported = null;
			set.CollectionChanged += (sender, e) => reported = e.NewItems;
			// The Where query is lazy. Only 4 and 5 pass it, and those two end up both in the set
			// and in NewItems.
			set.Replace(new[] { 3, 4, 5 }.Where(i => i > 3));
			Assert.That(reported, Is.EquivalentTo(new[] { 4, 5 }));
			Assert.That(set, Is.EquivalentTo(new[] { 4, 5 }));
		}

		[Test]
		public void AsyncAggregateBindingList_ListAddedAndRemovedOffTheUIThreadReachesAHandlerReadingTheItems()
		{
			ISynchronizeInvoke previous = SafeAsyncOperationManager.Synchronizer;
			var seen = new List<string>();
			// This thread creates a Control for the synchronizer to marshal to and pumps messages
			// with DoEvents until the worker finishes.
			var ui = new Thread(() =>
			{
				using (var synchronizer = new DeferringControlSynchronizer())
				using (var control = new Control())
				{
					control.CreateControl();
					synchronizer.InnerSynchronizer = control;
					SafeAsyncOperationManager.Synchronizer = synchronizer;
					var aggregate = new AsyncReadOnlyAggregateBindingList<string>(false);
					aggregate.ListChanged += (sender, e) => seen.Add(e.ListChangedType + ":" + string.Join(",", aggregate));
					var list = new BindingList<string> { "a", "b" };
					var worker = new Thread(() => { aggregate.AddList(list); aggregate.RemoveList(list); }) { IsBackground = true };
					worker.Start();
					while (!worker.Join(10))
						Application.DoEvents();
				}
			}) { IsBackground = true };
			ui.Start();
			// Waits at most ten seconds, and restores the previous synchronizer before asserting
			// so that a failure leaves nothing replaced.
			bool ended = ui.Join(10000);
			SafeAsyncOperationManager.Synchronizer = previous;

			Assert.IsTrue(ended, "the worker and the UI thread's change handler deadlocked");
			// Each item is reported singly, with the handler reading the aggregate's contents at
			// that moment.
			Assert.That(seen, Is.EqualTo(new[] { "ItemAdded:a", "ItemAdded:a,b", "ItemDeleted:a", "ItemDeleted:" }));
		}
	}
}
