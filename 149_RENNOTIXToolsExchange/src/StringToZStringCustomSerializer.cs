using System;
using System.Reflection;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange.CppTypes;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Overrides normal String with handling ZString <para/>
	/// Why? ZString references into the data sequentially, ie
	/// 
	///	string:
	///		struct	s
	///		{
	///			%4	"bob"
	///		}
	///	zstring:
	///		struct	z
	///		{
	///			%4	"bob"
	///			ZString z0 -> ofs:(0)		'the way this would serialize on disk :('
	///		}
	///	Using this class, will serialize:
	///	
	///		struct	z
	///		{
	///			%4	'bob'
	///			ZString z0 -> ofs:(4)
	///		}
	///
	/// If you needed to deserialize to ZString as well, you'd have to have two entries registered to catch each case
	/// </summary>
	public class StringToZStringCustomSerializer : ICustomSerializer
	{
		#region overrides
		/// <summary>
		/// Registers Types that this custom serializer handles.
		/// </summary>
		protected internal override void OnInit()
		{
			RegisterForTypeOverriding( typeof( string ) );
		}

		/// <summary>
		/// Overrides the specified string type with a ZString.
		/// </summary>
		/// <param name="type">The type that currently gets serialized.</param>
		/// <returns>The type that we want to serialize to.</returns>
		protected internal override Type CustomOverrideType( Type type )
		{
			return typeof( ZString );
		}

		/// <summary>
		/// Injects a ZString into the buffer.
		/// </summary>
		/// <param name="reference">The string reference.</param>
		/// <param name="offset">The original offset.</param>
		/// <param name="fieldInfo">The FieldInfo.</param>
		/// <returns></returns>
		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// A null string is written as an empty one, so it reads back as "" rather than null.
			String str		=	( reference as String ) ?? "";
			// Raw injection stops this serializer from catching its own string again.
			int stringOffset=	InjectRaw( str );
			// The length is counted in chars, and the string's offset is stored as the pointer.
			return InjectAt( new ZString( str.Length, stringOffset ), offset );
		}

		/// <summary>
		/// Extracts the custom object from the stream
		/// </summary>
		/// <param name="type">The type that we want to get.</param>
		/// <param name="offset">The offset in the data stream.</param>
		/// <returns></returns>
		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			ZString zstring			=	ExtractFrom<ZString>( offset );
			// The characters are read raw, so this serializer isn't called again for the string.
			String str				=	ExtractRawFrom<String>( zstring.Chars );
			G2Debug.Assert( str.Length == zstring.Length );
			return str;
		}
		#endregion
	}
}
