using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Diagnostics;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// This class opens a console and writes diagnostic information to the trace during serialization. To use this serializer,
	/// register it with the serializer you'd like to examine, then run your code. The output shows what is being written to
	/// what parts of the output.
	/// </summary>
	public class SerializationDebugInfoToConsoleCustomSerializer : ICustomSerializer
	{
		/// <summary>
		/// Amount to move back from an array's offset to reach the start of its serialized data
		/// </summary>
		private const Int32 TIMESTAMP_COMPENSATION = 4;

		/// <summary>
		/// Entries sorted by offset and size
		/// </summary>
		private SortedDictionary<Int32, Entry> entries = new SortedDictionary<int, Entry>();

		/// <summary>
		/// Used to cache all information that we get through the OnSerializationRoot and OnSerializationLeaf functions, so that we
		/// can order the entries in a nice way in OnSerializationEnd
		/// </summary>
		private class Entry
		{
			/// <summary>
			/// The object being serialized, grabbed at the serialization step, we'll then get information from it during finalization
			/// </summary>
			public Object	reference;

			/// <summary>
			/// The offset that the entry was written at
			/// </summary>
			public Int32	offset;

			/// <summary>
			/// The size of the object reference
			/// </summary>
			public Int32	size;

			/// <summary>
			/// If this reference was a root reference
			/// </summary>
			public Boolean	root;
		}

		/// <summary>
		/// Registers for root and leaf notifications and opens a console so we can output debug info
		///</summary>
		protected internal override void OnInit()
		{
			RegisterForNotificationsAboutRootObjects();
			RegisterForNotificationsAboutLeafObjects();

			// Opens a console window when this serializer starts up.
			Win32.AllocConsole();
		}

		/// <summary>
		/// Clear structures
		/// </summary>
		protected internal override void OnSerializationBegin()
		{
			entries.Clear();
		}

		/// <summary>
		/// Cache the root reference in our internal table, for basic analysis later
		/// </summary>
		protected internal override void OnSerializationRoot( object reference, int offset )
		{
			Type type = reference.GetType();

			if ( type.IsArray )
			{
				Type elementType			=	type.GetElementType();
				int  size_of_element		=	SizeOf( elementType );
				int  array_length			=	( reference as Array ).Length;

				// The data start is moved back 4 bytes, the TIMESTAMP_COMPENSATION amount, and the
				// span is at least 1 byte even for an empty array.
				OutputString( "ARRAY: [{0}|{1},{2}]({3}) {4}", offset - TIMESTAMP_COMPENSATION, offset, offset + Math.Max( ( int )( size_of_element * ( UInt32 )array_length ), 1 ), array_length, elementType.ToString() );
				// The key is offset plus one, times 10000, plus a size term, so entries sort by
				// offset and larger entries come first; an entry at offset 0 of size 8 gets key
				// 10992. The same key added twice throws.
				entries.Add( ( offset + 1 ) * 10000 + ( /* the higher the less sortitude */ 1000 - size_of_element ), 
					new Entry() { reference = reference, offset = offset - TIMESTAMP_COMPENSATION, size = TIMESTAMP_COMPENSATION + Math.Max( ( int )( size_of_element * ( UInt32 )array_length ), 1 ), root = true } );
			}
			else
			{
				int size_of				=	SizeOf( type );

				OutputString( "ROOT: [{0},{1}] {2}", offset, offset + size_of, reference.ToString() );
				entries.Add( ( offset + 1 ) * 10000 + ( /* the higher the less sortitude */ 1000 - size_of ), 
					new Entry() { reference = reference, offset = offset, size = size_of, root = true } );
			}
		}

		/// <summary>
		/// Cache the leaf in our internal table, for basic analysis later
		/// </summary>
		protected internal override void OnSerializationLeaf( object reference, int offset )
		{
			Type type = reference.GetType();

			int	 size_of				=	SizeOf( type );

			OutputString( "LEAF: [{0},{1}] {2} of type {3}", offset, offset + size_of, reference.ToString(), type.ToString() );
			// Leaves get an extra 1000 in their key, so they sort after roots at the same offset.
			entries.Add( ( offset + 1 ) * 10000 + (/* the lower the more sortitude */ 1000 + ( 1000 - size_of )), 
				new Entry() { reference = reference, offset = offset, size = size_of, root = false } );
		}

		/// <summary>
		/// Output the cached values in pseudo-ascii-memoryview form
		/// </summary>
		protected internal override void OnSerializationEnd()
		{
			int bottom = 0;

			foreach( Entry entry in entries.Values )
			{
				if ( !entry.root )
				{
					// Only leaves are checked; a leaf that begins before the previous leaf ended
					// is reported as overlapping.
					if ( entry.offset < bottom )
					{
						OutputString( "overwriting at {0}!", entry.offset );
					}

					bottom = entry.offset + entry.size;
				}

				OutputString( "ENTRY({4}): [{0},{1}] {2} : {3}", entry.offset, entry.offset + entry.size, entry.reference.GetType().ToString(), entry.reference.ToString(), entry.root ? "root" : "leaf" );
			}

			OutputString( "\n------------------------------------------------------------------------\n" );
		}

		/// <summary>
		/// Output formatted mess
		/// </summary>
		private void OutputString( String format, params object[] args )
		{
			RENNOTIX.Tools.Trace.TraceSink.TraceInfo( "BinarySerializer", format, args );
		}
	}
}
