using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.Editor.Model {
	public static class GlobalReferenceUtilities {
		private const string UNKNOWN_ENTITY_STRING = "[Not in Scene]";

		/// <summary>
		/// Returns the path of an entity relative to its scene.
		/// ex: "Prop/Prop_01"
		/// </summary>
		public static string GetEntityPathInContext(Entity entity, Scene scene) {
			if (entity == null)
				return UNKNOWN_ENTITY_STRING;

			// Direct children of the scene's context entity are shown by bare name. Everything
			// else gets the absolute path.
			if (entity.Parent == scene.ContextEntity)
				return entity.Name;

			return GetAbsoluteEntityPath(entity);
		}

		/// <summary>
		/// Gets the path of an entity when ignoring scene hierarchy, returning the full path from the
		/// root of the subscene and all children.
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		public static string GetEntityPathWithoutScene(Entity entity) {
			if (entity == null) {
				return UNKNOWN_ENTITY_STRING;
			}

			return GetAbsoluteEntityPath(entity);
		}

		/// <summary>
		/// Returns a string representing a single entity reference, including its path, e.g.
		/// "Prop/Prop_01:SpatialEntity".
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="scene">Scene of this reference. Used to look up entity name from resource.</param>
		/// <returns></returns>
		public static string GetReferencePath(EntityReference reference, Scene scene) {
			// An entity that is not found is reported as "[Not in Scene]" when the reference was
			// set, and as "[None]" for a null reference.
			Entity entity = scene.FindEntity(reference.entityID);
			if (entity == null) {
				if (!reference.IsNull) {
					return UNKNOWN_ENTITY_STRING;
				} else {
					return "[None]";
				}
			}

			string path = GetEntityPathInContext(entity, scene);

			// The exposed entity is appended after a colon, e.g. "Prop/Prop_01" plus
			// "SpatialEntity" gives "Prop/Prop_01:SpatialEntity".
			if (!String.IsNullOrEmpty(reference.exposedEntity)) {
				path += ":" + reference.exposedEntity;
			}

			return path;
		}

		/// <summary>
		/// Returns a string representing a single entity reference, including its path, e.g.
		/// "Elevator_01/Prop_01/Prop_01:SpatialEntity". This method outputs an absolute path, including all parent entity names.
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="scene">Scene of this reference. Used to look up entity name from resource.</param>
		/// <returns></returns>
		public static string GetReferenceAbsolutePath(EntityReference reference, Scene scene) {
			Entity entity = scene.FindEntity(reference.entityID);
			if (entity == null) {
				if (!reference.IsNull) {
					return UNKNOWN_ENTITY_STRING;
				} else {
					return "[None]";
				}
			}

			string path = GetAbsoluteEntityPath(entity);

			if (!String.IsNullOrEmpty(reference.exposedEntity)) {
				path += ":" + reference.exposedEntity;
			}

			return path;
		}

		/// <summary>
		/// A null or empty sequence yields "[Empty array]". Otherwise the paths are joined with ",
		/// ", e.g. "A, B/C".
		/// </summary>
		public static string ConvertReferenceArrayToString(Scene scene, IEnumerable<EntityReference> refs) {
			if (refs == null || !refs.Any()) {
				return "[Empty array]";
			}

			StringBuilder sb = new StringBuilder();
			bool needComma = false;
			foreach (var r in refs) {
				if (needComma) {
					sb.Append(", ");
				} else {
					needComma = true;
				}
				sb.Append(GetReferencePath(r, scene));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Checks whether an EntityReference is the ID of an entity in the current scene.
		/// If the reference is NullReference, returns False.
		/// </summary>
		/// <param name="reference"></param>
		/// <returns></returns>
		public static bool IsValidReference(EntityReference reference, Scene scene) {
			var entityData = scene.FindEntity(reference.entityID);
			// A reference with an exposed entity is valid only if the found entity declares that
			// exposed entity.
			return (entityData != null) && (String.IsNullOrEmpty(reference.exposedEntity) || entityData.HasExposedEntityInfo(reference.exposedEntity));
		}

		/// <summary>
		/// Pushes names from leaf to root and stops before the topmost ancestor, which has no
		/// parent and so is never part of the path. The stack then yields root-first order, e.g.
		/// "Elevator_01/Prop_01".
		/// </summary>
		private static string GetAbsoluteEntityPath(Entity entity) {
			Entity current = entity;
			var stack = new Stack<string>();
			while (current != null && current.Parent != null) {
				stack.Push(current.Name);
				current = current.Parent;
			}
			return String.Join(EntityData.EntityPathSeparator, stack.ToArray());
		}
	}
}
