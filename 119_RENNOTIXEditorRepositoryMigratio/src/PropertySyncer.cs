/*
 * Defines per-property rules that check or copy one value from an editor entity into a repository
 * record. Each concrete syncer can first follow a chain of entity-reference properties through
 * GetDeferedEntity, so it reads from a referenced entity instead of the one passed in. It then
 * either compares the value with a record property (Compare) or stores it there (WriteToRecord).
 * The subclasses differ in the kind of value they handle: vector and int arrays, resource IDs,
 * strings with an optional fallback property, struct values, enums, and tags built from the
 * hierarchy. The Syncer class runs an ordered list of these against each entity and record pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Editor.RepositoryMigration
{
	public abstract class PropertySyncer
	{
		public string RecordProperty;
		public string EntityProperty;
		/// <summary>
		/// Property names followed in order, one reference hop each; an empty list means values are
		/// read from the entity itself.
		/// </summary>
		public List<string> DeferToEntityOnProperty = new List<string>();

		protected PropertySyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty)
		{
			RecordProperty = recordProperty;
			EntityProperty = entityProperty;
			// A null sequence keeps the empty default, so no deferral happens; otherwise ToList
			// takes its own copy of the names.
			if (deferToEntityOnProperty != null)
			{
				DeferToEntityOnProperty = deferToEntityOnProperty.ToList();
			}
		}

		/// <summary>
		/// Walks the reference chain one property at a time. For example, with ["a", "b"], it reads
		/// the reference stored in "a" on the entity to get E1, then the reference in "b" on E1 to
		/// get E2, and returns E2. A missing reference or an unresolved ID is traced and yields
		/// null.
		/// </summary>
		protected Entity GetDeferedEntity(Entity entity)
		{
			Entity newEntity = entity;
			Entity lastEntity = null;
			foreach (string property in DeferToEntityOnProperty)
			{
				var entityReference = MigrationUtils.GetEntityReferenceProperty(newEntity, property);
				if (entityReference == null)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} has no entity reference set.", newEntity.Path);
					return null;
				}
				// Every hop is resolved in the scene of the starting entity, using the ID held in
				// the reference.
				lastEntity = entity.Scene.FindEntity(entityReference.entityID);
				if (lastEntity == null)
				{
					TraceSink.TraceError("Repository", "Entity at path {0} references an entity which could not be found on property {1}.", newEntity.Path, property);
					return null;
				}
				newEntity = lastEntity;
			}
			// With an empty list the loop never runs and null comes back, which callers treat like
			// a failed lookup: they keep the original entity.
			return lastEntity;
		}

		public abstract bool Compare(Entity entity, Record record);
		public abstract bool WriteToRecord(Entity entity, Record record);
	}

	public class Vector2ArraySyncer : PropertySyncer
	{
		public Vector2ArraySyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public Vector2ArraySyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
		}

		public Vector2ArraySyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
		}

		public override bool Compare(Entity entity, Record record)
		{
			// When deferral fails or is not configured, the value is read from the entity passed
			// in; a failed deferral is only traced.
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			// The direct cast throws if the property holds something other than a Vector2
			// sequence, whereas WriteToRecord checks with TryGetPropertyValue and as, and returns
			// false instead.
			var assetValue = (IEnumerable<Vector2>)entity.GetPropertyValue(EntityProperty);
			return MigrationUtils.CompareVector2Array(record, RecordProperty, assetValue);
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			if (!entity.TryGetPropertyValue(EntityProperty, out var value))
			{
				return false;
			}
			var assetValue = value as IEnumerable<Vector2>;
			if (assetValue == null)
			{
				return false;
			}

			// A record property that cannot be accessed is reported through the Result, and the
			// write then returns false without changing the record.
			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			result.Payload.Set(assetValue);
			return true;
		}
	}

	public class IntArraySyncer : PropertySyncer
	{
		public IntArraySyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public IntArraySyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
		}

		public IntArraySyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
		}

		public override bool Compare(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			// Same flow as the Vector2 syncer, for int sequences; the cast throws on a value of
			// another type.
			var assetValue = (IEnumerable<int>)entity.GetPropertyValue(EntityProperty);
			return MigrationUtils.CompareIntArray(record, RecordProperty, assetValue);
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			if (!entity.TryGetPropertyValue(EntityProperty, out var value))
			{
				return false;
			}
			var assetValue = value as IEnumerable<int>;
			if (assetValue == null)
			{
				return false;
			}

			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			result.Payload.Set(assetValue);
			return true;
		}
	}

	public class ResourceSyncer : PropertySyncer
	{
		public ResourceSyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public ResourceSyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
		}

		public ResourceSyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
		}

		public override bool Compare(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			ResourceID assetValue = (ResourceID)entity.GetPropertyValue(EntityProperty);
			// An invalid ID counts as a match only when it is empty, and then the record is not
			// consulted at all, so an empty resource matches any record value.
			if (!assetValue.IsValid)
			{
				return assetValue.IsEmpty;
			}
			// Valid IDs are compared by their string form.
			var assetString = assetValue.ToString();
			return MigrationUtils.Compare(record, RecordProperty, assetString);
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			var assetValue = (ResourceID)entity.GetPropertyValue(EntityProperty);
			if (assetValue == null)
			{
				return false;
			}

			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			// The ResourceID itself is passed to Set, while Compare used its string form.
			result.Payload.Set(assetValue);
			return true;
		}
	}

	/// <summary>
	/// This syncer relies on the tags on the entity being generated from hierarchy information.
	/// </summary>
	public class TagSyncer : PropertySyncer
	{
		/// <summary>
		/// Tags every entity handled by this syncer gets, in addition to its ancestor names.
		/// </summary>
		private readonly HashSet<string> AdditionalRepositoryStrings;
		private string ParentCategoryStopName;

		/// <summary>
		/// Entity and record property names are null because tags come from the hierarchy and the
		/// record's Tags_, not from named properties; no deferral is configured.
		/// </summary>
		public TagSyncer(IEnumerable<string> additionalRepositoryStrings, string parentCategoryEntityName) : base(null, null, null)
		{
			ParentCategoryStopName = parentCategoryEntityName;
			AdditionalRepositoryStrings = additionalRepositoryStrings.ToHashSet();
		}

		public override bool Compare(Entity entity, Record record)
		{
			HashSet<string> entityTags = GetTags(entity);
			// SetEquals ignores order and duplicates in the record's tag list.
			return entityTags.SetEquals(record.Tags_);
		}

		/// <summary>
		/// Collects the names of ancestors from the parent upward, stopping before the first one
		/// named ParentCategoryStopName. For example, for Root/Weapons/Swords/entity with stop name
		/// "Root" and additional {"Item"}, the result is {"Item", "Swords", "Weapons"}.
		/// </summary>
		private HashSet<string> GetTags(Entity entity)
		{
			// The configured set is copied so that adding ancestor names never changes the field
			// between calls.
			HashSet<string> entityTags = AdditionalRepositoryStrings.ToHashSet();
			Entity candidateEntity = entity.Parent;
			// The stop-named ancestor must exist above the entity; the assert flags running out of
			// parents before it is reached.
			while (candidateEntity.Name != ParentCategoryStopName)
			{
				entityTags.Add(candidateEntity.Name);
				candidateEntity = candidateEntity.Parent;
				G2Debug.Assert(candidateEntity != null);
			}
			return entityTags;
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			HashSet<string> entityTags = GetTags(entity);
			// Existing record tags are replaced, not merged.
			record.Tags_.Clear();
			record.Tags_.AddRange(entityTags);
			// Returns false even after writing; Syncer.PerformChanges does not look at the result.
			return false;
		}
	}

	public class StringSyncer : PropertySyncer
	{
		/// <summary>
		/// Property read when the main property is null or empty; null means there is no fallback,
		/// as with the two-argument constructor.
		/// </summary>
		private readonly string EmptyOrNullFallBackProperty;

		public StringSyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public StringSyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty, string emptyOrNullFallBackProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
			EmptyOrNullFallBackProperty = emptyOrNullFallBackProperty;
		}

		public StringSyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty, string emptyOrNullFallBackProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
			EmptyOrNullFallBackProperty = emptyOrNullFallBackProperty;
		}

		public override bool Compare(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			string value = (string)entity.GetPropertyValue(EntityProperty);
			// For example, if the main property is "" and the fallback holds "Sword", "Sword" is
			// compared; if there is no fallback, "" is compared as is.
			if (value.IsNullOrEmpty() && EmptyOrNullFallBackProperty != null)
			{
				value = (string)entity.GetPropertyValue(EmptyOrNullFallBackProperty);
			}
			return MigrationUtils.Compare(record, RecordProperty, value);
		}
		
		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			string value = (string)entity.GetPropertyValue(EntityProperty);
			if (value.IsNullOrEmpty() && EmptyOrNullFallBackProperty != null)
			{
				value = (string)entity.GetPropertyValue(EmptyOrNullFallBackProperty);
			}
			// Only null stops the write; an empty string, including one taken from the fallback,
			// is stored.
			if (value == null)
			{
				return false;
			}

			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			result.Payload.Set(value);
			return true;
		}
	}

	public partial class ValueSyncer<T> : PropertySyncer where T : struct
	{
		public ValueSyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public ValueSyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
		}

		public ValueSyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
		}

		public override bool Compare(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			// A null property value counts as a mismatch.
			var value = entity.GetPropertyValue(EntityProperty);
			if (value == null)
			{
				return false;
			}
			// Unboxing to T throws if the stored type differs, for example an int stored while T
			// is uint.
			T typedValue = (T) value;
			// These four types are compared in their own form.
			if (typeof (T) == typeof (bool) || typeof (T) == typeof (Vector2) || typeof (T) == typeof (Vector3) || typeof (T) == typeof (Guid))
			{
				return MigrationUtils.Compare(record, RecordProperty, typedValue);
			}
			// Numeric T values are widened to decimal so they go through the decimal overload of
			// MigrationUtils.Compare; for example, 2.5f becomes 2.5m and 7u becomes 7m.
			decimal? decimalValue = null;
			if (typeof(T) == typeof(uint))
			{
				uint? uintValue = typedValue as uint?;
				if (uintValue.HasValue)
				{
					decimalValue = uintValue.Value;
				}
			}

			if (typeof(T) == typeof(int))
			{
				int? intValue = typedValue as int?;
				if (intValue.HasValue)
				{
					decimalValue = intValue.Value;
				}
			}

			if (typeof(T) == typeof(float))
			{
				float? floatValue = typedValue as float?;
				if (floatValue.HasValue)
				{
					// The float-to-decimal conversion throws OverflowException for NaN, infinities
					// or values beyond decimal's range.
					decimalValue = (decimal)floatValue.Value;
				}
			}
			// Any T other than the seven handled above leaves decimalValue null, so Compare
			// reports a mismatch.
			if (!decimalValue.HasValue)
			{
				return false;
			}

			return MigrationUtils.Compare(record, RecordProperty, decimalValue.Value);
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			var value = entity.GetPropertyValue(EntityProperty);
			if (value == null)
			{
				return false;
			}

			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			// The record property takes the value by its runtime type (numbers as decimal).
			result.Payload.Set((T)value);
			return true;
		}
	}

	public class EnumSyncer : PropertySyncer
	{
		public EnumSyncer(string entityProperty, string recordProperty) : base(entityProperty, recordProperty, null)
		{
		}

		public EnumSyncer(string entityProperty, string recordProperty, string deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty.SingleValue())
		{
		}

		public EnumSyncer(string entityProperty, string recordProperty, IEnumerable<string> deferToEntityOnProperty) : base(entityProperty, recordProperty, deferToEntityOnProperty)
		{
		}

		public override bool Compare(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			// A null result from GetEnumValue counts as a mismatch.
			uint? value = MigrationUtils.GetEnumValue(entity, EntityProperty);
			if (!value.HasValue)
			{
				return false;
			}
			// The enum is compared as a decimal but written in WriteToRecord as a uint.
			return MigrationUtils.Compare(record, RecordProperty, (decimal)value.Value);
		}

		public override bool WriteToRecord(Entity entity, Record record)
		{
			Entity deferedEntity = GetDeferedEntity(entity);
			if (deferedEntity != null)
			{
				entity = deferedEntity;
			}
			uint? value = MigrationUtils.GetEnumValue(entity, EntityProperty);
			if (!value.HasValue)
			{
				return false;
			}

			Result<IProperty> result = record.AccessProperty(RecordProperty);
			if (result.HasFailed)
			{
				return false;
			}

			result.Payload.Set(value.Value);
			return true;
		}
	}
}
