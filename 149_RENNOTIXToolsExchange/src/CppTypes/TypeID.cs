using System;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: TypeID
	/// </summary>
	[Serializable()]
	public class TypeID
	{
		/// <summary>
		/// special typeID value that represents a non-initialized
		/// TypeID that does not point into the data
		/// </summary>
		public const int VOID_TYPEID = 1;				// maps to 'void'

		/// <summary>
		/// Stored as 64 bits so the record keeps the native width, but read back through the 32-bit
		/// ID property.
		/// </summary>
		public Int64 id;
	
		public TypeID( int id )
		{
			this.id				=	id;
		}

		public Int32 ID
		{
			get
			{
				return ( Int32 )id;
			}
		}
	}
}
