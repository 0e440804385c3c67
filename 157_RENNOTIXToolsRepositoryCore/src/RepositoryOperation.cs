/*
 * Describes single changes to a repository (creating or deleting a record or master record,
 * setting or resetting a property, or adding or removing one value of a set property) and both
 * produces and applies streams of them. OperationStreamFromDelta walks a RepositoryDelta,
 * templates before records, and calls the static factory helpers to emit one operation per change,
 * each tagged with an entry kind and the ID it targets. Apply sorts a stream with
 * RepositoryOperationComparer and dispatches each operation by its type to a private helper, which
 * looks the entry up in the target repository and changes it. The shared NIL object marks
 * operations that carry no property value; on a property operation it means the property is reset.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// Instances are built only through the private Make…Operation factories, which pass Guid.Empty
    /// for whichever ID does not apply; apart from IsDeliberatePropertyTypeChange, every field is
    /// fixed at construction.
    /// </summary>
    public class RepositoryOperation
    {
        /// <summary>
        /// Sentinel compared by reference. Entry-level operations carry it as their value, and on a
        /// CHANGE_PROPERTY it means reset the property. Being a fresh private object, it never
        /// equals a real property value.
        /// </summary>
        public static readonly object NIL = new object();
        /// <summary>
        /// Format arguments: {0} is the entry kind ("Record" or "Master Record") and {1} its ID. It
        /// is reported as a success carrying a message, not as a failure.
        /// </summary>
        private const string UNADDED_ENTRY = "The '{0}' '{1}' was not created because it already existed on the base Repository. This is alright if the current merge operation was a re-resolve";

        /// <summary>
        /// Type selects the branch Apply takes; EntryType selects whether RecordId or
        /// MasterRecordId is the target.
        /// </summary>
        public readonly OperationType Type;
        public readonly EntryType EntryType;

        /// <summary>
        /// Per operation usually only one of these is non-empty, so both are private and read
        /// through the guarded properties below.
        /// </summary>
        private readonly Guid masterRecordId;
        private readonly Guid recordId;
        /// <summary>
        /// Null for entry-level operations, because the constructor returns before parsing when the
        /// property name is blank.
        /// </summary>
        public readonly PropertyMetaData PropertyMetaData;
        public readonly object PropertyValue;

        public Guid RecordId
        {
            get
            {
                // Under a debugger a wrong access throws at once, in addition to the G2Debug check
                // below, so the offending caller shows up on the stack.
                if (Debugger.IsAttached && !IsReferringToRecord(this))
                    throw new InvalidOperationException("Cannot access RecordId on a MasterRecord-Operation");

                G2Debug.Require(IsReferringToRecord(this));
                return recordId;
            }
        }

        public Guid MasterRecordId
        {
            get
            {
                // A record creation is the only record operation allowed to read the master ID,
                // matching the constructor rule that lets such an operation carry both IDs.
                Boolean canBeReadHere = IsReferringToMasterRecord(this) || IsReferringToRecord(this) && Type == OperationType.CREATE_ENTRY;

                if (Debugger.IsAttached && !canBeReadHere)
                    throw new InvalidOperationException("Cannot access RecordId on a MasterRecord-Operation");

                G2Debug.Require(canBeReadHere);
                return masterRecordId;
            }
        }

        /// <summary>
        /// Copied from the property delta's IsDeliberateTypeChange in OperationStreamFromDelta;
        /// only single-valued CHANGE_PROPERTY operations built there get it set, every other
        /// operation keeps false.
        /// </summary>
        public Boolean IsDeliberatePropertyTypeChange { get; internal set; }

        public static Boolean IsReferringToMasterRecord(RepositoryOperation operation)
        {
            // TEMPLATE is the entry kind MakeMasterRecordOperation assigns, so this is true
            // exactly for master record operations.
            return operation.EntryType == EntryType.TEMPLATE;
        }

        public static Boolean IsReferringToRecord(RepositoryOperation operation)
        {
            return operation.EntryType == EntryType.RECORD;
        }

        /// <summary>
        /// Relies on the numeric order of OperationType: every member whose value is at or above
        /// CHANGE_PROPERTY counts as a property operation, so the position of a new enum member
        /// decides how it is classified.
        /// </summary>
        public static Boolean IsReferringToProperty(RepositoryOperation operation)
        {
            return (Int32) operation.Type >= (Int32) OperationType.CHANGE_PROPERTY;
        }

        public static Boolean IsEntryCreation(RepositoryOperation operation)
        {
            return operation.Type == OperationType.CREATE_ENTRY;
        }

        public static Boolean IsEntryDeletion(RepositoryOperation operation)
        {
            return operation.Type == OperationType.DELETE_ENTRY;
        }

        /// <summary>
        /// Matches what RemoveProperties emits: a CHANGE_PROPERTY carrying NIL.
        /// </summary>
        public static Boolean IsPropertyDeletion(RepositoryOperation operation)
        {
            return IsReferringToProperty(operation) && operation.PropertyValue == NIL;
        }

        /// <summary>
        /// Compares the bare Name, not NameWithMetaData, so metadata attached to DefersTo_ does not
        /// affect the match.
        /// </summary>
        public static Boolean IsDefereeChange(RepositoryOperation operation)
        {
            return IsReferringToProperty(operation) && operation.PropertyMetaData.Name == "DefersTo_";
        }

        #region Converting Repository-Deltas to Operation-Streams

        public override String ToString()
        {
            // Strings are kept out of the enumerable branch; otherwise a string value would be
            // printed character by character, e.g. "ab" as "a, b".
            var valueStr = String.Empty;
            // The value of a set property (a record's Tags_, a set of numbers) is its collection;
            // its values are written, not the collection's type name.
            if (IsReferringToProperty(this))
                valueStr = PropertyValue == NIL ? "NIL"
                         : PropertyValue is System.Collections.IEnumerable && !(PropertyValue is String) ? String.Join(", ", ((System.Collections.IEnumerable) PropertyValue).Cast<Object>())
                         : PropertyValue.ToString();

            // One fixed-width line per operation: type padded to 25, the targeted ID to 36 (the
            // length of a Guid in its default format), name with metadata to 12, then the value.
            // Entry operations have no metadata and print an empty value column.
            return String.Format("{0,-25} {1,-36} {2,-12} {3}",
                                 Type,
                                 IsReferringToRecord(this) ? RecordId : MasterRecordId,
                                 PropertyMetaData != null ? PropertyMetaData.NameWithMetaData : String.Empty,
                                 valueStr
                );
        }

        /// <summary>
        /// Emits, per master record, its CREATE_ENTRY followed by one CHANGE_PROPERTY per hidden
        /// and per ordinary property; a master record with one hidden and two ordinary properties
        /// yields four operations. The list is built eagerly.
        /// </summary>
        public static IEnumerable<RepositoryOperation> CreateMasterRecords(IEnumerable<MasterRecord> masterRecords)
        {
            G2Debug.AssertNotNull(masterRecords);

            var Result = new List<RepositoryOperation>();
            foreach (var masterRecord in masterRecords)
            {
                Result.Add(MakeMasterRecordOperation(OperationType.CREATE_ENTRY, masterRecord.ID_));
                Result.AddRange(masterRecord.HiddenProperties.Select(hiddenProperty => SetProperty(masterRecord, hiddenProperty)));
                Result.AddRange(masterRecord.Properties.        Select(property      => SetProperty(masterRecord, property)));
            }

            return Result;
        }

        public static IEnumerable<RepositoryOperation> DeleteMasterRecords(IEnumerable<MasterRecord> masterRecords)
        {
            G2Debug.AssertNotNull(masterRecords);
            // Deferred: the Select runs only when the result is enumerated, for example by
            // AddRange in OperationStreamFromDelta, while the assert above runs at call time.
            return masterRecords.Select(template => MakeMasterRecordOperation(OperationType.DELETE_ENTRY, template.ID_));
        }

        /// <summary>
        /// Carries the property's current value and its name with metadata; the constructor parses
        /// that string back into PropertyMetaData.
        /// </summary>
        public static RepositoryOperation SetProperty(MasterRecord masterRecord, IProperty property)
        {
            return MakeMasterRecordOperation(OperationType.CHANGE_PROPERTY, masterRecord.ID_, property.MetaData.NameWithMetaData, property.Value);
        }

        public static IEnumerable<RepositoryOperation> AddProperties(MasterRecord masterRecord, IEnumerable<IProperty> properties)
        {
            G2Debug.AssertNotNull(masterRecord);
            G2Debug.AssertNotNull(properties);
            return properties.Select(p => SetProperty(masterRecord, p));
        }

        public static IEnumerable<RepositoryOperation> RemoveProperties(MasterRecord masterRecord, IEnumerable<IProperty> properties)
        {
            G2Debug.AssertNotNull(properties);
            // Removal is encoded as CHANGE_PROPERTY with NIL, which Apply turns into
            // ResetPropertyToDefault on the master record.
            return properties.Select(property => MakeMasterRecordOperation(OperationType.CHANGE_PROPERTY, masterRecord.ID_, property.MetaData.NameWithMetaData, NIL));
        }

        public static IEnumerable<RepositoryOperation> AddValuesToSetProperty(MasterRecord masterRecord, IProperty property, IEnumerable<Object> valuesToAdd)
        {
            G2Debug.AssertNotNull(masterRecord);
            G2Debug.AssertNotNull(valuesToAdd);
            // One operation per value: adding three values yields three ADD_TO_SET_PROPERTY
            // operations, each carrying a single value, never the whole set.
            return valuesToAdd.Select(value => MakeMasterRecordOperation(OperationType.ADD_TO_SET_PROPERTY, masterRecord.ID_, property.MetaData.NameWithMetaData, value));
        }

        public static IEnumerable<RepositoryOperation> RemoveValuesFromSetProperty(MasterRecord masterRecord, IProperty property, IEnumerable<Object> valuesToRemove)
        {
            G2Debug.AssertNotNull(masterRecord);
            G2Debug.AssertNotNull(valuesToRemove);
            return valuesToRemove.Select(value => MakeMasterRecordOperation(OperationType.REMOVE_FROM_SET_PROPERTY, masterRecord.ID_, property.MetaData.NameWithMetaData, value));
        }

        /// <summary>
        /// Unlike master records, only NonDefaultProperties are emitted besides the hidden ones, so
        /// a property still at its default produces no operation.
        /// </summary>
        public static IEnumerable<RepositoryOperation> CreateRecords(IEnumerable<Record> records)
        {
            G2Debug.AssertNotNull(records);

            var Result = new List<RepositoryOperation>();
            foreach (var record in records)
            {
                Result.Add(MakeRecordOperation(OperationType.CREATE_ENTRY, record.ID_));
                Result.AddRange(record.HiddenProperties.       Select(hiddenProperty => SetProperty(record, hiddenProperty)));
                Result.AddRange(record.NonDefaultProperties. Select(property      => SetProperty(record, property)));
            }

            return Result;
        }

        public static IEnumerable<RepositoryOperation> DeleteRecords(IEnumerable<Record> records)
        {
            // The record variants below mirror the master record ones but build operations through
            // MakeRecordOperation, so they target RecordId.
            return records.Select(record => MakeRecordOperation(OperationType.DELETE_ENTRY, record.ID_));
        }

        public static RepositoryOperation SetProperty(Record record, IProperty property)
        {
            return MakeRecordOperation(OperationType.CHANGE_PROPERTY, record.ID_, property.MetaData.NameWithMetaData, property.Value);
        }

        public static IEnumerable<RepositoryOperation> AddProperties(Record record, IEnumerable<IProperty> properties)
        {
            G2Debug.AssertNotNull(record);
            G2Debug.AssertNotNull(properties);
            return properties.Select(p => SetProperty(record, p));
        }

        public static IEnumerable<RepositoryOperation> RemoveProperties(Record record, IEnumerable<IProperty> properties)
        {
            return properties.Select(property => MakeRecordOperation(OperationType.CHANGE_PROPERTY, record.ID_, property.MetaData.NameWithMetaData, NIL));
        }

        public static IEnumerable<RepositoryOperation> AddValuesToSetProperty(Record record, IProperty property, IEnumerable<Object> valuesToAdd)
        {
            return valuesToAdd.Select(value => MakeRecordOperation(OperationType.ADD_TO_SET_PROPERTY, record.ID_, property.MetaData.NameWithMetaData, value));
        }

        public static IEnumerable<RepositoryOperation> RemoveValuesFromSetProperty(Record record, IProperty property, IEnumerable<Object> valuesToRemove)
        {
            return valuesToRemove.Select(value => MakeRecordOperation(OperationType.REMOVE_FROM_SET_PROPERTY, record.ID_, property.MetaData.NameWithMetaData, value));
        }

        /// <summary>
        /// Builds the stream in a fixed order: template creations, template deletions, then for
        /// each modified template its removed properties, added properties and changed properties;
        /// records follow in the same pattern. Apply re-sorts the stream, so this order holds only
        /// for callers that consume the list directly.
        /// </summary>
        public static IEnumerable<RepositoryOperation> OperationStreamFromDelta(RepositoryDelta delta)
        {
            var OperationStream = new List<RepositoryOperation>();
            // create operations for templates
            var TemplatesDelta = delta.TemplatesDelta;

            OperationStream.AddRange(CreateMasterRecords(TemplatesDelta.AddedElements));
            OperationStream.AddRange(DeleteMasterRecords(TemplatesDelta.RemovedElements));

            foreach (var ModifiedTemplate in TemplatesDelta.ModifiedElements)
            {
                var Template = ModifiedTemplate.Container;

                OperationStream.AddRange(RemoveProperties(Template, ModifiedTemplate.RemovedElements));
                OperationStream.AddRange(AddProperties(Template, ModifiedTemplate.AddedElements));

                foreach (var ModifiedProperty in ModifiedTemplate.ModifiedElements)
                {
                    var Property = ModifiedProperty.Container;

                    // Property deltas are expected to be flat: a changed property reports added
                    // and removed values, never nested modifications.
                    G2Debug.Require(EnumerableUtil.IsEmpty(ModifiedProperty.ModifiedElements));

                    // for set-properties, we just have to add and remove changes
                    if (Property.IsSetOfValues)
                    {
                        // Only value differences travel: a set going from {a, b} to {b, c} yields
                        // an add of c and a remove of a.
                        OperationStream.AddRange(AddValuesToSetProperty(Template, Property, ModifiedProperty.AddedElements));
                        OperationStream.AddRange(RemoveValuesFromSetProperty(Template, Property, ModifiedProperty.RemovedElements));
                    }
                    else
                    {
                        // A single-valued property is sent whole, carrying the value held by the
                        // delta's container property.
                        var Operation = SetProperty(Template, Property);
                        // Set after construction through the internal setter, since the factories
                        // take no parameter for it.
                        Operation.IsDeliberatePropertyTypeChange = ModifiedProperty.IsDeliberateTypeChange;
                        OperationStream.Add(Operation);
                    }

                }
            }

            // create operations for the data part of the repository
            var RecordsDelta = delta.RecordsDelta;

            // Record operations are appended only after every template operation.
            OperationStream.AddRange(CreateRecords(RecordsDelta.AddedElements));
            OperationStream.AddRange(DeleteRecords(RecordsDelta.RemovedElements));

            foreach (var ModifiedRecord in RecordsDelta.ModifiedElements)
            {
                var Record = ModifiedRecord.Container;

                OperationStream.AddRange(RemoveProperties(Record, ModifiedRecord.RemovedElements));
                OperationStream.AddRange(AddProperties(Record, ModifiedRecord.AddedElements));

                foreach (var ModifiedProperty in ModifiedRecord.ModifiedElements)
                {
                    var Property = ModifiedProperty.Container;
                    G2Debug.Require(EnumerableUtil.IsEmpty(ModifiedProperty.ModifiedElements));
                    // for set-properties, we just have to add and remove changes
                    if (Property.IsSetOfValues)
                    {
                        // Same add-then-remove split as for template set properties.
                        OperationStream.AddRange(AddValuesToSetProperty(Record, Property, ModifiedProperty.AddedElements));
                        OperationStream.AddRange(RemoveValuesFromSetProperty(Record, Property, ModifiedProperty.RemovedElements));
                    }
                    else
                    {
                        var Operation = SetProperty(Record, Property);
                        Operation.IsDeliberatePropertyTypeChange = ModifiedProperty.IsDeliberateTypeChange;
                        OperationStream.Add(Operation);
                    }
                }
            }

            return OperationStream;
        }

        #endregion

        #region Operating on a Repository

        public static VoidResult<IEnumerable<VoidResult>> Apply(Repository target, IEnumerable<RepositoryOperation> operations)
        {
            // ToList copies the sequence into a new list, so the in-place sort in the other
            // overload never reorders the caller's sequence.
            return Apply(target, operations.ToList());
        }

        public static VoidResult<IEnumerable<VoidResult>> Apply(Repository target, List<RepositoryOperation> operations)
        {
            // Sorts the given list in place, so a caller passing a List sees it reordered
            // afterwards.
            G2Debug.AssertNoneNull(target, operations);

            // RepositoryOperationComparer alone decides execution order here; the order in which
            // the stream was built is not relied on.
            operations.Sort(RepositoryOperationComparer.Instance);

            var Results = new List<VoidResult>();
            // Keeps only results whose Information passes Result.ContainsResultInformation, so
            // results without information are left out of the returned list.
            Action<VoidResult> addResultIfIsSignificant = result =>
            {
                if (Result.ContainsResultInformation(result.Information))
                    Results.Add(result);
            };

            // A failing operation does not stop the loop: its result is collected and the next
            // operation runs, and the method still returns success holding all collected results.
            foreach (var operation in operations)
            {
                var isRecordOperation = IsReferringToRecord(operation);
                switch (operation.Type)
                {
                    case OperationType.CREATE_ENTRY:
                        // Creation needs separate helpers per kind, while deletion and the
                        // set-value helpers take either kind of ID and search both kinds
                        // themselves.
                        addResultIfIsSignificant(isRecordOperation ? CreateRecord(target, operation.RecordId)
                                                                   : CreateMasterRecord(target, operation.MasterRecordId));
                        break;
                    case OperationType.DELETE_ENTRY:
                        addResultIfIsSignificant(DeleteEntry(target, isRecordOperation ? operation.RecordId : operation.MasterRecordId));
                        break;
                    case OperationType.CHANGE_PROPERTY:
                        addResultIfIsSignificant(isRecordOperation ? ChangePropertyOnRecord(target, operation.RecordId, operation.PropertyMetaData, operation.PropertyValue)
                                                                   : ChangePropertyOnMasterRecord(target, operation.MasterRecordId, operation.PropertyMetaData, operation.PropertyValue));
                        break;
                    case OperationType.ADD_TO_SET_PROPERTY:
                        addResultIfIsSignificant(AddToSetProperty(target, isRecordOperation ? operation.RecordId : operation.MasterRecordId, operation.PropertyMetaData.Name, operation.PropertyValue));
                        break;
                    case OperationType.REMOVE_FROM_SET_PROPERTY:
                        addResultIfIsSignificant(RemoveFromSetProperty(target, isRecordOperation ? operation.RecordId : operation.MasterRecordId, operation.PropertyMetaData.Name, operation.PropertyValue));
                        break;
                    default:
                        // An unknown type ends processing: later operations are not applied, and
                        // the failure carries the results gathered so far.
                        G2Debug.Fail("Unexpected RepositoryOperation type encountered: '{0}'", operation.Type);
                        return Result.Failure<IEnumerable<VoidResult>>(Results);
                }
            }

            return Result.VoidSuccess<IEnumerable<VoidResult>>(Results);
        }

        private static VoidResult CreateRecord(Repository target, Guid recordId)
        {
            G2Debug.AssertNoneNull(target);

            // Creates a bare record; its properties arrive through later CHANGE_PROPERTY
            // operations. A non-empty list of unadded records means the ID was already present,
            // reported as a success carrying UNADDED_ENTRY.
            var unaddedRecords = target.AddWithoutAssigningDeferee(Record.Authorized.CreateRecord(recordId, "Created by Merge Operation").SingleValue());

            return unaddedRecords.Any() ? Result.VoidSuccess(UNADDED_ENTRY, "Record", recordId) : Result.VoidSuccess();
        }

        private static VoidResult CreateMasterRecord(Repository target, Guid masterRecordId)
        {
            G2Debug.AssertNoneNull(target, masterRecordId);

            // Same pattern as CreateRecord, starting from a new MasterRecord with only the ID.
            var unaddedMasterRecords = target.AddWithoutAssigningDeferee(new MasterRecord(masterRecordId).SingleValue());

            return unaddedMasterRecords.Any() ? Result.VoidSuccess(UNADDED_ENTRY, "Master Record", masterRecordId) : Result.VoidSuccess();
        }

        /// <summary>
        /// Tries the ID as a record first, then as a master record. An empty result from
        /// RemoveRecords ends with success; otherwise RemoveMasterRecords is tried, and only when
        /// that too returns an ID does the call fail with a message naming the repository.
        /// </summary>
        private static VoidResult DeleteEntry(Repository target, Guid recordId)
        {
            G2Debug.AssertNotNull(target);
            G2Debug.Require(recordId != Guid.Empty);

            var removedRecordId = target.RemoveRecords(recordId.SingleValue()).SingleOrDefault();
            if (removedRecordId == Guid.Empty)
                return Result.VoidSuccess();

            var removedMasterRecordId = target.RemoveMasterRecords(recordId.SingleValue()).SingleOrDefault();
            if (removedMasterRecordId == Guid.Empty)
                return Result.VoidSuccess();

            return Result.Failure("The entry with the ID '{0}' could not be removed from repository '{1}' because it did not exist on it.", recordId, target.Info.Name);
        }

        private static VoidResult ChangePropertyOnRecord(Repository target, Guid recordId, PropertyMetaData propertyMetaData, Object propertyValue)
        {
            // NIL passes this null check because it is a real object.
            G2Debug.AssertNoneNull(target, propertyValue, propertyMetaData);

            var record = target.FindRecord(recordId);
            // The DefersTo_ branch below runs before the NIL check and unboxes the value as a
            // Guid, so a deferee operation must carry a Guid; the cast throws for any other value.
            G2Debug.AssertNotNull(record);

            // special case: changing the deferee
            if (propertyMetaData.Name == "DefersTo_")
                return ChangeDefersToProperty(target, record, (Guid) propertyValue);

            // NIL resets the property to the record's default instead of storing a value.
            if (propertyValue == NIL)
                return record.ResetPropertyToDefault(propertyMetaData.Name);

            Result<IProperty> existingProperty = record.AccessProperty(propertyMetaData.Name);
            // An existing property is overwritten in place through its Set.
            if (existingProperty.IsValid)
                return existingProperty.Payload.Set(propertyValue);

            // A record with a deferee does not get a new local property: the failed access result
            // is converted and returned, so the operation reports failure.
            if (record.Deferee != null)
                return Result.ConvertFailure(existingProperty);

            // Otherwise the property is created from its name with metadata and its value. Access
            // has just failed for this name, so success is ensured rather than handled.
            var addedProperties = record.AddProperties_Internal(DataBackedProperty.Create(propertyMetaData.NameWithMetaData, propertyValue).SingleValue(), PropertyAddMode.ONLY_ADD_NON_EXISTING);
            G2Debug.Ensure(addedProperties.IsValid);
            return Result.VoidSuccess();
        }

        private static VoidResult ChangePropertyOnMasterRecord(Repository target, Guid masterRecordId, PropertyMetaData propertyMetaData, Object propertyValue)
        {
            G2Debug.AssertNoneNull(target, propertyValue, propertyMetaData);

            var masterRecord = target.FindMasterRecord(masterRecordId);
            G2Debug.AssertNotNull(masterRecord);

            // special case: changing the deferee
            if (propertyMetaData.Name == "DefersTo_")
                return ChangeDefersToProperty(target, masterRecord, (Guid) propertyValue);

            if (propertyValue == NIL)
                return masterRecord.ResetPropertyToDefault(propertyMetaData.Name);

            Result<IProperty> existingProperty = masterRecord.AccessProperty(propertyMetaData.Name);
            if (existingProperty.IsValid)
                return existingProperty.Payload.Set(propertyValue);

            // Master records have no deferee check: a missing property is always added, here
            // through the public AddProperties.
            var addedProperties = masterRecord.AddProperties(DataBackedProperty.Create(propertyMetaData.NameWithMetaData, propertyValue).SingleValue(), PropertyAddMode.ONLY_ADD_NON_EXISTING);
            G2Debug.Ensure(addedProperties.HasSucceeded);
            return Result.VoidSuccess();
        }

        private static VoidResult ChangeDefersToProperty(Repository repository, Record target, Guid newDefereeId)
        {
            G2Debug.AssertNoneNull(repository, target);

            // Master records are searched first, then records, so an ID present in both resolves
            // to the master record. A missing deferee fails before anything on the record changes.
            var newDeferee = (PropertyHolder) repository.FindMasterRecord(newDefereeId) ?? repository.FindRecord(newDefereeId);
            if (newDeferee == null)
                return Result.Failure("Could not change property 'DefersTo_' on Record with ID '{0}' to '{1}' because no (Master) Record with that ID was found.", target.ID_, newDefereeId);

            // Assigned before the remove and re-add below, so the record goes back into the
            // repository with its new deferee.
            target.DefersTo_ = newDefereeId;

            // we simply remove and re-add the record as a way to ensure duplicate IDs destroy the deferee change
            var unused = repository.Remove(target.SingleValue());
            var unaddedRecords = repository.Add(target.SingleValue());
            // A duplicate ID on re-add still counts as success but carries the message; the record
            // then stays out of the repository, since it was removed just before.
            return unaddedRecords.Any() ? Result.VoidSuccess("Successfully changed property 'DefersTo_' on Record with ID '{0}', but the record could not be added because it had a duplicate ID", target.ID_)
                                        : Result.VoidSuccess();
        }

        private static VoidResult ChangeDefersToProperty(Repository repository, MasterRecord target, Guid newDefereeId)
        {
            G2Debug.AssertNoneNull(repository, target);

            // DefersTo_ is assigned before any check: Guid.Empty clears the deferee and returns
            // without re-adding, and on the not-found failure below the new value is already
            // assigned.
            target.DefersTo_ = newDefereeId;
            if (newDefereeId == Guid.Empty)
                return Result.VoidSuccess();

            // Only master records qualify as a master record's deferee, unlike the record variant,
            // which also accepts records.
            var masterRecord = repository.FindMasterRecord(newDefereeId);
            if (masterRecord == null)
                return Result.Failure("Could not change property 'DefersTo_' on MasterRecord with ID '{0}' to '{1}' because no Master Record with that ID was found.", target.ID_, newDefereeId);

            // Same remove and re-add as for records, with a duplicate ID on re-add reported as
            // success with a message.
            var unused = repository.Remove(target.SingleValue());
            var unaddedMasterRecords = repository.Add(target.SingleValue());
            return unaddedMasterRecords.Any() ? Result.VoidSuccess("Successfully changed property 'DefersTo_' on MasterRecord with ID '{0}', but the record could not be added because it had a duplicate ID", target.ID_)
                                              : Result.VoidSuccess();
        }

        private static VoidResult AddToSetProperty(Repository target, Guid recordId, String propertyName, Object propertyValue)
        {
            G2Debug.AssertNoneNull(target, propertyValue, propertyName);

            // Searches master records first, then records, so one helper serves both kinds; the
            // single value goes to the named property's Add.
            var propertied = (PropertyHolder) target.FindMasterRecord(recordId) ?? target.FindRecord(recordId);
            G2Debug.AssertNotNull(propertied);
            return propertied.AccessProperty(propertyName).Payload.Add(propertyValue);
        }

        private static VoidResult RemoveFromSetProperty(Repository target, Guid recordId, String propertyName, Object propertyValue)
        {
            G2Debug.AssertNoneNull(target, propertyValue, propertyName);

            var propertied = (PropertyHolder) target.FindMasterRecord(recordId) ?? target.FindRecord(recordId);
            G2Debug.AssertNotNull(propertied);
            // Mirror of AddToSetProperty, passing the single value to the property's Remove.
            return propertied.AccessProperty(propertyName).Payload.Remove(propertyValue);
        }

        #endregion

        #region Construction

        private static RepositoryOperation MakeRecordOperation(OperationType operationType, Guid recordId)
        {
            // Entry-level operations carry an empty name and NIL, so the constructor leaves
            // PropertyMetaData null.
            return MakeRecordOperation(operationType, recordId, String.Empty, NIL);
        }

        private static RepositoryOperation MakeRecordOperation(OperationType operationType, Guid recordId, String propertyNameWithMetaData, Object propertyValue)
        {
            // Guid.Empty for the master ID satisfies the constructor's check that exactly one ID
            // is given.
            return new RepositoryOperation(operationType, EntryType.RECORD, recordId, Guid.Empty, propertyNameWithMetaData, propertyValue);
        }

        private static RepositoryOperation MakeMasterRecordOperation(OperationType operationType, Guid templateId)
        {
            return MakeMasterRecordOperation(operationType, templateId, String.Empty, NIL);
        }

        private static RepositoryOperation MakeMasterRecordOperation(OperationType operationType, Guid templateId, String propertyNameWithMetaData, Object propertyValue)
        {
            // Guid.Empty for the record ID, so the master ID is the only ID given.
            return new RepositoryOperation(operationType, EntryType.TEMPLATE, Guid.Empty, templateId, propertyNameWithMetaData, propertyValue);
        }

        private RepositoryOperation(OperationType operationType, EntryType entryType, Guid recordId, Guid masterRecordId, String propertyNameWithMetaData, Object propertyValue)
        {
            Type = operationType;
            EntryType = entryType;

            var recordIdGiven = recordId != Guid.Empty;
            var masterRecordIdGiven = masterRecordId != Guid.Empty;

            // Exactly one ID must be non-empty, except for a record CREATE_ENTRY, which may carry
            // both. For example, a record ID with an empty master ID passes through the XOR, and
            // two empty IDs fail.
            G2Debug.Require((Type == OperationType.CREATE_ENTRY && EntryType == EntryType.RECORD && recordIdGiven && masterRecordIdGiven) || recordIdGiven ^ masterRecordIdGiven);

            this.recordId = recordId;
            this.masterRecordId = masterRecordId;
            PropertyValue = propertyValue;

            // Skipping the parse for blank names is what lets entry-level operations exist without
            // metadata.
            if (propertyNameWithMetaData.IsNullOrWhiteSpace())
                return;

            var property = PropertyMetaData.Parse(propertyNameWithMetaData);
            // An unparsable name still yields metadata, created as invalid from the raw text
            // prefixed with SanitizedPropertyName_, so the operation is still built and ToString
            // can print its name.
            PropertyMetaData = property.IsValid ? property.Payload : PropertyMetaData.CreateInvalid(String.Format("SanitizedPropertyName_{0}", propertyNameWithMetaData));
        }

        #endregion
    }
}
