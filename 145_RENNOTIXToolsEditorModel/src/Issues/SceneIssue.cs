/*
 * Describes one problem found in a scene: its kind, severity, the entities, brick files and
 * property involved, a description and an optional fixer. Equality and hashing use every stored
 * field except the fixer, so identical findings compare equal and can be deduplicated in sets or
 * dictionary keys. The label for a kind comes from a static table.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues
{
	public class SceneIssue : IEquatable<SceneIssue>
	{
		/// <summary>
		/// Any issue type missing from this table gets the label "unknown" from GetStringForType.
		/// </summary>
		private static readonly Dictionary<IssueType, string> issueTypeNames = new Dictionary<IssueType, string>
		{
			{IssueType.GenericSceneIssue, "Generic issue"},
			{IssueType.CyclicDependencyIssue, "Cyclic reference"},
			{IssueType.InvalidEntityReferenceIssue, "Entity reference"},
			{IssueType.ObsoletePropertyIssue, "Obsolete property"},
			{IssueType.PropertyOverrideIssue, "Property override"},
			{IssueType.ReferenceToUnknownEntityIssue, "Unknown entity"},
			{IssueType.TypeNotAssignableIssue, "Type assignment"}
		};

		public bool Equals(SceneIssue other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Entity and BrickFile go through static object.Equals, so their own Equals overrides
			// apply and two nulls count as equal. Fixer is left out.
			return Severity == other.Severity && Type == other.Type && Equals(FromEntity, other.FromEntity) && Equals(ToEntity, other.ToEntity) && Equals(FromBrick, other.FromBrick) && Equals(ToBrick, other.ToBrick) && string.Equals(Property, other.Property) && string.Equals(PropertyDisplayName, other.PropertyDisplayName) && string.Equals(Description, other.Description);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// The runtime types must match exactly, so an instance of a subclass never equals a
			// SceneIssue.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((SceneIssue) obj);
		}

		public override int GetHashCode()
		{
			// Uses the same fields as Equals, so equal issues always hash alike. Each step
			// multiplies by 397 and XORs in the next field, and a null field adds 0.
			int hashCode = (int) Severity;
			hashCode = (hashCode*397) ^ Type.GetHashCode();
			hashCode = (hashCode*397) ^ (FromEntity != null ? FromEntity.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (ToEntity != null ? ToEntity.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (FromBrick != null ? FromBrick.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (ToBrick != null ? ToBrick.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (Property != null ? Property.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (PropertyDisplayName != null ? PropertyDisplayName.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ (Description != null ? Description.GetHashCode() : 0);
			return hashCode;
		}

		public static bool operator ==(SceneIssue left, SceneIssue right)
		{
			// object.Equals handles nulls first, so two null operands are equal and a single null
			// is not.
			return Equals(left, right);
		}

		public static bool operator !=(SceneIssue left, SceneIssue right)
		{
			return !Equals(left, right);
		}

		public IssueType Type { get; set; }
		/// <summary>
		/// Computed on every read and not stored.
		/// </summary>
		public string TypeString { get { return GetStringForType(Type); } }
		public IssueSeverity Severity { get; set; }
		public Entity FromEntity { get; set; }
		public Entity ToEntity { get; set; }
		public BrickFile FromBrick { get; set; }
		public BrickFile ToBrick { get; set; }
		public string Property { get; set; }
		public string PropertyDisplayName { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Changing the fixer does not change equality or the hash code.
		/// </summary>
		public ISceneIssueFixer Fixer { get; set; }

		public static string GetStringForType(IssueType type)
		{
			string retVal;
			if (!issueTypeNames.TryGetValue(type, out retVal))
			{
				retVal = "unknown";
			}
			return retVal;
		}
	}
}
