/*
 * Extension helpers that reach the EntityFile stored in a reading context's
 * EditorReadingContextBehavior and apply operations across a context and all its nested contexts.
 * GetBehavior casts, so a context built with any other behavior throws InvalidCastException.
 * PostLoad runs every file's PostLoad over all contexts before a brick context resolves parents in
 * all files. The dispose guard disposes every file of all contexts when a using block ends.
 */
using RENNOTIX.Tools.EntityModel.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public static class ReadingContextExtensions
	{
		#region Public Methods

		public static EntityFile GetEntityFile( this ReadingContext readingContext )
		{
			return readingContext.GetBehavior().EntityFile;
		}

		public static void SetEntityFile( this ReadingContext readingContext, EntityFile entityFile )
		{
			readingContext.GetBehavior().EntityFile = entityFile;
		}

		public static BrickFile GetBrickFile( this ReadingContext readingContext )
		{
			// Null when the file is not a BrickFile.
			return readingContext.GetBehavior().EntityFile as BrickFile;
		}

		public static IEnumerable<Entity> BrickRootEntities( this SceneReadingContext thisReadingContext )
		{
			return thisReadingContext.LoadedBricks.SelectMany( b => b.GetEntityFile().RootEntities );
		}

		public static IEnumerable<EntityFile> AllEntityFiles( this ReadingContext readingContext )
		{
			return readingContext.AllReadingContexts.Select( rc => rc.GetEntityFile() );
		}

		public static IEnumerable<BrickFile> AllBrickFiles( this BrickReadingContext brickReadingContext )
		{
			return brickReadingContext.AllBricks.Select( b => b.GetBrickFile() );
		}

		public static void AddRootEntities( this ReadingContext readingContext )
		{
			readingContext.GetEntityFile().AddRootEntities( Entity.GetProxy( readingContext.TopLevelEntities ) );
		}

		public static void PostLoad( this ReadingContext thisReadingContext, IDictionary<ResourceID, EntityFile> allLoadedFilesMap )
		{
			// Files are post-loaded from the shared map first. Parent resolution runs only
			// afterwards, and only for brick contexts.
			foreach ( ReadingContext readingContext in thisReadingContext.AllReadingContexts )
				readingContext.GetEntityFile().PostLoad( readingContext, allLoadedFilesMap );

			BrickReadingContext brickContext = thisReadingContext as BrickReadingContext;
			if ( brickContext != null )
				brickContext.ResolveParentsInAllFiles();
		}

		public static void DisposeEntityFiles( this ReadingContext thisReadingContext )
		{
			foreach ( EntityFile entityFile in thisReadingContext.AllEntityFiles() )
				entityFile.Dispose();
		}

		/// <summary>
		/// Wrap a load in using so all files are disposed whenever the block ends, normally or by
		/// an exception.
		/// </summary>
		public class DisposeEntityFilesGuard : IDisposable
		{
			private readonly ReadingContext readingContext;

			public DisposeEntityFilesGuard( ReadingContext readingContext )
			{
				this.readingContext = readingContext;
			}

			public void Dispose()
			{
				readingContext.DisposeEntityFiles();
			}
		}

		public static DisposeEntityFilesGuard CreateDisposeGuard( this ReadingContext thisReadingContext )
		{
			return new DisposeEntityFilesGuard( thisReadingContext );
		}

		#endregion

		#region Helpers

		private static EditorReadingContextBehavior GetBehavior( this ReadingContext readingContext )
		{
			return ( EditorReadingContextBehavior )readingContext.Behavior;
		}

		#endregion
	}
}
