using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
	/// <summary>
	/// Serializes entity model file(s) from disk.
	/// </summary>
	public static class EntityModelSerialization
	{
		/// <summary>
		/// Loads a resource into a reading context. Does not recurse.
		/// </summary>
		/// <param name="context">Will be initialized with resource resource's content</param>
		/// <exception cref="SerializationException">If resource could not be loaded</exception>
		internal static void ReadResource(ResourceID resource, ReadingContext context)
		{
			// The behavior may map the logical ID to another physical file; only that mapped ID is
			// opened, while context.Resource below keeps the logical ID.
			var physicalResource = context.PhysicalResource(resource);
			using (var stream = Singleton<ResourceDatabase>.Instance.LoadResource(physicalResource, 100))
			{
				// A missing resource comes back as null rather than an exception, so it is turned
				// into a SerializationException here.
				if (stream == null)
				{
					var error = string.Format("Failed to load resource '{0}'", physicalResource);
					throw new SerializationException(error);
				}
				// Set before reading because the XML reader is built from context.Resource.
				context.Resource = resource;
				ReadFromStream(stream, context);
			}
		}

		/// <summary>
		/// Reads entity data from a stream into the context.
		/// </summary>
		public static void ReadFromStream(Stream stream, ReadingContext context)
		{
			try
			{
				var reader = new EntityDataXMLReader(stream, context.Resource);
				context.Read(reader);
			}
			catch (XmlException ex)
			{
				// Malformed XML is rewrapped so callers only need to catch SerializationException.
				throw new SerializationException("Invalid entity data", ex);
			}
		}

		/// <summary>
		/// Reads brick references and deserializes their data into context.
		/// </summary>
		public static void Read(ResourceID sceneResource, BrickReadingContext providedContext)
		{
			// No bricks count as already loaded, so every referenced brick is read.
			Read(sceneResource, providedContext, new ResourceID[0], loadReferencedBricks: true);
		}

		/// <summary>
		/// Reads brick references and deserializes their data into context.
		/// </summary>
		/// <param name="alreadyLoadedBricks">Brick resources that the caller doesn't need to be reloaded.</param>
		/// <param name="loadReferencedBricks">Whether or bricks referenced by the entity file should be loaded.</param>
		public static void Read(ResourceID sceneResource, ReadingContext providedContext,
		                        IEnumerable<ResourceID> alreadyLoadedBricks,
		                        bool loadReferencedBricks)
		{
			using (Progress.Start("Reading scene and include files...", 0, 1))
			{
				ReadWithIncludes(sceneResource, providedContext);
			}

			// Only brick-capable contexts (brick and scene) carry brick references; an include
			// context skips brick loading even when asked.
			var brickReadingContext = providedContext as BrickReadingContext;
			if (loadReferencedBricks && brickReadingContext != null)
			{
				using (Progress.Start("Reading brick files...", 0, 1))
				{
					DeserializeBrickFiles(brickReadingContext, alreadyLoadedBricks);
				}
			}
		}

		/// <summary>
		/// Reads the resouces include files.
		/// </summary>
		public static void ReadWithIncludes(ResourceID sceneResource, ReadingContext providedContext)
		{
			ReadResource(sceneResource, providedContext);
			DeserializeIncludeFilesRecursive(providedContext);
		}

		/// <summary>
		/// Reads the resource, but does not (recursively) read include files.
		/// </summary>
		public static void ReadWithoutIncludes(ResourceID sceneResource, ReadingContext providedContext)
		{
			ReadResource(sceneResource, providedContext);
		}

		/// <summary>
		/// Read the resource, its include files, and all brick files referenced from the resource (does not read brick-bricks).
		/// </summary>
		public static void ReadWithImmediateBrickReferences(ResourceID mainResource,
		                                                    BrickReadingContext providedContext)
		{
			ReadWithIncludes(mainResource, providedContext);

			// Read referenced bricks.
			foreach (var referencedBrick in providedContext.BrickReferences)
			{
				providedContext.ReadBrick(referencedBrick);
			}
		}

		/// <summary>
		/// Reads a scene entity hierarchy from resource.
		/// </summary>
		public static EntitySceneData DeserializeScene(ResourceID sceneResource)
		{
			return DeserializeScene(sceneResource, null);
		}

		/// <summary>
		/// Reads a scene entity hierarchy from resource.
		/// </summary>
		public static EntitySceneData DeserializeScene(ResourceID sceneResource, ISet<ResourceID> resourceDependencies)
		{
			var sceneContext = new SceneReadingContext();
			// Reads the scene, its includes and every brick, recursively.
			Read(sceneResource, sceneContext);
			sceneContext.ResolveParentsInAllFiles();

			var sceneRoot = sceneContext.SceneRoot;
			// Entities whose parent could not be resolved in any file are attached directly under
			// the scene root so nothing is lost.
			sceneRoot.AddChildren(sceneContext.AllUnresolvedEntities);

			if (resourceDependencies != null)
			{
				resourceDependencies.AddRange(sceneContext.AllSubResources);
			}

			// Apply brick overrides to the scene.
			foreach (BrickReadingContext brickContext in sceneContext.AllBricks)
			{
				// Deletes come before property overrides for each brick.
				brickContext.ApplyOverrideDeletes(sceneRoot);
				brickContext.ApplyPropertyOverrides(sceneRoot);
			}

			return sceneContext.SceneRoot;
		}

		/// <summary>
		/// Deserializes include files referenced in include references.
		/// </summary>
		private static void DeserializeIncludeFilesRecursive(ReadingContext parentContext)
		{
			DeserializeIncludeFilesRecursive(parentContext, new HashSet<ResourceID> { parentContext.Resource });
		}

		/// <summary>
		/// Deserializes include files, tracking the chain of include files currently being read.
		/// </summary>
		private static void DeserializeIncludeFilesRecursive(ReadingContext parentContext, HashSet<ResourceID> includeChain)
		{
			foreach (var includeReference in parentContext.IncludeReferences)
			{
				if (!includeChain.Add(includeReference.includeResource))
				{
					string cycleError = string.Format("Include file '{0}' includes itself through '{1}'.",
					                                  includeReference.includeResource, parentContext.Resource);
					throw new SerializationException(cycleError);
				}
				// Read include file and recurse.
				var includeContext = parentContext.ReadInclude(includeReference.includeResource);
				// An empty ID means the include may be inserted anywhere; otherwise it must name
				// the root of the including resource.
				var insertedIntoResource = includeContext.InsertedIntoReference;

				if ((!insertedIntoResource.IsEmpty) && (insertedIntoResource != parentContext.Resource.Root))
				{
					string error = string.Format("Include file '{0}' can only be inserted into '{1}'. It was attempted inserted into '{2}'.",
					                             includeReference.includeResource, insertedIntoResource, parentContext.Resource);
					throw new SerializationException(error);
				}

				// Reparent entities from include file into this context.
				var parentEntity = parentContext.FindEntity(includeReference.parentEntityID);
				parentEntity.AddChild(includeContext.IncludeRoot);
				// The include root now has a parent, so it must leave the unresolved list or it
				// would also be attached under the scene root.
				includeContext.UnresolvedEntities.Remove(includeContext.IncludeRoot);

				// Depth-first: nested includes attach under entities of this include file, and
				// a file that includes itself, directly or through other includes, is rejected.
				DeserializeIncludeFilesRecursive(includeContext, includeChain);
				includeChain.Remove(includeReference.includeResource);
			}
		}

		/// <summary>
		/// Deserializes brick references, keeping track of what types have been loaded.
		/// </summary>
		/// <param name="alreadyLoadedBricks">Bricks that the caller has already loaded and don't need to be loaded again.</param>
		private static void DeserializeBrickFiles(BrickReadingContext parentContext, IEnumerable<ResourceID> alreadyLoadedBricks)
		{
			// Copied so the caller's sequence is left untouched while this set grows.
			var loadedBricks = new HashSet<ResourceID>(alreadyLoadedBricks);
			var remainingBricks = new HashSet<ResourceID>(parentContext.BrickReferences);
			while(!remainingBricks.IsEmpty())
			{
				var brickResource = remainingBricks.First();
				// Removes just this one entry; a set holds no duplicates.
				remainingBricks.RemoveWhere(b => b == brickResource);
				// Each brick is read at most once, so bricks that reference each other do not loop
				// forever.
				if (!loadedBricks.Contains(brickResource))
				{
					var ctx = parentContext.ReadBrick(brickResource);
					loadedBricks.Add(brickResource);

					// Add the referenced bricks from the new context back to the parent context for recursion.
					foreach (var childBrickRef in ctx.BrickReferences)
					{
						// Brick-to-brick references must point to files with the "brick"
						// extension; any other reference aborts the whole load.
						if (childBrickRef.Extension != "brick")
						{
							var err = string.Format("Brick {0} contains a brick reference to a non-brick file: {1}",
							                        brickResource, childBrickRef);
							throw new FileLoadException(err, parentContext.Resource.ToString());
						}
						// Queued even if already loaded; the check above skips it when it is taken
						// out.
						remainingBricks.Add(childBrickRef);
					}
				}
			}
		}
	}
}
