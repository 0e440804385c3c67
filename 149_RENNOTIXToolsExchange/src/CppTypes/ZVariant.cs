/*
 * Pairs a type name with the rebased position of a value's data. Data returns that position
 * truncated to 32 bits.
 */
using System;
using System.Diagnostics;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: ZVariant
	/// </summary>
	[Serializable()]
	[DebuggerDisplay( "ZVariant of type {m_TypeID}")]
	public class ZVariant
	{
		public RENNOTIX.Tools.G2Utility.TypeName m_TypeID;

		[BinarySerializer.NeedRebase()]
		public Int64	m_pData;
		
		public ZVariant( string typename, int offset )
		{
			m_TypeID	=	new RENNOTIX.Tools.G2Utility.TypeName( typename );

			// An offset of -1 is used when there is no value, as for a null object.
			m_pData		=	offset;
		}

		public Int32 Data
		{
			get
			{
				return (Int32)m_pData;
			}
		}
	}
}
