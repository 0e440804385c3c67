/*
 * Maps enum keys to disposable values and records for each entry whether the map owns it. Set
 * stores an owned value and SetShared a borrowed one. Replacing or removing a key disposes the
 * previous value only if it was owned, and Dispose does the same for every remaining entry before
 * emptying the map.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class DisposableAssetMap<K, V> : IDisposable
		where K : struct
		where V : class, IDisposable
	{
		#region Types

		private const bool OWNED = true;
		private const bool SHARED = false;

		/// <summary>
		/// Pairs a value with its ownership flag so disposal can skip shared values.
		/// </summary>
		private sealed class ValueOwnershipTag
		{
			private readonly V value;
			private readonly bool owned;

			public ValueOwnershipTag(V value, bool owned)
			{
				this.value = value;
				this.owned = owned;
			}

			public bool Owned
			{
				get { return owned; }
			}

			public V Value
			{
				get { return value; }
			}
		}

		#endregion

		#region Fields

		private readonly EnumDictionary<K, ValueOwnershipTag> dict;

		#endregion

		#region Properties

		public V this[K key]
		{
			get
			{
				return dict[key].Value;
			}
		}

		#endregion

		#region Constructor

		public DisposableAssetMap()
		{
			this.dict = new EnumDictionary<K, ValueOwnershipTag>();
		}

		#endregion

		#region Public Methods

		public void Set(K key, V value)
		{
			Set(key, value, OWNED);
		}

		public void SetShared(K key, V value)
		{
			Set(key, value, SHARED);
		}

		public void Dispose()
		{
			foreach (ValueOwnershipTag tag in dict.Values)
			{
				if (tag.Owned)
				{
					tag.Value.Dispose();
				}
			}
			dict.Clear();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A null value removes the key instead of storing null. For example, Set(k, a) followed by
		/// SetShared(k, b) disposes a, and b is left undisposed when the map itself is disposed.
		/// </summary>
		private void Set(K key, V value, bool owned)
		{
			ValueOwnershipTag tag;
			if (dict.TryGetValue(key, out tag) && tag.Owned)
			{
				tag.Value.Dispose();
			}

			if (value != null)
			{
				dict[key] = new ValueOwnershipTag(value, owned);
			}
			else
			{
				dict.Remove(key);
			}
		}

		#endregion
	}
}
