/*
 * Saves and restores every selection set held by a shared SelectionSetManager as a sequence of
 * SelectionSet elements. The manager is a static, so it must be assigned before ReadXml or
 * WriteXml runs, and all instances use the same one. WriteXml emits one element per valid,
 * serializable set with its type name, name and three flags, then lets the set write its own
 * content. ReadXml reverses this: it creates each set by type through reflection, restores the
 * flags, lets the set read its content and adds it to the manager. Reading walks the XML through
 * XmlDeserializationHelper, which throws FormatException on unexpected nodes.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.SelectionSetServices
{
	[System.Serializable]
	public class SelectionSetsSerializer: IXmlSerializable
	{
		internal static SelectionSetManager SelectionSetManager
		{
			get { return selectionSetManager; }
			set { selectionSetManager = value; }
		}
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		public void ReadXml( XmlReader reader )
		{
			G2Debug.Assert( selectionSetManager != null );
			
			XmlDeserializationHelper reader_helper = new XmlDeserializationHelper( reader );
			
			// Consumes the wrapper element; an empty one (<X/>) has no children or end tag, so the
			// method steps past it and returns.
			reader_helper.ReadStartElement();
			
			if( reader.IsEmptyElement )
			{
				reader_helper.Read();
				return;
			}
			
			reader_helper.Read();
			
			while( reader_helper.IsAtStartElement( "SelectionSet" ) )
			{
				reader_helper.ReadStartElement( "SelectionSet" );
				string type_string = reader_helper.GetAttribute( "Type" );
				System.Type type = System.Type.GetType( type_string );
				G2Debug.Assert( type != null );
				if( type != null && !typeof( ISelectionSet ).IsAssignableFrom( type ) )
				{
					throw new System.FormatException( "Invalid Xml Data" );
				}
				ISelectionSet selection_set = (ISelectionSet)ReflectionUtils.CreateInstance( type );
				
				string name = reader_helper.GetAttribute( "Name" );
				// An empty name matches what WriteXml writes for sets that cannot be renamed, so
				// those keep whatever name the new instance already has.
				if( name != "" )
				{
					selection_set.Name = name;
				}
				selection_set.IsHidden = reader_helper.GetAttributeAsBool( "IsHidden" );
				selection_set.IsFrozen = reader_helper.GetAttributeAsBool( "IsFrozen" );
				selection_set.IsCollapsed = reader_helper.GetAttributeAsBool( "IsCollapsed" );
				
				// Steps onto the first content node, so DeserializeContent starts inside the
				// element. Continue afterwards treats the reader's current position as pending
				// without moving, so the set's content reader is expected to stop on the
				// SelectionSet end tag.
				reader_helper.Read();
				selection_set.DeserializeContent( selectionSetManager, reader );
				
				selectionSetManager.AddSelectionSet( selection_set );
				
				reader_helper.Continue();
				reader_helper.ReadEndElement( "SelectionSet" );
				reader_helper.Read();
			}
			
			reader_helper.ReadEndElement();
			reader_helper.Read();
		}
		
		public void WriteXml( XmlWriter writer )
		{
			G2Debug.Assert( selectionSetManager != null );
			for( int i = 0; i < selectionSetManager.Count; ++i )
			{
				ISelectionSet selection_set = selectionSetManager[ i ];
				
				if( !selection_set.IsValid || !selection_set.ShouldSerialize )
				{
					// Skip invalid or non-serializable selection sets
					continue;
				}
				
				writer.WriteStartElement( "SelectionSet" );
				
				writer.WriteAttributeString( "Type",       selection_set.GetType().FullName );
				writer.WriteAttributeString( "Name",       selection_set.CanRename ? selection_set.Name : "" );
				writer.WriteAttributeString( "IsHidden",   selection_set.IsHidden.ToString() );
				writer.WriteAttributeString( "IsFrozen",   selection_set.IsFrozen.ToString() );
				writer.WriteAttributeString( "IsCollapsed",selection_set.IsCollapsed.ToString() );
				
				selection_set.SerializeContent( selectionSetManager, writer );
				
				writer.WriteEndElement();
			}
		}
		
		private static SelectionSetManager selectionSetManager;
	}
}
