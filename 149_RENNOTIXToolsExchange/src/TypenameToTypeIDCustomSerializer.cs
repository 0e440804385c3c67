using System;
using System.Collections.Generic;
using System.Reflection;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange.CppTypes;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Custom serializer to handle serializing a TypeName into a TypeID object. This class produces a custom section in the binary
	/// serializer output that maps the TypeIDs used in the serialization to their type names, so that when the data is
	/// loaded the TypeIDs can be turned back into TypeNames
	/// </summary>
	public class TypenameToTypeIDCustomSerializer : ICustomSerializer
	{
		/// <summary>
		/// Represents all information recorded about a single type
		/// </summary>
		private class TypeInfo
		{
			public int id;
			public string name;
			public int size;
		}

		public TypenameToTypeIDCustomSerializer() : this( false )
		{
		}

		/// <summary>
		/// List used to store all "new" types, ie types that didn't exist in our data table before being serialized 
		/// during this session.
		/// </summary>
		private List<TypeInfo>						newTypesUsedDuringSession	=	new List<TypeInfo>();
		/// <summary>
		/// List used to store all offsets encountered so that we can patch them on the other side easily
		/// </summary>
		private List<int>							offsetsToReindex			=	new List<int>();
		/// <summary>
		/// Table of names -> data
		/// </summary>
		private Dictionary<string, TypeInfo>		nameToTypeInfo				=	new Dictionary<string, TypeInfo>();
		/// <summary>
		/// Table of ids -> data
		/// </summary>
		private Dictionary<int, TypeInfo>			idToTypeInfo				=	new Dictionary<int, TypeInfo>();
		/// <summary>
		/// Cache of typename to G2 typename
		/// </summary>
		private G2TypeNameCache						cache						=	new G2TypeNameCache();



		/// <summary>
		/// If this is true, the tables mapping names to ids and ids to names persist between sessions.
		/// Otherwise OnSerializationBegin() and OnDeserializationBegin() clear them, so each session
		/// writes and reads its own name, id pairs.
		/// </summary>
		private bool								persistentMode				=	true;

		/// <summary>
		/// If "persistent" is set to true, we maintain these relationships between sessions such that
		/// we don't have to rewrite overlapping tables.
		/// </summary>
		public TypenameToTypeIDCustomSerializer( bool persistent )
		{
			// When false, the name and id tables are cleared at the start of each session.
			persistentMode = persistent;
		}

		/// <summary>
		/// Initializes during the constructor, should be used for RegisterFor*() calls
		/// </summary>
		protected internal override void OnInit()
		{
			RegisterForTypeOverriding( typeof( TypeName ) );
			// This section carries the id and name table that readers need to resolve the IDs.
			RegisterForCustomSection( guid );
		}

		/// <summary>
		/// Called when serialization begins
		/// </summary>
		protected internal override void OnSerializationBegin()
		{
			// Clear out structures since we're going to serialize fresh
			offsetsToReindex.Clear();
			
			// In persistent mode the ids stay stable across sessions, so only newly used names are
			// written.
			if ( !persistentMode )
			{
				// clean out the structure here
				nameToTypeInfo.Clear();
			}

			// Only types added during this session are written, so sections from later sessions
			// don't repeat names.
			newTypesUsedDuringSession.Clear();
		}

		/// <summary>
		/// Called when deserialization begins
		/// </summary>
		protected internal override void OnDeserializationBegin()
		{
			if ( !persistentMode )
			{
				idToTypeInfo.Clear();
			}
		}
		
		/// <summary>
		/// Override the typename to the typeid type
		/// </summary>
		protected internal override Type CustomOverrideType( Type type )
		{
			return typeof( TypeID );
		}

		/// <summary>
		/// Called on inject of our class, we inject a TypeID (which points to this specific type in this file) and cache the write offset
		/// and write the typename into the stream, updating the offsetsToReindex stream
		/// </summary>
		protected internal override int CustomInject( object reference, int offset, FieldInfo fieldInfo )
		{
			// A reference that isn't a TypeName becomes null here and is written as void.
			string name						=	(string) ( reference as TypeName );
			
			// an empty typename is written as the 'void' TypeID; 'unknown' is not expected here
			if ( !String.IsNullOrEmpty( name ) )
			{
				G2Debug.Assert( name != "unknown" );

				// This lookup's result isn't used.
				Type type		=	TypeManager.Instance.GetTypeFromName( name );

				TypeInfo ti;

				if ( !nameToTypeInfo.TryGetValue( name, out ti ) )
				{
					int	size		=	-1;

					// Ids are handed out in insertion order: the first name gets 0, the next 2, skipping the void id.
					ti				=	new TypeInfo(){ id = NextTypeID(), name = name, size = size };
					nameToTypeInfo.Add( name, ti );

					newTypesUsedDuringSession.Add( ti );
				}

				// Every TypeID offset is recorded, including those for names already known.
				offsetsToReindex.Add( offset );
				return InjectAt( new TypeID( ti.id ), offset );
			}
			else
			{
				// This is the void id, the same as TypeID.VOID_TYPEID.
				return InjectAt( new TypeID( 1 ), offset );
			}
		}

		/// <summary>
		/// Called on extraction of the TypeID during deserialization: we look up the TypeName registered from the custom section
		/// in the idToTypeInfo table.
		/// </summary>
		protected internal override object CustomExtractFrom( Type type, int offset )
		{
			TypeID typeid		=	ExtractFrom<TypeID>( offset );
			// The id must be loaded from a custom section first; an id that isn't there, other than
			// the void id, makes this throw KeyNotFoundException.
			TypeInfo info;
			if ( !idToTypeInfo.TryGetValue( typeid.ID, out info ) && typeid.ID == VoidTypeID )
			{
				return new TypeName( String.Empty );
			}
			return new TypeName( idToTypeInfo[ typeid.ID ].name );
		}

		/// <summary>
		/// The id written for an empty type name.
		/// </summary>
		private const int VoidTypeID = 1;

		/// <summary>
		/// Returns the next id in insertion order, skipping the void id.
		/// </summary>
		private int NextTypeID()
		{
			int id = nameToTypeInfo.Count;
			return id < VoidTypeID ? id : id + 1;
		}

		/// <summary>
		/// Called when we're serializing a root object
		/// </summary>
		protected internal override void OnSerializationRoot( object reference, int offset )
		{
			Type type	=	OverrideType( reference.GetType() );
			
			// arrays are registered with their element type
			if ( type.IsArray )
			{
				// A root array registers its element type, so a Foo[] root records Foo.
				type = type.GetElementType();
			}

			string typename	=	cache.GetG2TypeName( type );

			// only root types that have a G2 type name and aren't known yet get registered
			if ( typename != null &&
				!nameToTypeInfo.ContainsKey( typename ) )
			{
				// Unlike names added during injection, whose size is -1, root types record their
				// real size.
				int size_of		=	type != null ? SizeOf( type ) : UNDETERMINED;

				TypeInfo ti		=	new TypeInfo(){ id = NextTypeID(), name = typename, size = size_of };
				nameToTypeInfo.Add( typename, ti );
				
				newTypesUsedDuringSession.Add( ti );
			}
		}

		/// <summary>
		/// When this is called, we inject our data, which represents the section associated with our typename serializer,
		/// which contains all information we discovered about the TypeID / TypeName relationships in this file.
		/// </summary>
		protected internal override void OnWriteCustomSection()
		{
			// Nothing is written when the session used no type names.
			if ( offsetsToReindex.Count == 0 && newTypesUsedDuringSession.Count == 0 )
			{
				return;
			}

			// reindexing is first
			Inject( offsetsToReindex.Count );

			foreach( int offset in offsetsToReindex )
			{
				Inject( offset );
			}

			// id, name table is second
			Inject( newTypesUsedDuringSession.Count );

			foreach( TypeInfo entry in newTypesUsedDuringSession )
			{
				Inject( entry.id );
				Inject( entry.size );
				Inject( entry.name );
			}
		}

		/// <summary>
		/// Called on _beginning_ of the reading the custom data. We import the section here, which represents
		/// all of the associations between typenames and typeids at the time of the writing of this file.
		/// </summary>
		protected internal override void OnReadCustomSection( int length )
		{
			int ptr				=	0;

			// reindexing is first
			int count			=	this.ExtractSequential<int>( ref ptr );

			for( int i = 0; i < count; ++i )
			{
				// Each offset is read only to move past it; it isn't stored.
				int offset		=	this.ExtractSequential<int>( ref ptr );
			}

			// id, name table is second
			int count_names		=	this.ExtractSequential<int>( ref ptr );

			for( int i = 0; i < count_names; ++i )
			{
				int id		=	this.ExtractSequential<int>( ref ptr );
				int size	=	this.ExtractSequential<int>( ref ptr );
				string name	=	this.ExtractSequential<string>( ref ptr );

				// The first entry for an id wins, so earlier mappings are kept.
				if ( !idToTypeInfo.ContainsKey( id ) )
				{
					TypeInfo typeInfo				=	new TypeInfo();
					typeInfo.id						=	id;
					typeInfo.size					=	size;
					typeInfo.name					=	name;


					idToTypeInfo.Add( id, typeInfo );
				}
			}
		}
		/// <summary>
		/// GUID custom data to register with
		/// </summary>
		public const int	guid		=	0x3989bf9f;
	}
}
