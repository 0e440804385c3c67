using System;
using System.Reflection;
using System.Runtime.Serialization;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange.CppTypes;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Custom serializer to handle serializing a ZVariant: ie when we see an object being serialized as object, we do special things
	/// ie, identify the TypeName. The value's G2 type name is stored in the ZVariant together with the offset of the injected value,
	/// so only values whose type has a G2 type name can be serialized this way.
	/// 
	/// On extraction, the type name is looked up again and the value is extracted as that type.
	/// </summary>
	public class ObjectToZVariantCustomSerializer : ICustomSerializer
	{
		#region custom serializer overrides
		/// <summary>
		/// Initializes the serializer class.
		/// </summary>
		protected internal override void OnInit()
		{
			// register for type overriding
			RegisterForTypeOverriding( typeof( object ) );
		}

		/// <summary>
		/// Overrides the type to return a ZVariant type
		/// </summary>
		/// <param name="type">The type that we're going to serialize</param>
		/// <returns>The ZVariant</returns>
		protected internal override Type CustomOverrideType( Type type )
		{
			return typeof( ZVariant );
		}

		/// <summary>
		/// Injects a ZVariant that encapsulates the serialized type of the object being serialized.
		/// </summary>
		/// <param name="reference">The reference that we are serializing.</param>
		/// <param name="offset">The place we are in the serialized stream.</param>
		/// <param name="fieldInfo">Unused FieldInfo of the object being serialized.</param>
		/// <returns>The offset that we have finished writing into.</returns>
		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// a null object gets an empty typename and no data
			if ( reference == null )
			{
				// A null value is stored as the void type name with an offset of -1.
				return InjectAt( new ZVariant( ( string )new TypeName(), UNDETERMINED ), offset );
			}

			Type type				=	reference.GetType();
			// The name of the overridden type is tried first, since that is the type actually
			// written.
			string g2Typename		=	cache.GetG2TypeName( OverrideType( type ) );
			
			// check the override type (the one we'll serialize into) first
			if ( g2Typename == null )
			{
				// if that failed, it still could be a type that we know about, but in this instance doesn't override
				// Vector4f for example would have to be serialized as such for it to exist in disk
				g2Typename			=	cache.GetG2TypeName( type );
			}
			
			if ( g2Typename == null )
			{
				// Values whose type has no G2 type name can't be stored, because loading needs the
				// name.
				throw new SerializationException( String.Format( "ZVariant to non-G2 type! {0}",
					reference.ToString() ) );
			}

			// The value goes through the normal injection path, so its own overrides still apply.
			int objectOffset = Inject( reference );

			return InjectAt( new ZVariant( g2Typename, objectOffset ), offset );
		}

		/// <summary>
		/// Gets a ZVariant type name, factories it into its C# type then returns the declared type with the data in the
		/// location specified in ZVariant.m_pData. We throw if we can't find a type for the type name.
		/// </summary>
		/// <param name="type">The type that we need.</param>
		/// <param name="offset">The current position in the serialized data.</param>
		/// <returns>An object of the type OverrideType.</returns>
		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			ZVariant zvar		=	ExtractFrom<ZVariant>( offset );
			// A null value was stored with the void (or an empty) type name and no data.
			if ( String.IsNullOrEmpty( (string)zvar.m_TypeID ) || zvar.Data == UNDETERMINED )
			{
				return null;
			}
			// Only names known to TypeManager can be resolved; any other name throws.
			Type storedType	=	TypeManager.Instance.GetTypeFromName( (string)zvar.m_TypeID );
			
			if ( storedType == null )
			{
				throw new SerializationException( String.Format( "failed to find type for:{0}. does data contains identities table?", zvar.m_TypeID ) );
			}

			// The value is extracted as the stored type, not the declared field type.
			return ExtractFrom( storedType, zvar.Data );
		}
		#endregion

		/// <summary>
		/// Cache of G2 type names
		/// </summary>
		private G2TypeNameCache cache = new G2TypeNameCache();
	}
}
