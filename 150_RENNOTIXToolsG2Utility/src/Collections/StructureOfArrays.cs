using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Represents a collection of arrays, typically related to each other by an index relationship.
	/// Can be viewed as representing a table and is often used to represent GPU bufers.
	/// As an argument, the column names are encoded.
	/// Notice that no validation is applied for array length of array item types and must be applied by the derived classes, should the need arise.
	/// </summary>
	/// <typeparam name="ARGENUM">An enum type used to uniquely identify arrays in a hash.</typeparam>
	public abstract class StructureOfArrays<ARGENUM> : IStructureOfArrays
		where ARGENUM : struct
	{
		#region Fields

		/// <summary>
		/// One untyped list per enum key; its element type is fixed by the first Add or AddRange
		/// for that key.
		/// </summary>
		private readonly EnumDictionary<ARGENUM, IList> args = new EnumDictionary<ARGENUM, IList>();

		#endregion

		#region Methods

		/// <summary>
		/// Returns true if this collection does not store any array yet.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return args.Count == 0;
			}
		}

		/// <summary>
		/// Removes all arrays from this collection.
		/// Call this when the data has been defragmented.
		/// </summary>
		public void Clear()
		{
			args.Clear();
		}

		/// <summary>
		/// Returns the largest array length in this collection.
		/// </summary>
		public int MaxArrayLength
		{
			get
			{
				if( args.Count == 0 )
					return 0;

				// A null entry counts as length 0.
				return args.AllValues.Max( list => ( list == null ) ? 0 : list.Count );
			}
		}

		protected void Add<T>( ARGENUM arg, T newValue )
		{
			GetOrAddNew<T>( arg ).Add( newValue );
		}

		protected void AddRange<T>( ARGENUM arg, IEnumerable<T> newValues )
		{
			GetOrAddNew<T>( arg ).AddRange( newValues );
		}

		/// <summary>
		/// A missing key yields a new empty list that is not stored, so adding to it has no effect
		/// on this collection.
		/// </summary>
		protected List<T> Get<T>( ARGENUM arg )
		{
			IList list;
			if( !args.TryGetValue( arg, out list ) )
				return new List<T>();

			// Throws InvalidCastException if T differs from the type the list was created with.
			return (List<T>)list;
		}

		/// <summary>
		/// The first call for a key creates a List&lt;T&gt; and stores it, fixing that key's
		/// element type.
		/// </summary>
		private List<T> GetOrAddNew<T>( ARGENUM arg )
		{
			IList list;
			if( !args.TryGetValue( arg, out list ) )
				list = args[arg] = new List<T>();

			return (List<T>)list;
		}


		#endregion
	}
}
