using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Serializer that writes our C# List<T> as an array T[]
	/// </summary>
	public class ListToArrayCustomSerializer : ICustomSerializer
	{
		#region IListToArrayConverter helper

		/// <summary>
		/// Interface for a list to array converter.
		/// </summary>
		private interface IListToArrayConverter
		{
			/// <summary>
			/// Converts a list to an array.
			/// </summary>
			/// <param name="list"></param>
			/// <returns></returns>
			Array ListToArray( object list );

			/// <summary>
			/// Creates a list from an array.
			/// </summary>
			/// <param name="array"></param>
			/// <returns></returns>
			object ListFromArray( object array );

			/// <summary>
			/// Gets the type of an array.
			/// </summary>
			/// <returns></returns>
			Type GetTargetType();
		}

		/// <summary>
		/// Represents a converter for converting between a list and an array.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		private class ListToArrayConverter<T> : IListToArrayConverter
		{
			/// <summary>
			/// Converts from a list of objects to an array of objects.
			/// </summary>
			/// <param name="list">The list of objects.</param>
			/// <returns>An array containing the objects in the specified list.</returns>
			public Array ListToArray( object list )
			{
				// The cast fails if the object isn't exactly a List<T>.
				return ( ( List<T> )list ).ToArray();
			}

			/// <summary>
			/// Converts from an array of objects to a list of objects.
			/// </summary>
			/// <param name="array">The array of objects.</param>
			/// <returns>A list containing the objects in the specified list.</returns>
			public object ListFromArray( object array )
			{
				// this allows data to be null
				if ( array == null )
				{
					// Missing data becomes an empty list rather than null, so readers never see a
					// null list.
					return new List<T>();
				}
				else
				{
					return new List<T>( ( T[] )array );
				}
			}

			/// <summary>
			/// Gets the type of the target.
			/// </summary>
			/// <returns></returns>
			public Type GetTargetType()
			{
				return typeof( T[] );
			}
		}
		#endregion

		/// <summary>
		/// Registers List<> for type overriding
		/// </summary>
		protected internal override void OnInit()
		{
			// override Type related calls to this type
			RegisterForTypeOverriding( typeof( List<> ) );
		}

		/// <summary>
		/// Caches the list to array converter types.
		/// </summary>
		private Dictionary<Type, IListToArrayConverter> cache = new Dictionary<Type, IListToArrayConverter>();

		/// <summary>
		/// Overrides types to go from a list to an array type.
		/// </summary>
		/// <param name="type">The type to override.</param>
		/// <returns>The overridden type.</returns>
		protected internal override Type CustomOverrideType( Type type )
		{
			// The element type comes from the first generic argument, so this works only for
			// List<T>.
			IListToArrayConverter converter = GetConverter( type );
			
			// override the list type destination of array
			return OverrideType( converter.GetTargetType() );
		}

		/// <summary>
		/// Injects custom logic for an object.
		/// </summary>
		/// <param name="reference">The object to inject custom logic on.</param>
		/// <param name="offset">The offset to start injecting at.</param>
		/// <param name="fieldInfo">The FieldInfo of a specific object.</param>
		/// <returns></returns>
		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// This count isn't used; the array carries its own length.
			int count = ( ( IList )reference ).Count;

			// get our converter
			IListToArrayConverter converter = GetConverter( reference.GetType() );

			// convert from List<T> to T[]
			Array array = converter.ListToArray( reference );

			// The array is appended at the end of the stream, and its offset is returned.
			return Inject( array );
		}

		/// <summary>
		/// Allows objects to be custom extracted.
		/// </summary>
		/// <param name="type">The type to convert from.</param>
		/// <param name="offset">The offset where the serialized object is located.</param>
		/// <returns>An object of the same type that we deserialized.</returns>
		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			IListToArrayConverter converter = GetConverter( type );

			// extract as converted type
			object array = ExtractFrom( converter.GetTargetType(), offset );

			// convert to original type
			return converter.ListFromArray( array );
		}

		/// <summary>
		/// Gets the converter from the cache.
		/// </summary>
		/// <param name="type">The type to retrieve the converter for.</param>
		/// <returns>An <see cref="IListToArrayConverter" /> object representing the converter for the specified type.</returns>
		private IListToArrayConverter GetConverter( Type type )
		{
			// The converter is created once per list type and reused afterwards.
			return cache.GetValue( type, () =>
				{
					return ( IListToArrayConverter )Activator.CreateInstance( typeof( ListToArrayConverter<> ).MakeGenericType( type.GetGenericArguments()[ 0 ] ) );
				} );
		}
		
	}
}
