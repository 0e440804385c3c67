/*
 * Wraps an XmlReader so element-by-element parsing can be written as a sequence of checked steps.
 * The afterRead flag records whether the reader already sits on the node to be consumed next. Read
 * and the ReadStart, ReadEnd and ReadString methods advance the reader only when that flag is
 * false, and the consuming methods clear it so the next call moves on. Any structural mismatch
 * throws FormatException.
 */
using System;
using System.Xml;

namespace RENNOTIX.Editor.SelectionSetServices
{
	/// <summary>
	/// Tiny sanity-check helper class to deal with .NET's stupid Xml reader/writer.
	/// </summary>
	public class XmlDeserializationHelper
	{
		public XmlDeserializationHelper( XmlReader reader )
		{
			this.reader = reader;
		}
		
		public XmlReader Reader { get { return reader; } }
		
		/// <summary>
		/// Advances only if the current node has been consumed, then marks the new node as pending,
		/// so calling it twice in a row does not skip a node. Returns false once the reader hits
		/// end of file.
		/// </summary>
		public bool Read()
		{
			if( !afterRead )
			{
				reader.Read();
				afterRead = true;
			}
			return !reader.EOF;
		}
		
		/// <summary>
		/// Marks the current position as pending without moving, for when outside code has advanced
		/// the raw reader itself.
		/// </summary>
		public void Continue()
		{
			afterRead = true;
		}

		public string ReadStartElement()
		{
			if( !afterRead )
			{
				reader.Read();
			}
			
			Check( reader.NodeType == XmlNodeType.Element );
			afterRead = false;
			return reader.LocalName;
		}

		public void ReadStartElement( string localName )
		{
			Check( localName == ReadStartElement() );
		}
		
		public bool IsAtStartElement( string localName )
		{
			return reader.NodeType == XmlNodeType.Element && reader.LocalName == localName;
		}
		
		public string GetAttribute( string name )
		{
			return reader.GetAttribute( name );
		}
		
		/// <summary>
		/// A missing attribute reaches Parse as null, which throws ArgumentNullException rather
		/// than FormatException.
		/// </summary>
		public int GetAttributeAsInt( string name )
		{
			return int.Parse( reader.GetAttribute( name ) );
		}
		
		public bool GetAttributeAsBool( string name )
		{
			return bool.Parse( reader.GetAttribute( name ) );
		}
		
		public float GetAttributeAsFloat( string name )
		{
			return float.Parse( reader.GetAttribute( name ) );
		}
		
		public double GetAttributeAsDouble( string name )
		{
			return double.Parse( reader.GetAttribute( name ) );
		}
		
		public DateTime GetAttributeAsDateTime( string name )
		{
			return DateTime.Parse( reader.GetAttribute( name ) );
		}
		
		public uint GetAttributeAsUInt( string name )
		{
			return uint.Parse( reader.GetAttribute( name ) );
		}
		
		public void CheckAttribute( string name, object value )
		{
			Check( reader.GetAttribute( name ) == value.ToString() );
		}
		
		public string ReadString()
		{
			if( !afterRead )
			{
				reader.Read();
			}
			afterRead = false;
			Check( reader.NodeType == XmlNodeType.Text );
			return reader.Value;
		}
		
		public void ReadEndElement()
		{
			ReadEndElement( null );
		}

		public void ReadEndElement( string name )
		{
			if( !afterRead )
			{
				reader.Read();
			}
			afterRead = false;
			Check( reader.NodeType == XmlNodeType.EndElement );
			if( name != null )
			{
				Check( name == reader.LocalName );
			}
		}
		
		public bool IsAtEndElement( string localName )
		{
			return reader.NodeType == XmlNodeType.EndElement && (string.IsNullOrEmpty( localName ) || localName == reader.LocalName);
		}
		
		private void Check( bool condition )
		{
			if( !condition )
			{
				throw new FormatException( "Invalid Xml Data" );
			}
		}

		private readonly XmlReader reader;
		private bool afterRead = true;
	}
}
