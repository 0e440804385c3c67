/*
 * Picks a reading context type from a resource's file extension. A static table maps "entity",
 * "template" and "unsaved" to scene contexts, "include" to include contexts and "brick" to brick
 * contexts. Each context is built around the behavior passed in, or a fresh default behavior when
 * none is given.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
	/// <summary>
	/// Factory for ReadingContext instances.
	/// </summary>
	public static class ReadingContextFactory
	{
		#region Consts

		private const string SCENE_FILE_EXTENSION = "entity";
		private const string INCLUDE_FILE_EXTENSION = "include";
		private const string TEMPLATE_FILE_EXTENSION = "template";
        private const string UNSAVED_RECOVER_FILE_EXTENSION = "unsaved";
		private const string BRICK_FILE_EXTENSION = "brick";

		#endregion

		#region Static variables

		/// <summary>
		/// Keys carry no leading dot and use the default case-sensitive string comparer, so
		/// ".entity" or "Entity" does not match.
		/// </summary>
		private static readonly Dictionary<string, Func<ReadingContextBehavior, ReadingContext>> READINGCONTEXT_FACTORIES = 
			new Dictionary<string, Func<ReadingContextBehavior, ReadingContext>>()
			{
				{ SCENE_FILE_EXTENSION, CreateSceneReadingContext },
				{ INCLUDE_FILE_EXTENSION, CreateIncludeReadingContext},
                { TEMPLATE_FILE_EXTENSION, CreateSceneReadingContext},
                { UNSAVED_RECOVER_FILE_EXTENSION , CreateSceneReadingContext},
				{ BRICK_FILE_EXTENSION, CreateBrickReadingContext}
			};
		#endregion


		public static SceneReadingContext CreateSceneReadingContext(ReadingContextBehavior behavior)
		{
			return new SceneReadingContext(behavior);
		}

		public static IncludeReadingContext CreateIncludeReadingContext(ReadingContextBehavior behavior)
		{
			return new IncludeReadingContext(behavior);
		}

		public static BrickReadingContext CreateBrickReadingContext(ReadingContextBehavior behavior)
		{
			return new BrickReadingContext(behavior);
		}

		public static ReadingContext CreateReadingContextFromExtension(string s, ReadingContextBehavior behavior = null)
		{
			var context = behavior != null ? behavior : new ReadingContextBehavior();
			// An extension missing from the table makes the indexer throw KeyNotFoundException; no
			// fallback context is created.
			return READINGCONTEXT_FACTORIES[s](context);
		}
	}
}
