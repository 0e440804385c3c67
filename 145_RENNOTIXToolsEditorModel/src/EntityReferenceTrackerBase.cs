using System.Collections.Generic;

namespace RENNOTIX.Tools.Editor.Model
{
	// This class keeps track of which nodes we have references for and which nodes, those nodes have references to.
	public sealed class EntityReferenceTrackerBase<NODE>
	{
		// This dictionary maps nodes to their references together with the types of those references.
		private readonly Dictionary<NODE, Dictionary<NODE, EReferenceType>> referencesFrom = new Dictionary<NODE, Dictionary<NODE, EReferenceType>>();
		// This dictionary maps nodes to a subset of all the nodes that have references to it.
		private readonly Dictionary<NODE, Dictionary<NODE, EReferenceType>> referencesTo = new Dictionary<NODE, Dictionary<NODE, EReferenceType>>();

		// Adds a reference;
		public void AddReference(NODE from, NODE to, EReferenceType type)
		{
			// Null endpoints are dropped silently, so a reference with a missing side is never
			// recorded in either direction.
			if (from == null || to == null)
				return;

			// Both maps are updated together so every edge in referencesFrom has a mirror in
			// referencesTo; removing one call breaks the lookups that use the other map.
			AddReferenceToRefSet(referencesFrom, from, to, type);
			AddReferenceToRefSet(referencesTo, to, from, type);
		}

		// Gets the dependencies for all references to the specified node.
		public IEnumerable<NODE> GetResyncReferencesTo(NODE e)
		{
			Dictionary<NODE, EReferenceType> entityRefSet;
			if (referencesTo.TryGetValue(e, out entityRefSet))
			{
				foreach (KeyValuePair<NODE, EReferenceType> entityRef in entityRefSet)
				{
					// The type is a flag set, so one edge can be resync, breakable and init
					// dependency at once; each query tests its own bit.
					if ((entityRef.Value & EReferenceType.RESYNC) == EReferenceType.RESYNC)
						yield return entityRef.Key;
				}
			}
		}

		// Gets the dependencies for all references to the specified node.
		public IEnumerable<NODE> GetBreakableReferencesTo(NODE e)
		{
			Dictionary<NODE, EReferenceType> entityRefSet;
			if (referencesTo.TryGetValue(e, out entityRefSet))
			{
				foreach (KeyValuePair<NODE, EReferenceType> entityRef in entityRefSet)
				{
					if ((entityRef.Value & EReferenceType.BREAKABLE) == EReferenceType.BREAKABLE)
						yield return entityRef.Key;
				}
			}
		}

		// Gets all init dependencies.
		public IEnumerable<KeyValuePair<NODE, NODE>> GetInitDependencies()
		{
			foreach (KeyValuePair<NODE, Dictionary<NODE, EReferenceType>> kvp in referencesFrom)
			{
				foreach (KeyValuePair<NODE, EReferenceType> r in kvp.Value)
				{
					// Each pair is yielded as (referencing node, referenced node), walked from the
					// forward map.
					if ((r.Value & EReferenceType.INITDEPENDENCY) == EReferenceType.INITDEPENDENCY)
						yield return new KeyValuePair<NODE, NODE>(kvp.Key, r.Key);
				}
			}
		}

		// Utility for adding references to a reference set.
		private void AddReferenceToRefSet(Dictionary<NODE, Dictionary<NODE, EReferenceType>> refSet, NODE from, NODE to,
			EReferenceType type)
		{
			Dictionary<NODE, EReferenceType> entityRefSet;
			if (refSet.TryGetValue(from, out entityRefSet))
			{
				EReferenceType other;
				if (entityRefSet.TryGetValue(to, out other))
				{
					// A repeated AddReference never replaces an edge's type, it ORs the new flags
					// in, so flags accumulate and are never cleared here.
					EReferenceType combined = other | type;
					if (combined != other)
						entityRefSet[to] = combined;
				}
				else
					entityRefSet.Add(to, type);
			}
			else
			{
				// The first reference from a node creates its inner map already holding that edge.
				entityRefSet = new Dictionary<NODE, EReferenceType> { { to, type } };
				refSet.Add(from, entityRefSet);
			}
		}
	}
}
