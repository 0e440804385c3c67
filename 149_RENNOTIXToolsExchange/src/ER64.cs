/*
 * Defines a value type that identifies an entity by a 64-bit runtime ID plus an optional exposed
 * entity name. Constructing with the invalid runtime ID discards the name, so such references
 * compare equal to Null. Equality, hashing and ToString all use both fields.
 */
using System;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange {
	[Serializable]
	[G2Type("ZER64")]
	public struct ER64
	{
	
		public ER64(UInt64 entityID, string exposedEntityName)
		{
			G2Debug.Assert(exposedEntityName != null, "Invalid input");
			this.entityID = entityID;
			// An invalid ID keeps no name, so ER64(INVALID_RUNTIME_ID, "x") equals Null.
			this.exposedEntity = entityID != EntityID.INVALID_RUNTIME_ID ? exposedEntityName : string.Empty;
		}
	
		public ER64(UInt64 entityID) : this(entityID, string.Empty)
		{
			
		}
	
		/// <summary>
		/// The EntityID is reduced to its runtime ID through ToRuntimeID before storing.
		/// </summary>
		public ER64(EntityID entityID) : this(entityID.ToRuntimeID(), string.Empty)
		{
		
		}
	
		public ER64(EntityID entityID, string exposedEntityName) : this(entityID.ToRuntimeID(), exposedEntityName)
		{
		
		}
	
		public bool IsNull
		{
			get 
			{
				return this.entityID == EntityID.INVALID_RUNTIME_ID;
			}
		}
	
		public override string ToString()
		{
			// ID 42 with name "Door" gives "[42/Door]", and ID 42 without a name gives "[42]".
			if (this.IsNull) {
				return "[None]";
			} else if (this.exposedEntity.Length > 0) {
				return string.Format("[{0}/{1}]", this.entityID, this.exposedEntity);
			} else {
				return string.Format("[{0}]", this.entityID);
			}
		}
	
		public override bool Equals(object obj) {
			return obj is ER64 && this == (ER64)obj;
		}
	
		public override int GetHashCode()
		{
			// Hashes the same two fields that == compares, so equal values hash alike.
			var hasher = new Hasher();
			hasher.Append(this.entityID);
			hasher.Append(this.exposedEntity);
			return hasher.Value;
		}
		
		public static bool operator ==(ER64 ref1, ER64 ref2) {
			return  ref1.entityID == ref2.entityID && 
					ref1.exposedEntity == ref2.exposedEntity;
		}
	
		public static bool operator !=(ER64 ref1, ER64 ref2) {
			return !(ref1 == ref2);
		}
	
		[G2Name("m_nEntityID")]
        public readonly UInt64 entityID;
		
		[G2Name("m_sExposedEntity")]
        public readonly string exposedEntity;
	
		public static readonly ER64 Null = new ER64(EntityID.INVALID_RUNTIME_ID, string.Empty);
	
	}
	
	
}
