using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Identifies an entity, mostly by a Guid string, sometimes by a name. Equality ignores case.
	/// ToRuntimeID gives the 64-bit id the engine uses for it.
	/// </summary>
	[Serializable]
	public sealed class EntityID : IComparable<EntityID>, IComparable, IEquatable<EntityID>, System.Xml.Serialization.IXmlSerializable
	{
		public const ulong INVALID_RUNTIME_ID = 0xFFFFFFFFFFFFFFFF;
		public const ulong SCENE_RUNTIME_ID = 0;

		public static readonly EntityID Empty = new EntityID();
		public static readonly EntityID SCENE_ENTITY_ID = new EntityID("SCENE");

		// Set only by the constructors and by ReadXml while the XML serializer makes the instance.
		private string id;

		public EntityID()
		{
			id = string.Empty;
		}

		public EntityID(string id)
		{
			this.id = id ?? string.Empty;
		}

		public bool IsInvalid
		{
			get { return id.Length == 0; }
		}

		/// <summary>
		/// The low 64 bits of the MD5 of the lower-cased id. The empty id gives INVALID_RUNTIME_ID,
		/// the scene SCENE_RUNTIME_ID; no other id gives either of them.
		/// </summary>
		public ulong ToRuntimeID()
		{
			if (IsInvalid)
				return INVALID_RUNTIME_ID;
			if (Equals(SCENE_ENTITY_ID))
				return SCENE_RUNTIME_ID;
			ulong result = new MD5(System.Text.Encoding.UTF8.GetBytes(id.ToLowerInvariant())).GetULongHashCode();
			if (result == INVALID_RUNTIME_ID || result == SCENE_RUNTIME_ID)
				result ^= 1;
			return result;
		}

		public override string ToString()
		{
			return id;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityID);
		}

		public bool Equals(EntityID other)
		{
			return !ReferenceEquals(other, null) && string.Equals(id, other.id, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(id);
		}

		public int CompareTo(EntityID other)
		{
			return ReferenceEquals(other, null) ? 1 : string.Compare(id, other.id, StringComparison.OrdinalIgnoreCase);
		}

		public int CompareTo(object obj)
		{
			return CompareTo(obj as EntityID);
		}

		/// <summary>
		/// In XML an entity ID is the text of its element.
		/// </summary>
		System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
		{
			return null;
		}

		void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			id = reader.ReadElementContentAsString();
		}

		void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteString(id);
		}

		public static bool operator ==(EntityID a, EntityID b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(EntityID a, EntityID b)
		{
			return !(a == b);
		}
	}
}
