/*
 * An immutable pair of entity ID and exposed-entity name with value equality. Parse and ToString
 * give the text round trip, and EntityReferenceConverter hands string conversion to them, so
 * anything using the type descriptor reads and writes the same form.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
	/// <summary>
	/// Refers to an entity by its ID, optionally to an entity it exposes under exposedEntity.
	/// An empty ID is the null reference. Text form (scene files): "ID/exposedEntity".
	/// </summary>
	[Serializable]
	[G2Type("ZEntityRef")]
	[TypeConverter(typeof(EntityReferenceConverter))]
	public sealed class EntityReference : IEquatable<EntityReference>
	{
		public static readonly ResourceID resourceID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntityRef.class].pc_typeinfo");

		/// <summary>
		/// Parse returns this shared instance for null or empty text.
		/// </summary>
		public static readonly EntityReference Null = new EntityReference();

		public readonly EntityID entityID;
		public readonly string exposedEntity;

		public EntityReference() : this(EntityID.Empty, string.Empty)
		{
		}

		public EntityReference(EntityID entityID) : this(entityID, string.Empty)
		{
		}

		public EntityReference(EntityID entityID, string exposedEntityName)
		{
			// A null ID becomes EntityID.Empty, and the name is dropped whenever the ID is
			// invalid. So a null reference never carries a name, and exposedEntity is never null,
			// which GetHashCode relies on.
			this.entityID = entityID ?? EntityID.Empty;
			this.exposedEntity = this.entityID.IsInvalid ? string.Empty : (exposedEntityName ?? string.Empty);
		}

		public bool IsNull
		{
			get { return entityID.IsInvalid; }
		}

		public ER64 ToER64()
		{
			return new ER64(entityID, exposedEntity);
		}

		public override string ToString()
		{
			// The slash is always written: ID X with no name gives "X/", which Parse reads back as
			// ID X with an empty name.
			return IsNull ? string.Empty : entityID + "/" + exposedEntity;
		}

		/// <summary>
		/// Reads "ID/exposedEntity" or a bare "ID"; an empty text gives Null.
		/// </summary>
		public static EntityReference Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Null;
			// Splits at the first slash only: "A/b/c" gives ID "A" and name "b/c". Without a
			// slash, the whole text is the ID.
			int slash = text.IndexOf('/');
			if (slash < 0)
				return new EntityReference(new EntityID(text));
			return new EntityReference(new EntityID(text.Substring(0, slash)), text.Substring(slash + 1));
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityReference);
		}

		public bool Equals(EntityReference other)
		{
			return !ReferenceEquals(other, null) && entityID == other.entityID && exposedEntity == other.exposedEntity;
		}

		public override int GetHashCode()
		{
			// Combines the same two fields that Equals compares, so equal references hash alike.
			return entityID.GetHashCode() ^ exposedEntity.GetHashCode();
		}

		public static bool operator ==(EntityReference a, EntityReference b)
		{
			// Handles a null left side, which the instance Equals cannot do.
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(EntityReference a, EntityReference b)
		{
			return !(a == b);
		}
	}

	/// <summary>
	/// Converts an EntityReference to and from its text form in scene files.
	/// </summary>
	public sealed class EntityReferenceConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text != null)
				return EntityReference.Parse(text);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only an EntityReference going to string is handled here; every other pair falls to
			// the base converter.
			if (destinationType == typeof(string) && value is EntityReference)
				return value.ToString();
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
