/*
 * Wraps a repository Record so that grids can bind to it and filter it by text. Text properties
 * are read by name through GetRecordPropertyOrEmptyString, so a missing or non-string property
 * shows as empty rather than failing. The static Filter and FilterOutfit methods take a
 * whitespace-separated query and match it against those properties, the tags and the ID string.
 * The static IsOutfit and IsItem methods classify records by master type before any view model is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.Addons.EntitySmartView.CustomViews
{
	[DebuggerDisplay("{Title} {Category} {CommonName} {Id}")]
	public class RepositoryRecordViewModel : ViewModelBase<RepositoryRecordViewModel, Record>
	{
		private const string OUTFIT_TEMPLATE_TYPE = "Outfit";
		private const string ITEM_TEMPLATE_TYPE = "Item";
		private const string FIREARM_TEMPLATE_TYPE = "Firearm";

		/// <summary>
		/// Spaces, tabs and newlines all split a query into separate tokens.
		/// </summary>
		private static readonly char[] SEPARATORS = new[] { ' ', '\t', '\n' };

		public RepositoryRecordViewModel(Record record)
			: base(record)
		{
			G2Debug.AssertNotNull(record);
		}

		public static bool IsOutfit(Record record)
		{
			return record.MasterRecordType == OUTFIT_TEMPLATE_TYPE;
		}

		public static bool IsItem(Record record)
		{
			// Firearm records count as items too.
			return record.MasterRecordType == ITEM_TEMPLATE_TYPE || record.MasterRecordType == FIREARM_TEMPLATE_TYPE;
		}

		/// <summary>
		/// These getters return an empty string, never null, which satisfies the non-null assertion
		/// in IsContainedIn.
		/// </summary>
		public string Title { get { return GetRecordPropertyOrEmptyString("Title"); } }
		public string Category { get { return GetRecordPropertyOrEmptyString("Category"); } }
		public string CommonName { get { return GetRecordPropertyOrEmptyString("CommonName"); } }
		public Guid Id { get { return this.model.ID_; } }
		public string RepositoryIdString { get { return this.model.ID_.ToString(); } }
		public string TokenID { get { return GetRecordPropertyOrEmptyString("TokenID"); } }
		public IEnumerable<string> Tags { get { return this.model.Tags_; } }
		public Entity ItemKeyEntity {get; set; }


		public string TagsString { get { return String.Join(", ", this.model.Tags_); } }

		/// <summary>
		/// Every token must appear, ignoring case, in at least one field, so tokens combine with
		/// AND and fields with OR. For example, "red hat" matches a record titled "Red Coat" that
		/// has the tag "hat". The candidate must be a RepositoryRecordViewModel, or the cast
		/// throws.
		/// </summary>
		public static bool Filter(object candidate, string filterExpression)
		{
			var typedCandidate = (RepositoryRecordViewModel)candidate;
			if (filterExpression.IsNullOrEmpty())
			{
				return true;
			}

			var filterExpressions = filterExpression.Split(SEPARATORS);
			var matchesExpression =
					from exp in filterExpressions
					select
						exp.IsContainedIn(typedCandidate.Title) ||
						exp.IsContainedIn(typedCandidate.Category) ||
						exp.IsContainedIn(typedCandidate.CommonName) ||
						typedCandidate.Tags.Any(tag => exp.IsContainedIn(tag)) ||
						exp.IsContainedIn(typedCandidate.RepositoryIdString);

			// All stops at the first token that matches no field, so the remaining tokens are
			// never tested.
			return matchesExpression.All(hasBeenMatched => hasBeenMatched);
		}

		/// <summary>
		/// Uses the same AND-of-tokens rule as Filter, but only over TokenID, tags and the ID
		/// string, not Title, Category or CommonName.
		/// </summary>
		public static bool FilterOutfit(object candidate, string filterExpression)
		{
			var typedCandidate = (RepositoryRecordViewModel)candidate;
			if (filterExpression.IsNullOrEmpty())
			{
				return true;
			}

			var filterExpressions = filterExpression.Split(SEPARATORS);
			var matchesExpression =
					from exp in filterExpressions
					select 
						exp.IsContainedIn(typedCandidate.TokenID) ||
						typedCandidate.Tags.Any(tag => exp.IsContainedIn(tag)) ||
						exp.IsContainedIn(typedCandidate.RepositoryIdString);

			return matchesExpression.All(hasBeenMatched => hasBeenMatched);
		}

		/// <summary>
		/// A failure either in finding the property or in converting its value to a string gives an
		/// empty string.
		/// </summary>
		private string GetRecordPropertyOrEmptyString(string propertyName)
		{
			var result = this.model.AccessProperty(propertyName);
			if (result.HasFailed)
			{
				return string.Empty;
			}
			var stringResult = result.Payload.ValueAsString();
			if (stringResult.HasFailed)
			{
				return string.Empty;
			}
			return stringResult.Payload;
		}

		public Record Record
		{
			get { return this.model; }
		}
	}

	static class StringExtensions
	{
		/// <summary>
		/// Compares with OrdinalIgnoreCase unless the caller passes a different comparison.
		/// </summary>
		public static bool IsContainedIn(this string match, string candidate, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			G2Debug.AssertNotNull(candidate);
			return candidate.Contains(match, comparison);
		}
	}
}
