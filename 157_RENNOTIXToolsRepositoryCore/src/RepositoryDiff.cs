using RENNOTIX.Tools.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
	/// <summary>
	/// Represents the difference between two <see cref="Repository"/>.
	/// </summary>
	public static class RepositoryDiff
	{
		/// <summary>
		/// Calculates the delta that transforms the given <paramref name="oldRepository"/> into the <paramref name="newRepository"/>.
		/// </summary>
		public static RepositoryDelta CalculateDelta(Repository oldRepository, Repository newRepository)
		{
			// Templates are diffed before records, but the two deltas are independent; neither
			// result depends on the other.
			return new RepositoryDelta(CalculateTemplatesDelta(oldRepository, newRepository), CalculateRecordsDelta(oldRepository, newRepository));
		}

		/// <summary>
		/// Calculates the delta of the master records under the assumption that the generational id's remain the same between the given repositories.
		/// </summary>
		static Delta<MasterRecord, ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>> CalculateTemplatesDelta(Repository oldRepository, Repository newRepository)
		{
			G2Debug.AssertNotNull(oldRepository);
			G2Debug.AssertNotNull(newRepository);

			// Except relies on the equality of MasterRecord, so a template counts as persisting
			// only if that equality matches it across the two repositories. Except also drops
			// duplicates, and the result stays lazy until it is enumerated.
			var removedMasterRecords = oldRepository.MasterRecords.Except(newRepository.MasterRecords);
			// This is materialized with ToList because the next line enumerates it once per
			// element of newRepository.MasterRecords.
			var addedMasterRecords = newRepository.MasterRecords.Except(oldRepository.MasterRecords).ToList();
			// Persisting means present in the new repository and not added. Each persisting
			// template must be found in the old repository by its ID_, and the assertion below
			// enforces this.
			var persisingMasterRecords = newRepository.MasterRecords.Except(addedMasterRecords);

			var modifiedMasterRecords = new List<ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>>();

			foreach (var persistingMasterRecord in persisingMasterRecords)
			{
				var oldEntry = oldRepository.FindMasterRecord(persistingMasterRecord.ID_);
				G2Debug.AssertNotNull(oldEntry);

				// The delta is attached to the new template, so Container always refers to the
				// new-side instance.
				var delta = CalculatePropertyHoldersDelta(oldEntry, persistingMasterRecord);

				// Unchanged templates are skipped, so ModifiedElements only ever holds entries
				// with changes.
				if (delta.HasChanges)
				{
					modifiedMasterRecords.Add(new ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>(persistingMasterRecord, delta));
				}
			}

			return new Delta<MasterRecord, ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>>(removedMasterRecords, addedMasterRecords, modifiedMasterRecords);
		}

		/// <summary>
		/// Calculates the delta of the records under the assumption that the generational id's remain the same between the given repositories.
		/// </summary>
		static Delta<Record, ContainerDelta<Record, IProperty, SinglePropertyDelta>> CalculateRecordsDelta(Repository oldRepository, Repository newRepository)
		{
			G2Debug.AssertNotNull(oldRepository);
			G2Debug.AssertNotNull(newRepository);

			// This mirrors the template diff, with the same reliance on Record equality and the
			// same lazy Except.
			var removedRecords = oldRepository.Records.Except(newRepository.Records);
			var addedRecords = newRepository.Records.Except(oldRepository.Records).ToList();
			var persisingRecords = newRepository.Records.Except(addedRecords);

			var modifiedRecords = new List<ContainerDelta<Record, IProperty, SinglePropertyDelta>>();

			foreach (var persistingRecord in persisingRecords)
			{
				var oldEntry = oldRepository.FindRecord(persistingRecord.ID_);
				G2Debug.AssertNotNull(oldEntry);

				var delta = CalculatePropertyHoldersDelta(oldEntry, persistingRecord);

				if (delta.HasChanges)
				{
					// The delta returned by CalculatePropertyHoldersDelta already carries the
					// record as its container, so it is added directly without a new wrapper.
					modifiedRecords.Add(delta);
				}
			}

			return new Delta<Record, ContainerDelta<Record, IProperty, SinglePropertyDelta>>(removedRecords, addedRecords, modifiedRecords);
		}

		/// <summary>
		/// Only NonDefaultProperties are compared. A property reset to its default therefore shows
		/// up as removed, not as modified.
		/// </summary>
		static ContainerDelta<TPropertyHolder, IProperty, SinglePropertyDelta> CalculatePropertyHoldersDelta<TPropertyHolder>(TPropertyHolder oldElement, TPropertyHolder newElement)
			where TPropertyHolder : PropertyHolder, IEquatable<TPropertyHolder>
		{
			G2Debug.AssertNotNull(oldElement);
			G2Debug.AssertNotNull(newElement);

			// We use TypeChangeIgnoringInstance so that the 'Equal' method only tests properties to be equal, if their property name and property value are the same
			// We do not test for some lineNumber changes hidden inside a property => If we move a property to an other location but don't change it, we don't
			// recognize this move.
			var removedProperties = oldElement.NonDefaultProperties.Except(newElement.NonDefaultProperties, PropertyComparer.TypeChangeIgnoringInstance).ToList();
			// The comparer ignores type, so a property whose name and value match counts as
			// persisting even if its type changed. Type changes are picked up inside the loop
			// instead.
			var addedProperties = newElement.NonDefaultProperties.Except(oldElement.NonDefaultProperties, PropertyComparer.TypeChangeIgnoringInstance).ToList();
			var persisingProperties = newElement.NonDefaultProperties.Except(addedProperties, PropertyComparer.TypeChangeIgnoringInstance);

			var modifiedProperties = new List<SinglePropertyDelta>();

			// Each persisting property must be accessible by name on the old element. Payload is
			// read without a validity check.
			foreach (var persistingProperty in persisingProperties)
			{
				// Identify the changes of two prpoerties that share the same name
				var oldProperty = oldElement.AccessProperty(persistingProperty.Name).Payload;

				// The full PropertyComparer check catches differences the type-ignoring comparer
				// skipped. When it fails, the change is recorded once as a type change, and the
				// value and set checks are skipped.
				if (!PropertyComparer.Equals(persistingProperty, oldProperty))
				{
					// The property with name 'persistingProperty.Name' was not persisted because its type, value or component changed (or a combination of those)
					modifiedProperties.Add(SinglePropertyDelta.CreateFromTypeChange(persistingProperty, oldProperty.Value, persistingProperty.Value));
					// This prevents a second entry for the same property being added from the
					// value or set branch.
					continue;
				}

				// Test value
				var isSetOfValuesType = persistingProperty.IsSetOfValues;

				// IsSetOfValues is read from the new property. Once the check at 106 has passed,
				// the old property is treated as a set as well.
				if (!isSetOfValuesType)
				{
					// Atomic value
					if (!persistingProperty.Value.Equals(oldProperty.Value))
					{
						// This uses object.Equals on the new value. A null new value here would
						// throw before any comparison is made.
						modifiedProperties.Add(SinglePropertyDelta.CreateFromValueChange(persistingProperty, oldProperty.Value, persistingProperty.Value));
					}
				}
				else
				{
					// The value of the properties is a list of values!
					var delta = CalculatePropertiesDelta(oldProperty, persistingProperty);

					if (delta.HasChanges)
					{
						// A set delta is a SinglePropertyDelta whose added and removed lists hold
						// the set elements. Its old and new types stay at their typeof(object)
						// defaults.
						modifiedProperties.Add(delta);
					}
				}
			}

			// Container is the new element, as with the templates.
			return new ContainerDelta<TPropertyHolder, IProperty, SinglePropertyDelta>(newElement, new Delta<IProperty, SinglePropertyDelta>(removedProperties, addedProperties, modifiedProperties));
		}

		/// <summary>
		/// Calculates the delta of the two given properties.
		/// </summary>
		static SinglePropertyDelta CalculatePropertiesDelta(IProperty oldProperty, IProperty newProperty)
		{
			G2Debug.AssertNotNull(oldProperty);
			G2Debug.AssertNotNull(newProperty);

			// The local names are swapped: oldValue is read from newProperty and newValue from
			// oldProperty. Lines 156-157 depend on this swap, so rename both places together.
			var oldValue = newProperty.ValueAsSet();
			G2Debug.Ensure(oldValue.IsValid);

			var newValue = oldProperty.ValueAsSet();
			G2Debug.Ensure(newValue.IsValid);

			var oldPayloadSet = oldValue.Payload.ToHashSet();
			var newPayloadSet = newValue.Payload.ToHashSet();

			// Removed means present in oldProperty's set and missing from newProperty's set. For
			// example, old {a,b} and new {b,c} give removed {a} and added {c}.
			var removedValues = newPayloadSet.Except(oldPayloadSet);
			var addedValues = oldPayloadSet.Except(newPayloadSet);

			return SinglePropertyDelta.CreateFromSetChange(newProperty, removedValues, addedValues);
		}
	}

	/// <summary>
	/// The difference between the changes of two <see cref="Repository"/>s in a structured format.
	/// </summary>
	public class RepositoryDelta
	{
		readonly Delta<MasterRecord, ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>> templatesDelta;
		readonly Delta<Record, ContainerDelta<Record, IProperty, SinglePropertyDelta>> recordsDelta;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public RepositoryDelta(Delta<MasterRecord, ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>> templatesDelta, Delta<Record, ContainerDelta<Record, IProperty, SinglePropertyDelta>> recordsDelta)
		{
			G2Debug.AssertNotNull(templatesDelta);
			G2Debug.AssertNotNull(recordsDelta);

			this.templatesDelta = templatesDelta;
			this.recordsDelta = recordsDelta;
		}

		/// <summary>
		/// Returns true if this <see cref="RepositoryDelta"/> has any changes at all.
		/// </summary>
		public bool HasChanges
		{
			// This is true if either the template delta or the record delta reports any added,
			// removed or modified entry.
			get { return templatesDelta.HasChanges || recordsDelta.HasChanges; }
		}

		/// <summary>
		/// Returns the <see cref="Delta"/> of np master records between the two repositories that produced this given delta.
		/// </summary>
		public Delta<MasterRecord, ContainerDelta<MasterRecord, IProperty, SinglePropertyDelta>> TemplatesDelta
		{
			get { return templatesDelta; }
		}

		/// <summary>
		/// Returns the <see cref="Delta"/> of records between the two repositories that produced this given delta.
		/// </summary>
		public Delta<Record, ContainerDelta<Record, IProperty, SinglePropertyDelta>> RecordsDelta
		{
			get { return recordsDelta; }
		}
	}

	/// <summary>
	/// Represents a change on an IEnumerable
	/// </summary>
	public class Delta<TElement, TModifiedElement>
	{
		readonly IEnumerable<TElement> removedElements;
		readonly IEnumerable<TElement> addedElements;
		readonly IEnumerable<TModifiedElement> modifiedElements;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public Delta(IEnumerable<TElement> removedElements, IEnumerable<TElement> addedElements)
			: this(removedElements, addedElements, Enumerable.Empty<TModifiedElement>())
		{ }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public Delta(IEnumerable<TElement> removedElements, IEnumerable<TElement> addedElements, IEnumerable<TModifiedElement> modifiedElements)
		{
			G2Debug.AssertNotNull(addedElements);
			G2Debug.AssertNotNull(removedElements);
			G2Debug.AssertNotNull(modifiedElements);

			this.removedElements = removedElements;
			this.addedElements = addedElements;
			this.modifiedElements = modifiedElements;
		}

		/// <summary>
		/// Returns true if this <see cref="Delta"/> has any changes at all.
		/// </summary>
		public bool HasChanges
		{
			// The sequences may be lazy Except queries, so each call re-enumerates them.
			get { return addedElements.Any() || removedElements.Any() || modifiedElements.Any(); }
		}

		/// <summary>
		/// Elements that were removed as part of this delta.
		/// </summary>
		public IEnumerable<TElement> RemovedElements
		{
			get { return removedElements; }
		}

		/// <summary>
		/// Elements that were added as part of this delta.
		/// </summary>
		public IEnumerable<TElement> AddedElements
		{
			get { return addedElements; }
		}

		/// <summary>
		/// Elements that were modified as part of this delta.
		/// </summary>
		public IEnumerable<TModifiedElement> ModifiedElements
		{
			get { return modifiedElements; }
		}
	}

	/// <summary>
	/// Represents the change on an <see cref="IEnumerable{TElement}"/> that is stored as a member of a class.
	/// </summary>
	public class ContainerDelta<TContainer, TElement, TModification> : Delta<TElement, TModification> where TContainer : class
	{
		readonly TContainer container;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ContainerDelta(TContainer container, Delta<TElement, TModification> delta)
			: base(delta.RemovedElements, delta.AddedElements, delta.ModifiedElements)
		{
			this.container = container;
		}

		/// <summary>
		/// The container whose underlying <see cref="IEnumerable{TElement}"/> underwent the change given by this <see cref="ContainerDelta"/>.
		/// </summary>
		public TContainer Container
		{
			get { return container; }
		}
	}

	/// <summary>
	/// Represents the change on an <see cref="IEnumerable{TElement}"/> that is stored as a member of a class.
	/// </summary>
	public class ContainerDelta<TContainer, TElement> : ContainerDelta<TContainer, TElement, TElement> where TContainer : class
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ContainerDelta(TContainer container, Delta<TElement> delta)
			: base(container, delta)
		{ }
	}

	/// <summary>
	/// Holds the information needed to transfer a value into another value.
	/// </summary>
	public class SinglePropertyDelta : ContainerDelta<IProperty, object>
	{
		/// <summary>
		/// Creates a property whose value changed.
		/// </summary>
		public static SinglePropertyDelta CreateFromValueChange(IProperty property, object oldValue, object newValue)
		{
			G2Debug.AssertNotNull(property);
			return new SinglePropertyDelta(property, oldValue, newValue);
		}

		/// <summary>
		/// Creates a property whose type changed and with it most of the other values.
		/// </summary>
		public static SinglePropertyDelta CreateFromTypeChange(IProperty property, object oldValue, object newValue)
		{
			G2Debug.AssertNotNull(property);
			return new SinglePropertyDelta(property, oldValue, newValue);
		}

		/// <summary>
		/// Creates a property whose underlying set changed (i.e. added or removed elements).
		/// </summary>
		public static SinglePropertyDelta CreateFromSetChange(IProperty property, IEnumerable<object> removedValues, IEnumerable<object> addedValues)
		{
			G2Debug.AssertNotNull(property);
			G2Debug.Require(property.IsSetOfValues);
			return new SinglePropertyDelta(property, removedValues, addedValues);
		}

		/// <summary>
		/// The initializers run before the constructor chain. Set deltas therefore keep
		/// typeof(object) for both types, and IsDeliberateTypeChange is false for them.
		/// </summary>
		public readonly Type OldType = typeof(object);
		public readonly Type NewType = typeof(object);

		/// <summary>
		/// The values are wrapped through SingleValue into removed and added lists. oldValue and
		/// newValue must not be null, because GetType is called on them.
		/// </summary>
		SinglePropertyDelta(IProperty property, object oldValue, object newValue)
			: this(property, oldValue.SingleValue(), newValue.SingleValue())
		{
			OldType = oldValue.GetType();
			NewType = newValue.GetType();
			G2Debug.Ensure(this.OldType != typeof(IProperty), "You seem to have passed a property instance to 'oldValue' instead of the value itself.");
			G2Debug.Ensure(this.NewType != typeof(IProperty), "You seem to have passed a property instance to 'newValue' instead of the value itself.");
		}

		SinglePropertyDelta(IProperty property, IEnumerable<object> removedValues, IEnumerable<object> addedValues)
			: base(property, new Delta<object>(removedValues, addedValues))
		{ }

		/// <summary>
		/// Returns true if the type of the new value is different from the type of the old value.
		/// </summary>
		public bool IsDeliberateTypeChange
		{
			// This compares the runtime types of the raw values passed in. For example, an int 1
			// changed to a string "1" counts as a type change.
			get { return NewType != OldType; }
		}
	}

	/// <summary>
	/// Represents a change on *one* value of an <see cref="IEnumerable" />
	/// </summary>
	public class Delta<TElement> : Delta<TElement, TElement>
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public Delta(IEnumerable<TElement> removedElements, IEnumerable<TElement> addedElements)
			: this(removedElements, addedElements, Enumerable.Empty<TElement>())
		{ }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public Delta(IEnumerable<TElement> removedElements, IEnumerable<TElement> addedElements, IEnumerable<TElement> modifiedElements)
			: base(removedElements, addedElements, modifiedElements)
		{ }
	}
}
