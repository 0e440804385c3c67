/*
 * Describes a serialized array by two rebased positions, start and end. The constructor and Set
 * put them at offset and at offset plus totalLength. GetOffset returns the start truncated to 32
 * bits.
 */
using System;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: TArrayRef< >
	/// </summary>
	[Serializable()]
	public class TArrayRef : TArrayBase
	{
		[BinarySerializer.NeedRebase()]
		public Int64 m_pStart;

		[BinarySerializer.NeedRebase()]
		public Int64	m_pEnd;
		
		/// <summary>
		/// The defaults -1 and 0 make both positions -1.
		/// </summary>
		public TArrayRef()
			: this( -1, 0 )
		{
		}

		public TArrayRef( int offset, int totalLength )
		{
			m_pStart	=	offset;

			m_pEnd		=	m_pStart + totalLength;
		}

		public override void Set(int offset, int totalLength)
		{
			m_pStart	=	offset;

			m_pEnd		=	m_pStart + totalLength;
		}

		public override Int32 GetOffset()
		{
			return (Int32)m_pStart;
		}
	}
}
