/*
 * Owns disposable assets: one DisposableAssetMap per enum key type, plus single objects tracked
 * through Set. Disposing the manager disposes every map, each of which disposes its owned values,
 * then disposes every tracked object, and finally empties both collections.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class DisposableAssetManager : ManagedStrictDisposable
	{
		#region Fields

		/// <summary>
		/// Keyed by the enum type alone, so each enum type can serve only one value type; each
		/// entry is a DisposableAssetMap stored as IDisposable.
		/// </summary>
		private readonly Dictionary<Type, IDisposable> maps = new Dictionary<Type, IDisposable>();
		private readonly List<IDisposable> fields = new List<IDisposable>();

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the map registered for enum K, creating and registering an empty one on the
		/// first request. K must be an enum, and once a map exists for K, V must match the type it
		/// was created with.
		/// </summary>
		public void GetOrAddNewMap<K, V>(out DisposableAssetMap<K, V> map)
			where K : struct
			where V : class, IDisposable
		{
			G2Debug.Assert(typeof(K).IsEnum, "The dictionary key type must be an enum type.");

			map = GetMap<K, V>();
			if (map != null)
			{
				return;
			}

			map = new DisposableAssetMap<K, V>();
			maps.Add(typeof(K), map);
		}

		/// <summary>
		/// Replaces a caller's field: the old value is removed from tracking and disposed, and the
		/// new one, unless null, is tracked until the manager is disposed. Passing null just
		/// releases the current value.
		/// </summary>
		public void Set<V>(ref V field, V newValue)
			where V : class, IDisposable
		{
			if (field != null)
			{
				fields.Remove(field);
				field.Dispose();
			}
			field = newValue;
			if (newValue != null)
			{
				fields.Add(newValue);
			}
		}

		#endregion

		#region Protected Methods

		protected override void DisposeManagedResources()
		{
			foreach (IDisposable disposable in maps.Values)
			{
				disposable.Dispose();
			}
			maps.Clear();

			foreach (IDisposable disposable in fields)
			{
				disposable.Dispose();
			}
			fields.Clear();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns null when no map is registered for K; if the stored map was created with another
		/// V, the assert fires and the cast throws.
		/// </summary>
		private DisposableAssetMap<K, V> GetMap<K, V>() where K : struct where V : class, IDisposable
		{
			IDisposable map;
			if (maps.TryGetValue(typeof(K), out map))
			{
				G2Debug.Assert(map is DisposableAssetMap<K, V>, "You must have one enum type per disposable asset type.");
				return (DisposableAssetMap<K, V>)map;
			}
			else
			{
				return null;
			}
		}

		#endregion
	}
}
