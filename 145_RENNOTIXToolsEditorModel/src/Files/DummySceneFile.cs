using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel.Serialization;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class DummySceneFile : BrickFile
	{
		public DummySceneFile()
			: base( new ResourceID() )
		{
			IsReadOnly = true;
		}

		public override string Name
		{
			get { return "Scene (dummy)"; }
		}

		public override bool Exists
		{
			get { return false; }
			set { throw new InvalidOperationException(); }
		}

		public override bool CreateSceneDataFromRoot( ReadingContext readingContext, out SceneReadingContext dummyReadingContext )
		{
			throw new InvalidOperationException();
		}

		internal override void PostLoad( ReadingContext context, IDictionary<ResourceID, EntityFile> allLoadedFilesMap )
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Clearing the flag is allowed and returns false. Marking it modified throws, so any
		/// BrickFile edit that calls SetModified(true) fails on this instance.
		/// </summary>
		public override bool SetModified( bool modified )
		{
			if ( modified )
				throw new InvalidOperationException( "Cannot modify DummySceneFile." );
			return false;
		}
	}
}
