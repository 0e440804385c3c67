using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange.CppTypes;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Serializer for our C# Lists into a cpp-style generic TArray<T>
	/// </summary>
	public class ListToCppArrayCustomSerializer<TArrayType> : ICustomSerializer
		where TArrayType : TArrayBase, new()
	{
		#region IListToArrayConverter helper

		private interface IListToArrayConverter
		{
			Array ListToArray( object list );
			object ListFromArray( object array );
			Type GetTargetType();
			int GetTargetTypeWireSize();
		}

		private class ListToArrayConverter<T> : IListToArrayConverter
		{
			/// <summary>
			/// The size of one element on the wire, in bytes, found with SizeOf when the converter
			/// is created.
			/// </summary>
			public int size;

			public ListToArrayConverter( int size )
			{
				this.size = size;
			}

			public Array ListToArray( object list )
			{
				return ( ( List<T> )list ).ToArray();
			}

			public object ListFromArray( object array )
			{
				// this allows data to be null
				if ( array == null )
				{
					return new List<T>();
				}
				else
				{
					return new List<T>( ( T[] )array );
				}
			}

			public Type GetTargetType()
			{
				return typeof( T[] );
			}

			public int GetTargetTypeWireSize()
			{
				return size;
			}
		}
		#endregion

		/// <summary>
		/// Caches the cpp-style array converter
		/// </summary>
		private Dictionary<Type, IListToArrayConverter> cache = new Dictionary<Type, IListToArrayConverter>();

		/// <summary>
		/// Overrides Type functions
		/// </summary>
		protected internal override void OnInit()
		{
			// override Type related calls to this type
			RegisterForTypeOverriding( typeof( List<> ) );
		}

		/// <summary>
		/// Overrides a specific type.
		/// </summary>
		/// <param name="type">The type to override.</param>
		/// <returns>The overridden type.</returns>
		protected internal override Type CustomOverrideType( Type type )
		{
			// Every List<T> maps to the same descriptor type, whatever its element type.
			return typeof( TArrayType );
		}
		
		/// <summary>
		/// Injects a C# list into a C++-style array.<para/>
		/// The list's elements are injected as an array at the end of the stream, and an array descriptor
		/// pointing to that data is injected at the given offset. An empty list gets an empty descriptor.
		/// </summary>
		/// <param name="reference">The list to inject.</param>
		/// <param name="offset">The offset to start the injection at.</param>
		/// <param name="fieldInfo">The object's FieldInfo.</param>
		/// <returns></returns>
		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// The descriptor has to be written in place, so the caller must supply a real offset.
			G2Debug.Assert( offset != UNDETERMINED );

			int count = ( ( IList )reference ).Count;

			if ( count == 0 )
			{
				// An empty list writes a default descriptor (start -1, length 0) and no element
				// data.
				return InjectAt( new TArrayType(), offset );
			}

			IListToArrayConverter converter = GetConverter( reference.GetType() );

			// convert from List<T> to T[]
			Array array = converter.ListToArray( reference );
			int size = converter.GetTargetTypeWireSize();

			// A size of -1 (undetermined) or 0 would produce a descriptor with the wrong length.
			G2Debug.Assert( size > 0 );

			// inject data into the buffer
			int dataOffset = Inject( array );

			TArrayType arrayDesc = new TArrayType();

			// The length is counted in bytes: 5 elements of 12 bytes give 60.
			arrayDesc.Set( dataOffset, size * count );

			// The data is injected first so that the descriptor can point at its offset.
			return InjectAt( arrayDesc, offset );
		}

		/// <summary>
		/// Extracts an object from the data stream.
		/// </summary>
		/// <param name="type">The type to extract.</param>
		/// <param name="offset">The offset of the object in the stream.</param>
		/// <returns>An object of the T, as defined by TArray.</returns>
		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			TArrayType arrayDesc = ExtractFrom<TArrayType>( offset );
			IListToArrayConverter converter = GetConverter( type );

			// extract the data part, is null if we fail
			object data = arrayDesc.GetOffset() != UNDETERMINED ? ExtractFrom( converter.GetTargetType(), arrayDesc.GetOffset() ) : null;

			// convert it back to whatever it is we started with
			return converter.ListFromArray( data );
		}

		/// <summary>
		/// Gets a converter from a cache. If it doesn't exist, we create one.
		/// </summary>
		/// <param name="type">The type to look for.</param>
		/// <returns>An <see cref="IListToArrayConverter" /> that allows us to convert within a cpp-like array.</returns>
		private IListToArrayConverter GetConverter( Type type )
		{
			return cache.GetValue( type, () =>
				{
					// for the C# T in TArray<T>
					Type arrayType = type.GetGenericArguments()[ 0 ];

					// for the converter<C#T>
					Type converterType = typeof( ListToArrayConverter<> ).MakeGenericType( typeof( TArrayType ), arrayType );

					// The wire size is computed once, when the converter is created, and passed to
					// its constructor.
					return ( IListToArrayConverter )Activator.CreateInstance( converterType, SizeOf( arrayType ) );
				} );
		}
	}

	/// <summary>
	/// Represents a custom serializer that serializes a <see cref="List" /> into a <see cref="TArray" />.
	/// </summary>
	public class ListToTArrayCustomSerializer : ListToCppArrayCustomSerializer<TArray>
	{
	}

	/// <summary>
	/// Represents a custom serializer that serializes a <see cref="List" /> into a <see cref="TArrayRef" />.
	/// </summary>
	public class ListToTArrayRefCustomSerializer : ListToCppArrayCustomSerializer<TArrayRef>
	{
	}
}
