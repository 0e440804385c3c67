/*
 * Describes a serialized array by three positions that are rebased when written: start, end and
 * last. Both constructors and Set store the start offset and put end and last at start plus
 * totalLength, so they leave end and last equal. GetOffset returns the start truncated to 32 bits.
 */
using System;

namespace RENNOTIX.Tools.Exchange.CppTypes
{
	/// <summary>
	/// object representing the serialized C++ type: TArray< >
	/// </summary>
	[Serializable()]
	public class TArray : TArrayBase
	{
		[BinarySerializer.NeedRebase()]
		public Int64 m_pStart;

		[BinarySerializer.NeedRebase()]
		public Int64 m_pEnd;

		[BinarySerializer.NeedRebase()]
		public Int64 m_pLast;
		
		/// <summary>
		/// The defaults -1 and 0 make all three positions -1.
		/// </summary>
		public TArray()
			: this(-1, 0)
		{
		}

		public TArray( int offset, int totalLength)
		{
			m_pStart	=	offset;

			m_pEnd		=	m_pStart + totalLength;
			
			m_pLast		=	m_pEnd;
		}

		public override void Set(int offset, int totalLength)
		{
			m_pStart	=	offset;

			m_pEnd		=	m_pStart + totalLength;
			
			m_pLast		=	m_pEnd;
		}

		public override Int32 GetOffset()
		{
			return ( Int32 )m_pStart;
		}
	}
}
