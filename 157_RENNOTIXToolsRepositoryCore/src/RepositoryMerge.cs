using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Repository.Core
{
	/// <summary>
	/// Merges the differences between repositories in a structured format.
	/// </summary>
	public static class RepositoryMerge
	{
		/// <summary>
		/// Unites the given deltas into a single list of operations to apply on a repository.
		/// </summary>
		public static IEnumerable<RepositoryOperation> MergeDeltas(RepositoryDelta deltaA, RepositoryDelta deltaB)
		{
			// deltaA's operations come first, and both streams keep their own internal order. No
			// reordering is done here.
			return MergeOperationStreams(RepositoryOperation.OperationStreamFromDelta(deltaA), RepositoryOperation.OperationStreamFromDelta(deltaB));
		}

		/// <summary>
		/// Unites the given operation streams by sequentially concatenating them.
		/// </summary>
		public static IEnumerable<RepositoryOperation> MergeOperationStreams(IEnumerable<RepositoryOperation> streamA, IEnumerable<RepositoryOperation> streamB)
		{
			G2Debug.AssertNotNull(streamA);
			G2Debug.AssertNotNull(streamB);

			var operations = new List<RepositoryOperation>();
			operations.AddRange(streamA);
			operations.AddRange(streamB);
			// The result is a new list, so later changes to the source streams do not affect it.
			return operations;
		}
	}

	/// <summary>
	/// Imposes a total linear order on the encapsulated <see cref="RepositoryOperation"/> values.
	/// </summary>
	internal class RepositoryOperationComparer : IComparer<RepositoryOperation>
	{
		/// <summary>
		/// Returns the singleton instance of type <see cref="RepositoryOperationComparer" />.
		/// </summary>
		public static readonly RepositoryOperationComparer Instance = new RepositoryOperationComparer();

		const int X_LESSER_Y = -1;
		const int X_GREATER_Y = 1;
		const int X_EQUAL_Y = 0;

		/// <summary>
		/// Compares the given operations in such way that "set{Property, X}" instructions are always larger than "Add{Entry}" ones.
		/// </summary>
		public int Compare(RepositoryOperation x, RepositoryOperation y)
		{
			// Always put template operations first
			// Stream: Create all missing templates, Create all records, Set/Remove all properties of records
			var isTemplateOperation = new BooleanComparison(RepositoryOperation.IsReferringToMasterRecord(x), RepositoryOperation.IsReferringToMasterRecord(y));

			// When both operations refer to templates, or neither does, the comparison falls
			// through. Otherwise the template operation sorts first.
			if (isTemplateOperation.Order != 0)
			{
				return isTemplateOperation.Order;
			}

			return CompareEntries(x, y);
		}

		static int CompareEntries(RepositoryOperation x, RepositoryOperation y)
		{
			// Always put creation operations first
			// Stream: Create all records, Set/Remove all properties of records
			var creationOperation = new BooleanComparison(RepositoryOperation.IsEntryCreation(x), RepositoryOperation.IsEntryCreation(y));

			// If both operations are creations, Order is 0 and they tie, which keeps their input
			// order under a stable sort. In that case the record id is not compared.
			if (creationOperation.IsAnyTrue)
			{
				return creationOperation.Order;
			}

			// Always put deletions last
			// Stream: Set All Properties, Delete All Requested Records, Delete All Requested Properties
			var deletionOperation = new BooleanComparison(RepositoryOperation.IsEntryDeletion(x), RepositoryOperation.IsEntryDeletion(y));

			// InverseOrder sorts deletions after everything else, and two deletions tie.
			if (deletionOperation.IsAnyTrue)
			{
				// This is a deletion operation!
				return deletionOperation.InverseOrder;
			}

			// At this point neither operation is a creation or an entry deletion, so both must
			// refer to properties.
			return ComparePropertyChanges(x, y);
		}

		static int ComparePropertyChanges(RepositoryOperation x, RepositoryOperation y)
		{
			// X related
			G2Debug.Ensure(RepositoryOperation.IsReferringToProperty(x));

			// Y related
			G2Debug.Ensure(RepositoryOperation.IsReferringToProperty(y));

			// Group the changes by the record they apply to
			// Preserve the order in which the instructions come in by exploiting the fact that "List.Sort" is a stable sort method

			// This ordering is too weak if multiple records are concerned because it assumes that the changes on another record can always be delayed
			// to the end of the merged stream
			var groupedByEntry = !RepositoryOperation.IsReferringToMasterRecord(x) ? x.RecordId.CompareTo(y.RecordId) : x.MasterRecordId.CompareTo(y.MasterRecordId);

			if (groupedByEntry != 0)
			{
				return groupedByEntry;
			}

			// ---------------------------------
			// Order stream of x and y relative to one another
			// ---------------------------------

			// Always put "Move Record operations" first
			var deferee = new BooleanComparison(RepositoryOperation.IsDefereeChange(x), RepositoryOperation.IsDefereeChange(y));

			// These checks run in a fixed priority: deferee changes first, then type changes, then
			// property deletions last. Reordering them changes the result whenever an operation
			// has more than one of these flags.
			if (deferee.IsAnyTrue)
			{
				return deferee.Order;
			}

			// Always put type change operations first
			var typeChange = new BooleanComparison(x.IsDeliberatePropertyTypeChange, y.IsDeliberatePropertyTypeChange);

			if (typeChange.IsAnyTrue)
			{
				return typeChange.Order;
			}

			// Always put deletions last
			var deletionOperation = new BooleanComparison(RepositoryOperation.IsPropertyDeletion(x), RepositoryOperation.IsPropertyDeletion(y));

			if (deletionOperation.IsAnyTrue)
			{
				// This is a deletion operation!
				return deletionOperation.InverseOrder;
			}

			// Resolve any remaining ambiguities
			return 0;
		}

		/// <summary>
		/// Order ranks the side that is true first, and InverseOrder ranks it last. When both sides
		/// are equal, both values are 0. For example, (true,false) gives Order -1 and InverseOrder
		/// 1.
		/// </summary>
		struct BooleanComparison
		{
			public readonly int Order;
			public readonly int InverseOrder;
			public readonly bool IsXTrue;
			public readonly bool IsYTrue;

			public BooleanComparison(bool isXTrue, bool isYTrue)
			{
				IsXTrue = isXTrue;
				IsYTrue = isYTrue;

				Order = InverseOrder = 0;

				if (IsXTrue && !IsYTrue)
				{
					// x is less than y
					Order = X_LESSER_Y;

					InverseOrder = X_GREATER_Y;
				}

				if (!IsXTrue && IsYTrue)
				{
					// x is greater than y
					Order = X_GREATER_Y;

					InverseOrder = X_LESSER_Y;
				}
			}

			public bool IsAnyTrue
			{
				get { return IsXTrue || IsYTrue; }
			}
		}
	}
}
