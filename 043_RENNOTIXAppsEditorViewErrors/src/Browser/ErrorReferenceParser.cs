/*
 * Collects everything an error message refers to as a lazily yielded sequence: its help topics,
 * then its entity paths wrapped as EntityPath, then the derived resource IDs found by a regex in
 * its description, then the same for each inner message in turn. The regex is built once from the
 * resource ID search pattern. EntityPath keeps the full path and displays it without its first
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RENNOTIX.Base.Model.Errors;
using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using System.Linq;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Apps.Editor.View.Errors.Browser {
	public static class ErrorReferenceParser {
		private const bool USE_TRANSITIONAL_SYNTAX = true;

		// + Finds the the ResourceIDs and EntityPaths in the error message Description property and all InnerMessages.
		public static IEnumerable<object> GetReferences(ErrorMessage errorMessage) {
			foreach (var helpTopic in errorMessage.HelpTopics) {
				yield return helpTopic;
			}

			foreach (string entityPath in errorMessage.EntityPaths) {
				yield return new EntityPath(entityPath);
			}

			var resourceIDMatches = resourceIDSearchPattern.Matches(errorMessage.Description);
			foreach (Match match in resourceIDMatches) {
				ResourceID resourceID = match.Value.AsResourceID();
				// Regex matches that convert to a non-derived resource ID are skipped.
				if (!resourceID.IsDerived) continue;
				yield return resourceID;
			}

			foreach (var innerMessage in errorMessage.InnerMessages) {
				// Recursion is depth-first, so a message's own references always come before those
				// of its inner messages.
				foreach (object obj in GetReferences(innerMessage)) {
					yield return obj;
				}
			}
		}

		private static readonly Regex resourceIDSearchPattern =
			new Regex(ResourceID.GetValidResourceIDSearchPattern(USE_TRANSITIONAL_SYNTAX), RegexOptions.IgnorePatternWhitespace);

		/// <summary>
		/// An entity path with only the name part and no account or city parts.
		/// </summary>
		public sealed class EntityPath {
			private readonly string path;

			public EntityPath(string path) {
				this.path = path;
			}

			public override string ToString() {
				// Splits on both the entity separator and "/", drops empty parts and then the
				// first part, so "a/b/c" shows as b and c joined by EntityPathSeparator.
				var entityPath = path.Split(new[] { EntityData.EntityPathSeparator, "/" }, StringSplitOptions.RemoveEmptyEntries).Skip(1);
				return StringUtil.Join(EntityData.EntityPathSeparator, entityPath);
			}

			public string Path { get { return path; } }
		}
	}
}
