/*
 * Entity file holding at most one root entity and remembering which file that root is inserted
 * into. PostLoad reads the link as a resource ID and resolves it against the already loaded files,
 * and SaveInternal writes the ID back. While a root is attached, its IsStickyIncludeRoot changes
 * are watched. A sticky root clears the link; otherwise the link follows the storage manager of
 * the root's parent, and each real change marks the file modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.Base;
using System.ComponentModel;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class IncludeFile : EntityDataFileCommon
	{
		private EntityFile insertedInto;
		private ResourceID insertedIntoResourceID;

		internal IncludeFile( ResourceID resourceID )
			: base( resourceID )
		{ }

		public Entity RootEntity
		{
			// Null when there are no roots; throws if more than one is present.
			get { return RootEntities.SingleOrDefault(); }
		}

		internal override void PostLoad( ReadingContext context, IDictionary<ResourceID, EntityFile> alreadyLoadedFiles )
		{
			base.PostLoad( context, alreadyLoadedFiles );
			// The cast requires an IncludeReadingContext. If the target is not loaded,
			// insertedInto stays null but the ID is kept, so saving still writes it.
			this.insertedIntoResourceID = ( ( IncludeReadingContext )context ).InsertedIntoReference;
			if ( this.insertedIntoResourceID != null &&
				!this.insertedIntoResourceID.IsEmpty &&
				alreadyLoadedFiles.ContainsKey( this.insertedIntoResourceID ) )
			{
				this.insertedInto = alreadyLoadedFiles[this.insertedIntoResourceID];
			}
		}

		public override bool CreateSceneDataFromRoot( ReadingContext readingContext, out SceneReadingContext dummyReadingContext )
		{
			dummyReadingContext = CreateDummyReadingContext( readingContext );
			return true;
		}

		public EntityFile InsertedInto
		{
			get { return insertedInto; }
			internal set
			{
				insertedInto = value;
				// Keeps the saved ID in step; null becomes ResourceID.Empty.
				insertedIntoResourceID = insertedInto != null ? insertedInto.ResourceID : ResourceID.Empty;
				RaisePropertyChanged( "InsertedInto" );
			}
		}

		public override void AddRootEntities( IEnumerable<Entity> rootEntities )
		{
			AddRootEntity( rootEntities.Single() );
		}

		public override void AddRootEntity( Entity rootEntity )
		{
			// Re-adding the same root returns early so the handler is not subscribed twice. A
			// previous root is unsubscribed before the new one is added.
			if ( RootEntity == rootEntity )
				return;
			if ( RootEntity != null )
				RootEntity.PropertyChanged -= RootEntity_PropertyChanged;
			base.AddRootEntity( rootEntity );
			G2Debug.Assert( !( RootEntity is Scene ), string.Format( "Root entity for include file '{0}' is unexpectedly a scene entity.", ResourceID ) );
			if ( RootEntity != null )
				RootEntity.PropertyChanged += RootEntity_PropertyChanged;
		}

		internal override void DetachAllRootEntities()
		{
			if ( RootEntity != null )
				RootEntity.PropertyChanged -= RootEntity_PropertyChanged;
			base.DetachAllRootEntities();
		}

		protected override EntityDataXMLWriter SaveInternal()
		{
			EntityDataXMLWriter writer = base.SaveInternal();
			writer.WriteInsertedIntoReference( this.insertedIntoResourceID );
			return writer;
		}

		private void RootEntity_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if ( e.PropertyName == "IsStickyIncludeRoot" )
				UpdateInsertedInto();
		}

		private void UpdateInsertedInto()
		{
			if ( RootEntity.IsStickyIncludeRoot )
			{
				if ( InsertedInto != null )
				{
					InsertedInto = null;
					SetModified( true );
				}
			}
			else if ( RootEntity.Parent != null )
			{
				// Reached only for a non-sticky root with a parent. A parentless root leaves the
				// link as it is.
				EntityFile insertedInto = RootEntity.Parent.StorageManager;
				if ( insertedInto != InsertedInto )
				{
					InsertedInto = insertedInto;
					SetModified( true );
				}
			}
		}
	}
}
