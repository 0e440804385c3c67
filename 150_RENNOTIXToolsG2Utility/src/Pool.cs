/*
 * Memory pools are named by PoolID values, which compare by name only. Each Pool pairs an ID with
 * the platforms that have it. The PoolFactory singleton builds the System and GPU pools once, both
 * for PC, Durango and PS4. Callers then list the pools or look one up by its exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Names a memory pool of the engine. Two IDs are equal when their names are.
	/// </summary>
	[Serializable]
	public struct PoolID : IEquatable<PoolID>
	{
		public static readonly PoolID System = new PoolID("System");
		public static readonly PoolID GPU = new PoolID("GPU");

		private readonly string name;

		public PoolID(string name)
		{
			this.name = name;
		}

		public string Name
		{
			// A default PoolID has a null name. Reading it as empty keeps Equals and GetHashCode
			// from failing, so default(PoolID) equals new PoolID("").
			get { return name ?? string.Empty; }
		}

		public bool Equals(PoolID other)
		{
			return string.Equals(Name, other.Name, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return obj is PoolID && Equals((PoolID)obj);
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public static bool operator ==(PoolID a, PoolID b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(PoolID a, PoolID b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// A memory pool and the platforms that have it.
	/// </summary>
	public sealed class Pool
	{
		internal Pool(PoolID id, IEnumerable<TargetPlatformID> targetPlatformIDs)
		{
			ID = id;
			// ToArray takes a snapshot, so later changes to the caller's sequence do not reach the
			// pool.
			TargetPlatformIDs = targetPlatformIDs.ToArray();
		}

		public PoolID ID { get; private set; }

		public string Name
		{
			get { return ID.Name; }
		}

		public IEnumerable<TargetPlatformID> TargetPlatformIDs { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The memory pools: system memory and GPU memory, on every platform.
	/// </summary>
	public sealed class PoolFactory : Singleton<PoolFactory>
	{
		private readonly List<Pool> pools = new List<Pool>();

		private PoolFactory()
		{
			var platforms = new[] { TargetPlatformID.PC, TargetPlatformID.Durango, TargetPlatformID.PS4 };
			pools.Add(new Pool(PoolID.System, platforms));
			pools.Add(new Pool(PoolID.GPU, platforms));
		}

		public IEnumerable<Pool> All
		{
			get { return pools; }
		}

		public Pool this[string name]
		{
			get
			{
				Pool pool;
				// The lookup is case-sensitive, so "system" finds nothing here and the indexer
				// throws KeyNotFoundException.
				if (!TryGetValue(name, out pool))
				{
					throw new KeyNotFoundException(string.Format("Unknown memory pool '{0}'.", name));
				}
				return pool;
			}
		}

		public bool TryGetValue(string name, out Pool pool)
		{
			// This is a linear search with ordinal ==. A null name never matches, since Name is
			// never null.
			pool = pools.FirstOrDefault(p => p.Name == name);
			return pool != null;
		}
	}
}
