/*
 * Collects engine edit calls of one kind into parallel lists so they can be handed over together.
 * Each batch keeps one list per call argument, and each recording method appends to every list at
 * once, so index i across the lists describes call i. A batch also carries a scopePath of ulong
 * IDs fixed at construction. AddToEntitySubsetBatch and SetEntityPropertyBatch flatten
 * variable-length arguments into a per-call count plus one shared item list. The connection
 * batches share ConnectionBatch storage and differ only by type and method name.
 */
using System;

using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls
{
	/// <summary>
	/// Contains a batch of Add Exposed Entity calls.
	/// </summary>
	public sealed class AddExposedEntityBatch : IBatch
	{
		#region Public Fields
		/// <summary>
		/// Holds the list reference given to the constructor; readonly fixes the reference, but the
		/// list's contents can still change through it or through the caller's copy of the
		/// reference.
		/// </summary>
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public AddExposedEntityBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Appends one entry to each of the three lists, keeping them the same length so that entry
		/// i of each belongs to the same call.
		/// </summary>
		public void AddExposedEntity(EntityID compositeEntity, string exposedName, RENNOTIX.Tools.EntityModel.EntityReference newValue)
		{
			CompositeEntities.Add(compositeEntity);
			ExposedNames.Add(exposedName);
			NewValues.Add(newValue);
		}
		/// <summary>
		/// These lists are public and writable, so code that adds to one directly must add to the
		/// others too, or the per-index pairing breaks.
		/// </summary>
		public List<EntityID> CompositeEntities = new List<EntityID>();
		public List<string> ExposedNames = new List<string>();
		public List<RENNOTIX.Tools.EntityModel.EntityReference> NewValues = new List<RENNOTIX.Tools.EntityModel.EntityReference>();
		#endregion

		#region IBatch Implementation
		/// <summary>
		/// Counts recorded calls by the length of CompositeEntities, which matches the other two
		/// lists while entries are only added through AddExposedEntity.
		/// </summary>
		public int BatchSize { get { return CompositeEntities.Count; } }
		/// <summary>
		/// Empties all argument lists together so they stay aligned; scopePath is left as it is, so
		/// the batch can be refilled for the same scope.
		/// </summary>
		public void Clear()
		{
			CompositeEntities.Clear();
			ExposedNames.Clear();
			NewValues.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of Add Exposed Interface calls.
	/// </summary>
	public sealed class AddExposedInterfaceBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public AddExposedInterfaceBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Records one call as matching entries in the three lists below, pairing the interface
		/// name with its entity at the same index.
		/// </summary>
		public void AddExposedInterface(EntityID compositeEntity, string interfaceName, EntityID interfaceEntity)
		{
			CompositeEntities.Add(compositeEntity);
			InterfaceNames.Add(interfaceName);
			InterfaceEntities.Add(interfaceEntity);
		}
		public List<EntityID> CompositeEntities = new List<EntityID>();
		public List<string> InterfaceNames = new List<string>();
		public List<EntityID> InterfaceEntities = new List<EntityID>();
		#endregion

		#region IBatch Implementation
		public int BatchSize { get { return CompositeEntities.Count; } }
		public void Clear()
		{
			CompositeEntities.Clear();
			InterfaceNames.Clear();
			InterfaceEntities.Clear();
		}
		#endregion

	}
	/// <summary>
	/// Contains a batch of Add Property Alias calls.
	/// </summary>
	public sealed class AddPropertyAliasBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public AddPropertyAliasBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Records one alias call across four lists; index i pairs the alias entity and name with
		/// the entity and property they point at.
		/// </summary>
		public void AddPropertyAlias(EntityID aliasEntity, string aliasName, EntityID entity, string propertyName)
		{
			AliasEntities.Add(aliasEntity);
			AliasNames.Add(aliasName);
			Entities.Add(entity);
			PropertyNames.Add(propertyName);
		}
		public List<EntityID> AliasEntities = new List<EntityID>();
		public List<string> AliasNames = new List<string>();
		public List<EntityID> Entities = new List<EntityID>();
		public List<string> PropertyNames = new List<string>();
		#endregion

		#region IBatch Implementation
		public int BatchSize { get { return AliasEntities.Count; } }
		public void Clear()
		{
			AliasEntities.Clear();
			AliasNames.Clear();
			Entities.Clear();
			PropertyNames.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of Add To Entity Subset calls.
	/// </summary>
	public sealed class AddToEntitySubsetBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public AddToEntitySubsetBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Flattens one call: the composite and subset name go in once, the entity count goes into
		/// EntityCounts, and the entities themselves go at the end of the shared Entities list.
		/// Example: a call with 3 entities, then a call with 2, gives EntityCounts [3, 2] and 5
		/// Entities, where items 0 to 2 belong to the first call and items 3 and 4 to the second. A
		/// null entities list throws at Count before anything is added.
		/// </summary>
		public void AddToEntitySubset(EntityID compositeEntity, string subsetName, List<EntityID> entities)
		{
			CompositeEntities.Add(compositeEntity);
			SubsetNames.Add(subsetName);
			EntityCounts.Add((uint)entities.Count);
			Entities.AddRange(entities);
		}
		public List<EntityID> CompositeEntities = new List<EntityID>();
		public List<string> SubsetNames = new List<string>();
		/// <summary>
		/// Per-call entity counts; a reader must add these up in order to find where each call's
		/// entities start in Entities.
		/// </summary>
		public List<uint> EntityCounts = new List<uint>();
		public List<EntityID> Entities = new List<EntityID>();
		#endregion

		#region IBatch Implementation
		/// <summary>
		/// Returns the total number of entities over all calls, not the number of calls; with the
		/// 3-then-2 example it is 5, while CompositeEntities holds 2.
		/// </summary>
		public int BatchSize { get { return Entities.Count; } }
		public void Clear()
		{
			CompositeEntities.Clear();
			SubsetNames.Clear();
			EntityCounts.Clear();
			Entities.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of connection calls.
	/// </summary>
	public abstract class ConnectionBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		/// <summary>
		/// Protected, so only the derived connection batches can be created; they pass their
		/// scopePath straight through.
		/// </summary>
		protected ConnectionBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Stores one connection as source entity and pin plus destination entity and pin at the
		/// same index in four lists; every derived batch records through this method, so they share
		/// one layout.
		/// </summary>
		protected void RegisterConnection(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			SourceEntities.Add(sourceEntity);
			SourcePinNames.Add(sourcePinName);
			DestinationEntities.Add(destinationEntity);
			DestinationPinNames.Add(destinationPinName);
		}
		public List<EntityID> SourceEntities = new List<EntityID>();
		public List<string> SourcePinNames = new List<string>();
		public List<EntityID> DestinationEntities = new List<EntityID>();
		public List<string> DestinationPinNames = new List<string>();
		#endregion

		#region IBatch Implementation
		/// <summary>
		/// Counts recorded connections by SourceEntities, which grows by one per RegisterConnection
		/// call alongside the other three lists.
		/// </summary>
		public int BatchSize { get { return SourceEntities.Count; } }
		public void Clear()
		{
			SourceEntities.Clear();
			SourcePinNames.Clear();
			DestinationEntities.Clear();
			DestinationPinNames.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of Create Connection calls.
	/// </summary>
	public sealed class CreateConnectionBatch : ConnectionBatch
	{

		public CreateConnectionBatch(List<ulong> scopePath) : base(scopePath) {}

		/// <summary>
		/// Records a connection to be created; the batch type, not the stored data, tells which
		/// operation these entries are for.
		/// </summary>
		public void CreateConnection(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Set Connection Intercepted calls.
	/// </summary>
	public sealed class SetConnectionInterceptedBatch : ConnectionBatch
	{

		public SetConnectionInterceptedBatch(List<ulong> scopePath) : base(scopePath) {}

		/// <summary>
		/// Stores the same four values as the other connection batches; only the batch type marks
		/// these entries as interception calls.
		/// </summary>
		public void SetConnectionIntercepted(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Remove Connection calls.
	/// </summary>
	public sealed class RemoveConnectionBatch : ConnectionBatch
	{

		public RemoveConnectionBatch(List<ulong> scopePath) : base(scopePath) {}

		public void RemoveConnection(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Add Input Pin Forward calls.
	/// </summary>
	public sealed class AddInputPinForwardBatch : ConnectionBatch
	{

		public AddInputPinForwardBatch(List<ulong> scopePath) : base(scopePath) {}

		public void AddInputPinForward(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Add Output Pin Forward calls.
	/// </summary>
	public sealed class AddOutputPinForwardBatch : ConnectionBatch
	{

		public AddOutputPinForwardBatch(List<ulong> scopePath) : base(scopePath) {}

		public void AddOutputPinForward(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Remove Output Pin Forward calls.
	/// </summary>
	public sealed class RemoveOutputPinForwardBatch : ConnectionBatch
	{

		public RemoveOutputPinForwardBatch(List<ulong> scopePath) : base(scopePath) {}

		public void RemoveOutputPinForward(EntityID sourceEntity, string sourcePinName, EntityID destinationEntity, string destinationPinName)
		{
			RegisterConnection(sourceEntity, sourcePinName, destinationEntity, destinationPinName);
		}
	}

	/// <summary>
	/// Contains a batch of Create Entity calls.
	/// </summary>
	public sealed class CreateEntityBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public CreateEntityBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Records one entity creation across four lists, so the new ID, its debug name, its type
		/// resource and its parent share one index.
		/// </summary>
		public void CreateEntity(EntityID id, string debugName, ResourceID entityTypeResource, EntityID parent)
		{
			IDs.Add(id);
			DebugNames.Add(debugName);
			EntityTypeResources.Add(entityTypeResource);
			Parents.Add(parent);
		}
		public List<EntityID> IDs = new List<EntityID>();
		public List<string> DebugNames = new List<string>();
		public List<ResourceID> EntityTypeResources = new List<ResourceID>();
		public List<EntityID> Parents = new List<EntityID>();
		#endregion

		#region IBatch Implementation
		public int BatchSize { get { return IDs.Count; } }
		public void Clear()
		{
			IDs.Clear();
			DebugNames.Clear();
			EntityTypeResources.Clear();
			Parents.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of Set Entity Property calls.
	/// </summary>
	public sealed class SetEntityPropertyBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public SetEntityPropertyBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Flattens one call: the entity goes in once, its property count goes into
		/// EntityPropertyCounts, and keys and values go at the end of PropertyNames and
		/// PropertyValues. Both Select passes walk the same list in the same order, so names and
		/// values stay paired. Example: two pairs add count 2 and two names and two values. An
		/// empty list still records the entity with count 0.
		/// </summary>
		public void SetEntityProperties(EntityID entity, List<KeyValuePair<string, Object>> properties)
		{
			Entities.Add(entity);
			EntityPropertyCounts.Add((uint)properties.Count);
			PropertyNames.AddRange(properties.Select(
				delegate(KeyValuePair<string, Object> property) { return property.Key; }));
			PropertyValues.AddRange(properties.Select(
				delegate(KeyValuePair<string, Object> property) { return property.Value; }));
		}
		/// <summary>
		/// Single-property form of SetEntityProperties; it records a count of 1 so readers can walk
		/// the flat lists the same way for both methods.
		/// </summary>
		public void SetEntityProperty(EntityID entity, string propertyName, object value)
		{
			Entities.Add(entity);
			EntityPropertyCounts.Add(1);
			PropertyNames.Add(propertyName);
			PropertyValues.Add(value);
		}
		public List<EntityID> Entities = new List<EntityID>();
		public List<uint> EntityPropertyCounts = new List<uint>();
		public List<string> PropertyNames = new List<string>();
		public List<Object> PropertyValues = new List<Object>();
		#endregion

		#region IBatch Implementation
		/// <summary>
		/// Counts calls by EntityPropertyCounts, one entry per call, while PropertyNames can be
		/// longer when a call sets several properties.
		/// </summary>
		public int BatchSize { get { return EntityPropertyCounts.Count; } }
		public void Clear()
		{
			Entities.Clear();
			EntityPropertyCounts.Clear();
			PropertyNames.Clear();
			PropertyValues.Clear();
		}
		#endregion

	}

	/// <summary>
	/// Contains a batch of Set Entity Subset Flags calls.
	/// </summary>
	public sealed class SetEntitySubsetFlagsBatch : IBatch
	{
		#region Public Fields
		public readonly List<ulong> scopePath;
		#endregion

		#region Private Fields
		#endregion

		#region public functions
		public SetEntitySubsetFlagsBatch(List<ulong> scopePath)
		{
			this.scopePath = scopePath;
		}
		/// <summary>
		/// Records one flags value for the named subset of the composite entity, with all three
		/// values at the same index.
		/// </summary>
		public void SetEntitySubsetFlags(EntityID compositeEntity, string subsetName, uint flags)
		{
			CompositeEntities.Add(compositeEntity);
			SubsetNames.Add(subsetName);
			Flags.Add(flags);
		}
		public List<EntityID> CompositeEntities = new List<EntityID>();
		public List<string> SubsetNames = new List<string>();
		public List<uint> Flags = new List<uint>();
		#endregion

		#region IBatch Implementation
		/// <summary>
		/// Counts calls by the Flags list, which grows by one per SetEntitySubsetFlags call along
		/// with the other two.
		/// </summary>
		public int BatchSize { get { return Flags.Count; } }
		public void Clear()
		{
			CompositeEntities.Clear();
			SubsetNames.Clear();
			Flags.Clear();
		}
		#endregion

	}
}
