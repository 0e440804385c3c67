using System;
using System.Reflection;
using System.IO;

using System.Runtime.Serialization;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Base class for implementing custom serializers. Override this class to provide custom serialization functionality in the BinarySerializer
	/// class. Custom serializers register the types and notifications they handle in OnInit()
	/// </summary>
	public abstract class ICustomSerializer
	{
		/// <summary>
		/// Constant to represent a <c>NULL</c> pointer
		/// </summary>
		protected const Int32 NULLPTR = -1;

		/// <summary>
		/// Constant to represent current offset being written
		/// </summary>
		protected const Int32 UNDETERMINED = -1;

		/// <summary>
		/// The serializer this custom serializer is attached to
		/// </summary>
		private BinarySerializer serializer;

		#region methods to be overridden
		/// <summary>
		/// Called when a custom serializer is instantiated. Generally contains calls to RegisterFor() calls.
		/// </summary>
		protected internal virtual void OnInit()
		{
		}

		/// <summary>
		/// Called when the serializer begins its first in set of objects to serialize
		/// </summary>
		protected internal virtual void OnSerializationBegin()
		{
		}

		/// <summary>
		/// Called when the serializer begins its first in set of objects to deserialize
		/// </summary>
		protected internal virtual void OnDeserializationBegin()
		{
		}

		/// <summary>
		/// Called when the serializer ends serialization
		/// </summary>
		protected internal virtual void OnSerializationEnd()
		{
		}

		/// <summary>
		/// Called whenever a root object is serialized. This can be used to gather data about what gets 
		/// actually serialized on a granular level.
		/// </summary>
		protected internal virtual void OnSerializationRoot( object reference, int offset )
		{
		}

		/// <summary>
		/// Called whenever a leaf object is serialized. This can be used to get data on what gets actually 
		/// serialized on a granular level.<para/>
		/// Note that this doesn't capture objects inside arrays.
		/// </summary>
		protected internal virtual void OnSerializationLeaf( object reference, int offset )
		{
		}

		/// <summary>
		/// Called when we encounter a type we want to override, ie to replace with something else. This
		/// still gets called for array types and containers, and they will be the ones you will want to
		/// override if you're overriding types in containers!
		/// </summary>
		protected internal virtual Type CustomOverrideType( Type type )
		{
			// Serializers that register for type overriding must override this, or the base method
			// throws.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Called when we have a reference and we want to take over that field or instance's serialization data. This
		/// has the ability to inject any other random object that isn't related whatso ever.
		/// </summary>
		protected internal virtual int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// Every serializer that registers for types must override this; the base method
			// throws.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Called when we need to take over data, indicate that this type is extracted straight from data. This means
		/// that the deserializer calls the custom serializer at a field or collection or root level. This is done as
		/// a last effort measure. What is generally expected is that overrides in types and a custom class for that 
		/// type are registered, then the BinarySerializer deals with the fact that it has seen an object of type, say,
		/// List, but the destination wants an Array. To keep this generalized, it doesn't know about other containers,
		/// which is where this happens.
		/// </summary>
		protected internal virtual object CustomExtractFrom( Type type, int offset )
		{
			// The base method throws, so any type registered for extraction needs an override.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Called just before the BinaryWriter writes its custom section data.
		/// </summary>
		protected internal virtual void OnWriteCustomSection()
		{
		}

		/// <summary>
		/// Called during the BinaryReader loading the custom section of a file.
		/// </summary>
		protected internal virtual void OnReadCustomSection( int length )
		{
		}
		#endregion

		#region helper functions

		/// <summary>
		/// Injects the data of the object reference at the end of the byte stream<para/>
		/// if you inject during the serialization of a leaf object, it will also remember the position
		/// to possibly reference again later
		/// </summary>
		/// <param name="reference">the object to inject into the stream</param>
		/// <returns>the offset where written to/returned by Inject</returns>
		/// <exception cref="SerializationException">if injecting null.</exception>
		protected int Inject( object reference )
		{
			if ( reference == null )
			{
				throw new SerializationException( "custom serializer injecting null reference" );
			}

			// Passing -1 as the offset appends the object at the end of the stream.
			return serializer.CsInjectAt( reference, null, -1 );
		}

		/// <summary>
		/// Injects the data of the object reference at the supplied offset<para/>
		/// if you inject during the serialization of a leaf object, it will also remember the position
		/// to possibly reference again later
		/// </summary>
		/// <param name="reference">the object to inject into the stream</param>
		/// <param name="offset">the offset into the custom serializer to inject at</param>
		/// <returns>the offset where written to/returned by Inject</returns>
		/// <exception cref="SerializationException">if injecting null.</exception>
		protected int InjectAt( object reference, int offset )
		{
			if ( reference == null )
			{
				throw new SerializationException( "custom serializer injecting null reference" );
			}
			
			return serializer.CsInjectAt( reference, null, offset );
		}

		/// <summary>
		/// Injects an object into a buffer (ala Inject) but suppresses the calling of custom serializers
		/// </summary>
		protected int InjectRaw( object reference )
		{
			if ( reference == null )
			{
				throw new SerializationException( "custom serializer injecting null reference" );
			}

			// Custom serializers are disabled around this call so the object's own type isn't
			// handed back to the serializer that is injecting it. Without this, a string injected
			// by the string serializer would recurse into itself.
			serializer.DisableCustomSerializers();
			int offset =  serializer.CsInjectAt( reference, null, -1 );
			// Custom serializers are turned back on only when CsInjectAt returns; if it throws,
			// they stay disabled.
			serializer.EnableCustomSerializers();

			return offset;
		}

		/// <summary>
		/// Gets the type the serializer will actually write for the given type
		/// </summary>
		/// <exception cref="SerializationException">if overriding a null type.</exception>
		protected Type OverrideType( Type type )
		{
			if ( type == null )
			{
				throw new SerializationException( "custom serializer overriding null type" );
			}

			return serializer.CsOverrideType( type );
		}

		/// <summary>
		/// Extracts an object of type Type at Offset from the Stream <para/>
		/// </summary>
		/// <param name="offset">an offset into the data stream</param>
		/// <returns>an object or null if none present</returns>
		protected object ExtractFrom( Type type, int offset )
		{
			if ( type == null )
			{
				throw new SerializationException( "custom serializer extracting null type" );
			}

			return serializer.CsExtractFrom( type, offset );
		}

		/// <summary>
		/// Extracts an object of type T at Offset from the Stream <para/>
		/// </summary>
		/// <param name="offset">an offset into the data stream</param>
		/// <returns>an object or null if none present</returns>
		protected T ExtractFrom<T>( int offset )
		{
			return (T)ExtractFrom( typeof( T ), offset );
		}

		/// <summary>
		/// Gets the size of a type
		/// </summary>
		protected int SizeOf( Type type )
		{
			// The serializer reports UNDETERMINED (-1) when a size can't be found, for example for
			// abstract types.
			int sizeOf = serializer.CsSizeOf( type );

			// special case: object is abstract, but we can serialize it as a G2 Type name! since that's pretty much the only
			// way we can refer to them anyway. since it's a special case overridden in the serializer, we need to fake it here
			// so the custom serializer isn't tricked into thinking that this thing is abstract
			if ( type == typeof( object ) && sizeOf == UNDETERMINED )
			{
				// this is size of g2::Type ref
				return 8;
			}
			else
			{
				return sizeOf;
			}
		}

		/// <summary>
		/// Sugar to register for multiple types at once
		/// </summary>
		protected void RegisterForTypeOverriding( params Type[] types )
		{
			foreach( Type type in types )
			{
				// Each type is registered with this instance, so later overrides of that type are
				// routed here.
				serializer.RegisterForTypeOverriding( type, this );
			}
		}

		/// <summary>
		/// Registers to get notifications that a root object is being serialized (ie custom call <c>CustomxxxToCustomBuffer()</c>)
		/// </summary>
		protected void RegisterForNotificationsAboutRootObjects()
		{
			serializer.RegisterForNotificationsAboutRootObjects( this );
		}

		/// <summary>
		/// Registers to get notifications that a leaf object is being serialized (ie not a root object)
		/// </summary>
		protected void RegisterForNotificationsAboutLeafObjects()
		{
			serializer.RegisterForNotificationsAboutLeafObjects( this );
		}


		/// <summary>
		/// Registers to get OnWriteCustomSection and OnReadCustomSection calls
		/// </summary>
		protected void RegisterForCustomSection( int guid )
		{
			// The guid identifies this serializer's custom section in the file, so it must stay
			// unique and unchanged across versions for old data to be read.
			serializer.RegisterForCustomData( guid, this );
		}

		/// <summary>
		/// Sugar to register for multiple types at once
		/// </summary>
		protected void RegisterForMutableTypeOverriding( params Type[] types )
		{
			foreach( Type type in types )
			{
				serializer.RegisterForMutableTypeOverriding( type, this );
			}
		}
		#endregion

		#region helper functions to extract from within a custom extract

		/// <summary>
		/// BinarySerializer isn't reentrant, so you need to use these helper functions to
		/// get back the original data behind an object
		/// </summary>
		protected T ExtractRawFrom<T>( int offset )
		{
			return ( T )ExtractRawFrom( typeof( T ), offset );
		}
		
		/// <summary>
		/// BinarySerializer isn't reentrant, so you need to use these helper functions to
		/// get back the original data behind an object
		/// </summary>
		protected object ExtractRawFrom( Type type, int offset )
		{
			// Overrides are suspended while reading, so the raw stored type comes back instead of
			// the overridden one.
			serializer.DisableCustomSerializers();
			object ret = serializer.CsExtractFrom( type, offset );
			serializer.EnableCustomSerializers();

			return ret;
		}

		/// <summary>
		/// Extracts an object sequentially from where we are located
		/// </summary>
		protected T ExtractSequential<T>( ref int ptr )
		{
			// The ptr argument advances past each value read, so calls must follow the order in
			// which the values were written.
			return ( T )ExtractSequential( typeof( T ), ref ptr );
		}
		
		/// <summary>
		/// Extracts an object sequentially from where we are located
		/// </summary>
		protected object ExtractSequential( Type type, ref int ptr )
		{
			return serializer.CsExtractSequential( type, ref ptr );
		}
		#endregion

		internal void Initialize( BinarySerializer serializer )
		{
			// The serializer must be set before OnInit runs, because the Register helpers it calls
			// use it.
			this.serializer = serializer;
			OnInit();
		}
	}
}
