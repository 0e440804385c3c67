/*
 * Tests a sorted key-value Map by running it side by side with a Dictionary and by probing its
 * range and key lookups. AddRemove applies each Add and Remove to both collections, and after
 * every step Verify checks that both hold the same pairs and that the map's keys come out in
 * strictly increasing order. The FindRange tests fill a map with keys 4, 5, 6 and 10 and query
 * empty, boundary, interior and overhanging ranges; the results show that both bounds are
 * inclusive. Find inserts one extra key at a chosen position, from Int32.MinValue to
 * Int32.MaxValue, and reads it back. The EquivalentTo assertions ignore order, so range results
 * are checked for membership only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;


namespace RENNOTIX.Tools.G2Utility.Collections {

	[TestFixture]
	public class MapTests
	{
		[Test]
		public void AddRemove() {
			Map<int, string> map = new Map<int, string>();
			Dictionary<int, string> dictionary = new Dictionary<int, string>();

			// On empty collections neither loop in CompareContents runs and VerifySort returns
			// early, so this step only proves that a new map enumerates nothing.
			this.Verify(map, dictionary);
			Add(4, "foo", map, dictionary);
			this.Verify(map, dictionary);
			// Key 3 was never added, so both Remove calls should return false; the helper asserts
			// that the two results agree.
			Remove(3, map, dictionary);
			this.Verify(map, dictionary);
			Remove(4, map, dictionary);
			this.Verify(map, dictionary);
		}

		[Test]
		public void FindRange() {

			var map = new Map<int, string>();
			// empty map
			Assert.That(map.FindRange(3).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			Assert.That(map.FindRange(3, 4).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			// The widest non-negative range on an empty map must still yield nothing.
			Assert.That(map.FindRange(0, Int32.MaxValue).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));

			map.Add(MakeItem(4));
			map.Add(MakeItem(5));
			map.Add(MakeItem(6));
			map.Add(MakeItem(10));

			// missing key
			Assert.That(map.FindRange(3).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			// left boundary
			Assert.That(map.FindRange(4).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4) }));
			// empty range before first
			Assert.That(map.FindRange(3, 3).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			// empty range in middle
			Assert.That(map.FindRange(7, 9).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			// empty range past last element
			Assert.That(map.FindRange(11, 11).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { }));
			// single-key range at left boundary
			Assert.That(map.FindRange(4, 4).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4) }));

			// right boundary
			Assert.That(map.FindRange(4, 5).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5) }));
			// With keys 4, 5, 6 and 10, the range 4..6 returns three items, which shows the upper
			// bound is inclusive.
			Assert.That(map.FindRange(4, 6).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6) }));

			// external boundaries
			Assert.That(map.FindRange(4, 7).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6) }));
			Assert.That(map.FindRange(4, 9).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6) }));

			// right boundary at end
			Assert.That(map.FindRange(4, 10).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6), MakeItem(10) }));

			// external boundary past end
			Assert.That(map.FindRange(4, 11).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6), MakeItem(10) }));

			// external left boundary
			Assert.That(map.FindRange(3, 4).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4) }));
			Assert.That(map.FindRange(3, 11).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(4), MakeItem(5), MakeItem(6), MakeItem(10) }));
		}

		[Test]
		public void FindRangeAtZero() {
			var map = new Map<int, string>();
			map.Add(MakeItem(0));
			map.Add(MakeItem(1));
			map.Add(MakeItem(2));
			// Key 0 is the lowest stored key and Int32.MaxValue the highest possible bound, so all
			// three items must come back.
			Assert.That(map.FindRange(0, Int32.MaxValue).ToList(), Is.EquivalentTo(new KeyValuePair<int, string>[] { MakeItem(0), MakeItem(1), MakeItem(2) }));
		}

		/// <summary>
		/// Sequential with one parameter gives five runs, one per value; the values fall before -5,
		/// between -5 and 3, between 3 and 6, between 3 and 6 again, and after 10.
		/// </summary>
		[Test]
		[Sequential]
		public void Find(
			[Values(Int32.MinValue, -3, 0, 5, Int32.MaxValue)]
			int index) {

			var map = new Map<int, string>();
			map.Add(MakeItem(-5));
			map.Add(MakeItem(3));
			map.Add(MakeItem(6));
			map.Add(MakeItem(10));

            var itemToFind = MakeItem(index);
			// None of the tried values equals -5, 3, 6 or 10, so each run inserts a new key rather
			// than a duplicate.
			map.Add(itemToFind);
			string result;
			var foundValue = map.TryGetValue(itemToFind.Key, out result);
			Assert.That(foundValue, Is.True);
			Assert.That(result, Is.EqualTo(itemToFind.Value));
		}

		/// <summary>
		/// The value is derived from the key (7 gives "Item 7"), so a freshly made pair equals the
		/// one stored in the map and can be used as an expected result.
		/// </summary>
		static KeyValuePair<int, string> MakeItem(int n) {
			return new KeyValuePair<int, string>(n, "Item " + n);
		}

		void Verify<K, V>(Map<K, V> map, Dictionary<K, V> dictionary) where K : IComparable<K> {
			CompareContents(map, dictionary);
			VerifySort(map);
		}

		static void Add<K, V>(K key, V value, Map<K, V> map, Dictionary<K, V> dictionary) where K : IComparable<K> {

			map.Add(key, value);
			dictionary.Add(key, value);
		}

		static void Remove<K, V>(K key, Map<K, V> map, Dictionary<K, V> dictionary) where K : IComparable<K> {

			bool mapRemoved = map.Remove(key);
			bool dictionaryRemoved = dictionary.Remove(key);
			// A mismatch here means the map reported a removal differently from the Dictionary for
			// the same key.
			Assert.That(mapRemoved, Is.EqualTo(dictionaryRemoved), string.Format("Remove returned different values: Map: {0}. Dictionary: {1}", mapRemoved, dictionaryRemoved));
		}

		/// <summary>
		/// Each key must compare strictly greater than the one before it, so a repeated key or a
		/// descending step fails the test; the first key comes from the map's enumerator and the
		/// rest from Keys.
		/// </summary>
		static void VerifySort<K, V>(Map<K, V> map) where K : IComparable<K> {

			if (map.Count < 2)
				return;

			var first = map.First();
			K previous = first.Key;

			foreach (K key in map.Keys.Skip(1)) {
				Assert.That(key.CompareTo(previous), Is.GreaterThan(0), String.Format("Invalid key ordering: {0}, {1}", previous, key));
				previous = key;
			}
		}

		/// <summary>
		/// Both directions are needed: the first loop catches pairs the map has but the Dictionary
		/// lacks, and the second catches pairs missing from the map.
		/// </summary>
		static void CompareContents<K, V>(Map<K, V> map, Dictionary<K, V> dictionary) where K : IComparable<K> {

			V value;

			foreach (var item in map) {
				var found = dictionary.TryGetValue(item.Key, out value);
				Assert.That(found, Is.EqualTo(true));
				Assert.That(value, Is.EqualTo(item.Value));
			}

			foreach (var item in dictionary) {
				var found = map.TryGetValue(item.Key, out value);
				Assert.That(found, Is.EqualTo(true));
				Assert.That(value, Is.EqualTo(item.Value));
			}
		}
	}
}
