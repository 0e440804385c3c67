/*
 * Pairs an entity reference with a list of scope IDs giving the path that qualifies it. Two values
 * are equal when their references match and their paths hold the same IDs in the same order. A
 * null path is treated as empty in both comparison and hashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Exchange {
	using ScopePath = List<UInt64>;
	
	[Serializable]
	[G2Type("ZScopedER64")]
	public struct ScopedER64 {
		#region Constructors
		public ScopedER64(ER64 er64, ScopePath scopePath)
		{
			this.er64 = er64;
			// Keeps the caller's list object itself, so later changes to that list change equality
			// and hash results.
			this.scopePath = scopePath;
		}
		#endregion
		#region Properties
		
		public bool IsNull
		{
			get 
			{
				// Only the entity reference decides null-ness; the scope path is ignored.
				return this.er64.IsNull;
			}
		}
		
		#endregion
		
		#region Methods
		public override bool Equals(object obj) {
			return obj is ScopedER64 && this == (ScopedER64)obj;
		}
	
		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(this.er64.GetHashCode());
			// A null path adds nothing to the hash, just like an empty path, to match ==.
			foreach (var scopeValue in this.scopePath ?? Enumerable.Empty<UInt64>()) {
				hasher.Append(scopeValue);
			}
			return hasher.Value;
		}
		#endregion
		#region Operators
		public static bool operator ==(ScopedER64 ref1, ScopedER64 ref2) {
			return ref1.er64 == ref2.er64 &&
			       (ref1.scopePath ?? Enumerable.Empty<UInt64>()).SequenceEqual(ref2.scopePath ?? Enumerable.Empty<UInt64>());
		}

		public static bool operator !=(ScopedER64 ref1, ScopedER64 ref2)
		{
			return !(ref1 == ref2);
		}
		#endregion
		#region Fields
		[G2Name("m_er64")]
		public readonly ER64 er64;
		[G2Name("m_aScopePath")]
		public readonly ScopePath scopePath;
		public static readonly ScopedER64 Null = new ScopedER64(ER64.Null, new List<UInt64>());
		#endregion
	}

}
