/*
 * Holds the results of matching entities to repository IDs: entities lacking an ID, entities
 * mapped to a duplicate ID, and an error text.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.RepositoryMigration.Models
{
	public class MappingIssues
	{
		public readonly List<Entity> EntitiesWithMissingRepositoryIDs = new List<Entity>();

		public readonly Dictionary<Entity, Guid> DuplicateRepositoryIds = new Dictionary<Entity, Guid>();

		public string ErrorMessage = "";
	}
}
