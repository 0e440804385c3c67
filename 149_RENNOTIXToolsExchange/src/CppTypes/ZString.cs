/*
 * Stores a string's character count and the rebased position of its characters. The constructor
 * ORs the VOLATILE_STRING bit into the count, and Length masks that bit off again.
 */
using System;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: ZString
	/// </summary>
	[Serializable()]
	public class ZString
	{
		private const int VOLATILE_STRING = 0x40000000;
		private Int64 m_length;
		[BinarySerializer.NeedRebase()]
		public Int64 m_chars;
		
		public ZString( int length, int offset )
		{
			// A length of 3 is stored as 0x40000003 and is read back by Length as 3.
			m_length	=	VOLATILE_STRING | length;

			m_chars		=	offset;
		}

		public Int32 Length
		{
			get
			{
				return	( Int32 )(	m_length	&	~VOLATILE_STRING );
			}
		}

		public Int32 Chars
		{
			get
			{
				return ( Int32 )m_chars;
			}
		}
	}
}
