/*
 * Top-level brick that never builds dummy scene data: CreateSceneDataFromRoot returns false with a
 * null context.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class SceneFile : BrickFile
	{
		internal SceneFile( ResourceID resourceID )
			: base( resourceID )
		{ }

		public override bool CreateSceneDataFromRoot( ReadingContext readingContext, out SceneReadingContext dummyReadingContext )
		{
			dummyReadingContext = null;
			return false;
		}

		internal override void PostLoad( ReadingContext context, IDictionary<ResourceID, EntityFile> allLoadedFilesMap )
		{
			base.PostLoad( context, allLoadedFilesMap );
			// After the brick post-load, an unsaved recovery file swaps the context's file for a
			// new unsaved file.
			if ( ResourceID.Extension == UNSAVED_RECOVER_FILE_EXTENSION )
				context.SetEntityFile( EntityFile.CreateNewUnsavedFile() );
		}
	}
}
