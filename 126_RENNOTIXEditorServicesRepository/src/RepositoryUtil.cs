using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services.Repository.Implementation;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.Services.Repository.Implementation {
	/// <summary>
	/// Utility methods and classes relating to repository management.
	/// </summary>
	internal static class RepositoryUtil {

		/// <summary>
		/// Finds what repository-related properties require assignment on entities (of the correct class) in the
		/// specified set.
		/// </summary>
		/// <param name="entities">The entities to analyse.</param>
		/// <param name="existingValueHandling">When existing repository id values are encountered, indicates how this
		/// should be handled.</param>
		/// <returns>All property assignments that will be generated from the specified node set.</returns>
		public static IEnumerable<PropertyAssignment> FindRequiredAssignments(IEnumerable<Entity> entities, ExistingValueHandling existingValueHandling) {
			return CreateRequiredAssignments(entities, existingValueHandling, RENNOTIX.Tools.Repository.Core.Repository.GenerateUID);
		}


		public static VoidResult PerformAssignments(EntityDocument document, IEnumerable<PropertyAssignment> propertyAssignments)
		{
			G2Debug.AssertNotNull(propertyAssignments);
			G2Debug.AssertNotNull(document);

			// Entries with nothing to assign are dropped first, so an empty input leads to no
			// command.
			IEnumerable<PropertyAssignment> propertiesToAssign = propertyAssignments.Where(a => a.PropertyAssignments.Any());
			// ToDictionary throws on a duplicate entity, so each entity may appear in only one
			// assignment.
			Dictionary<Entity, Dictionary<string, object>> dictionary = propertiesToAssign
				.ToDictionary(assignment => assignment.Entity, assignment => (Dictionary<string, object>) assignment.PropertyAssignments);

			// Returning early avoids issuing a property command when there is nothing to set.
			if (!dictionary.Any()) {
				return Result.VoidSuccess();
			}

			// Set the required property values.
			CoreEntityCommands.SetProperties(dictionary);

			return Result.VoidSuccess();
		}

		public static IEnumerable<Entity> FindEntitiesWithRepositoryIdProperty(IEnumerable<Entity> entities) {
			return entities.Where(entity => RepositoryIdPropertyNames.ALL_NAMES.Any(name => entity.GetPropertyState(name).HasFlag(Entity.PropertyState.KNOWN_EXISTS)));
		}
		public static IEnumerable<RepositoryIdProperty> FindRepositoryIdProperties(Entity entity) {
			// A null entity yields an empty sequence instead of throwing.
			if (ReferenceEquals(entity, null)) {
				return Enumerable.Empty<RepositoryIdProperty>();
			}

			List<RepositoryIdProperty> result = new List<RepositoryIdProperty>();

			object propertyValue;
			foreach (string propertyName in RepositoryIdPropertyNames.ALL_NAMES) {
				bool hasValue = entity.TryGetPropertyValue(propertyName, out propertyValue);
				// Values that are absent or not a Guid are skipped, so an unset or string-valued
				// id yields no entry.
				if (hasValue && propertyValue is Guid) {
					result.Add(new RepositoryIdProperty {
						Name = propertyName,
						Id = (Guid)propertyValue,
						State = entity.GetPropertyState(propertyName)
					});
				}
			}
			return result;
		}
		public static IEnumerable<Guid> FindRepositoryIds(Entity entity) {
			if (ReferenceEquals(entity, null)) {
				return Enumerable.Empty<Guid>();
			}
			return FindRepositoryIdProperties(entity).Where(RepositoryIdProperty.HasNonDefaultValue).Select(p => p.Id);
		}
		public static IEnumerable<Guid> FindUniqueRepositoryIds(Entity entity) {
			// Removes duplicates when several id properties hold the same Guid; order is not kept.
			return FindRepositoryIds(entity).ToHashSet();
		}

		private static IEnumerable<PropertyAssignment> CreateRequiredAssignments(IEnumerable<Entity> entities, ExistingValueHandling existingValueHandling, Func<Guid> generatorFunction) {
			G2Debug.AssertNotNull(entities);
			G2Debug.AssertNotNull(generatorFunction);

			List<PropertyAssignment> result = new List<PropertyAssignment>();

			foreach (Entity entity in entities) {
				// Every entity uses the same-value mode; entities needing no id add no
				// entry.
				PropertyAssignment propertyAssignment = CreateAssignmentIfNecessary(entity, existingValueHandling, MultiplePropertyAssignMode.SAME_VALUE, generatorFunction);
				if (propertyAssignment != null) {
					result.Add(propertyAssignment);
				}
			}

			return result;
		}

		private static PropertyAssignment CreateAssignmentIfNecessary(Entity entity, ExistingValueHandling existingValueHandling, MultiplePropertyAssignMode assignMode, Func<Guid> generatorFunction) {
			// This is lazy and is enumerated again by Any and by the assignment, so the entity is
			// checked more than once.
			IEnumerable<string> propertyNames = RepositoryIdPropertyNames.ALL_NAMES.Where(propertyName => IsAssignmentNecessary(entity, propertyName, existingValueHandling));

			if (!propertyNames.Any()) {
				return null;
			}

			return new PropertyAssignment(entity, propertyNames, assignMode, generatorFunction);
		}

		private static bool IsAssignmentNecessary(Entity entity, string propertyName, ExistingValueHandling existingValueHandling) {
			Entity.PropertyState propertyState;
			object propertyValue = entity.GetPropertyValue(propertyName, out propertyState);

			// Properties the entity does not carry never need an id.
			if (!propertyState.HasFlag(Entity.PropertyState.KNOWN_EXISTS)) {
				return false;
			}

			// An id is needed when the stored value is an empty or whitespace string, or the state
			// is exactly KNOWN_EXISTS, or an existing value is present and the caller asked to replace
			// it.
			return IsEmptyStringValue(propertyValue)
				|| propertyState == Entity.PropertyState.KNOWN_EXISTS
				|| (propertyState == Entity.PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE && existingValueHandling == ExistingValueHandling.OVERWRITE_EXISTING_VALUE);
		}


		private static bool IsEmptyStringValue(object propertyValue) {
			string stringPropertyValue = propertyValue as string;
			// A null value is not treated as empty here.
			return stringPropertyValue != null && string.IsNullOrWhiteSpace(stringPropertyValue);
		}
	}
}
