using System;
using System.Reflection;
using System.ComponentModel;

namespace RENNOTIX.Tools.Exchange
{
	public class SimpleCustomSerializer<SourceType, DestinationType> : ICustomSerializer
	{
		/// <summary>
		/// SimpleCustomSerializer Constructor takes conversion functions, this allows less copy and pasta for "Simple"
		/// one to one type conversions<para/>
		/// Example usage: SimpleCustomSerializer<SourceType, DestinationType>( ... )
		/// </summary>
		public SimpleCustomSerializer(Func<object, object> sourceToDestDelegate, Func<object, object> destToSourceDelegate )
		{
			SourceToDest				=	sourceToDestDelegate;
			DestToSource				=	destToSourceDelegate;
		}

		// we try to magically detect the conversions needed

		/// <summary>
		/// default constructor, SimpleCustomSerializer TypeDescriptor conversion functions, these functions will
		/// try to convert from one type to the next, otherwise will try to call the constructor
		/// </summary>
		public SimpleCustomSerializer()
		{
			SourceToDest	=		( reference ) =>
											{
												// By default the destination type needs a
												// constructor that takes the source value.
												return Activator.CreateInstance( typeof( DestinationType ), reference );
											};

			DestToSource	=		( reference ) =>
											{
												// Q: why is it so ridiculous?
												// A: just so we don't have to write the most common type cast and advanced one to one helper functions in 10 
												//	different serializers that relate one type only

												// try to convert from dest to source
												if ( TypeDescriptor.GetConverter( typeof( SourceType ) ).CanConvertFrom( typeof( DestinationType ) ) )
												{
													return TypeDescriptor.GetConverter( typeof( SourceType ) ).ConvertFrom( reference );
												}

												// try to convert from source to dest
												if ( TypeDescriptor.GetConverter( typeof( DestinationType ) ).CanConvertTo( typeof( SourceType ) ) )
												{
													return TypeDescriptor.GetConverter( typeof( DestinationType ) ).ConvertTo( reference, typeof( SourceType ) );
												}
										
												// fall back to constructor
												return Activator.CreateInstance( typeof( SourceType ), reference );
											};
		}

		protected internal override void OnInit()
		{
			RegisterForTypeOverriding( typeof( SourceType ) );
		}
		
		protected internal override Type CustomOverrideType( Type type )
		{
			// The destination type is overridden again, so chains of overrides resolve.
			return OverrideType( typeof( DestinationType ) );
		}

		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			return InjectAt( SourceToDest( reference ), offset );
		}

		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			// The destination type is extracted first and then converted back to the source type.
			return DestToSource( ExtractFrom( typeof( DestinationType ), offset ) );
		}

		protected Func<object, object>		SourceToDest;
		protected Func<object, object>		DestToSource;
	}
}
