/*
 * Shared helpers for repository migration, in four groups. Typed entity-property readers return
 * null when a property is missing or holds another type. LoadDocument loads an entity document
 * only after load-time validation passes, reporting each failure and returning null. Repository
 * helpers read the repository file and map Item token strings to their records. Compare helpers
 * check a record property against an expected value and return false whenever the property cannot
 * be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;

using RENNOTIX.Editor.RepositoryMigration.Models;

using Vector2 = RENNOTIX.Tools.G2Utility.Vector2;

namespace RENNOTIX.Editor.RepositoryMigration
{
    public static class MigrationUtils
    {
        /// <summary>
        /// The as cast means a property holding a non-string value yields null, the same as a
        /// missing property.
        /// </summary>
        public static string GetStringEntityProperty(Entity entity, string propertyName)
        {
            object value;

            if (entity.TryGetPropertyValue(propertyName, out value))   
                return value as string;
            
            return null;
        }

        /// <summary>
        /// Extension form; the as Guid? cast gives null when the stored value is not a Guid.
        /// </summary>
        public static Guid? GetGuidEntityProperty(this Entity entity, string propertyName)
        {
            object value;

            if (entity.TryGetPropertyValue(propertyName, out value))   
                return value as Guid?;
            
            return null;
        }

        public static EntityReference GetEntityReferenceProperty(Entity entity, string propertyName)
        {
            object value;

            if (entity.TryGetPropertyValue(propertyName, out value))   
                return value as EntityReference;
            
            return null;
        }

        /// <summary>
        /// Only values stored as SerializedValue are returned, as their raw Content text; anything
        /// else yields null.
        /// </summary>
        public static string GetSerializedValue(Entity entity, string propertyName)
        {
            object value;

            if (entity.TryGetPropertyValue(propertyName, out value))
            {
                var sValue = value as SerializedValue;
                if (sValue != null)
                    return sValue.Content;
            }

            return null;
        }

        /// <summary>
        /// Resolves an enum property to its numeric value. The stored text must be a
        /// SerializedValue, the property's data type must resolve to an EnumType, and the text must
        /// be non-empty and one of that enum's item names. Otherwise the result is null.
        /// </summary>
        public static uint? GetEnumValue(Entity entity, string propertyName)
        {
            object valueObject;
            if (!entity.TryGetPropertyValue(propertyName, out valueObject))
                return null;

            var value = valueObject as SerializedValue;
            if (value == null)
                return null;

            // The enum type is looked up from the property's declared data type, not from the
            // stored value.
            var dataTypeId = entity.GetPropertyInfo(propertyName).DataTypeID;
            var enumType = TypeInfoManager.GetDynamicType(dataTypeId) as EnumType;
            
            if (enumType == null)
                return null;

            if (value.Content.IsNullOrEmpty())
                return null;

            return enumType.ItemNames.Contains(value.Content)
                ? enumType.ValueForName(value.Content)
                : (uint?)null;
        }

        public static ResourceID GetResourceId(Entity entity, string propertyName)
        {
            object value;

            if (entity.TryGetPropertyValue(propertyName, out value))
            {
                var resId = value as ResourceID;
                return resId;
            }

            return null;
        }

        /// <summary>
        /// Reads the token's m_sName. If the entity exposes a ZTokenIDEntity interface, the name is
        /// read from the referenced entity in the template scene instead of the entity passed in.
        /// </summary>
        public static string RetrieveItemToken(EntityDocument templateScene, Entity tokenEntity)
        {
            var tokenString = tokenEntity;
            var t = tokenEntity.GetExposedInterfaceEntity("ZTokenIDEntity");
            if (t != null)
            {
                tokenString = templateScene.SceneEntity.FindEntity(t.entityID);
            }
            var tagNameProperty = tokenString.GetPropertyValue("m_sName") as string;
            return tagNameProperty;
        }

        /// <summary>
        /// Strips the first character and everything from the last '.' of the type resource's root
        /// parameters. Example: "/foo/bar.ext" has its last '.' at index 8, so Substring(1, 7)
        /// gives "foo/bar". Empty root parameters give an empty string.
        /// </summary>
        public static string GetTemplateSubPath(Entity e)
        {
            var typeResourceID = e.TypeResource.InnermostSourceResourceID.RootParameters;

            if (!typeResourceID.IsEmpty())
            {
                return typeResourceID.Substring(1, typeResourceID.LastIndexOf('.') - 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches all descendants, not just direct children, and returns the first exact name
        /// match in ChildrenRecursive order, or null.
        /// </summary>
        public static Entity FindChildByName(this Entity entity, string name)
        {
            return entity.ChildrenRecursive.FirstOrDefault(childEntity => childEntity.Name == name);
        }

        /// <summary>
        /// Each failure step reports an error and returns null. The steps are a missing file, a
        /// failed Prepare, a failed validation, and a null result from Execute. Errors are
        /// attributed to the document through the surrounding error context.
        /// </summary>
        public static EntityDocument LoadDocument(ResourceID docID)
        {
            using (CurrentErrorMessageContext.BeginContext(docID.AsOrigin()))
            {
                var filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(docID);

                if (!System.IO.File.Exists(filePath))
                {
                    ErrorMessageContextUtil.ReportError(Singleton<CurrentErrorMessageContext>.Instance, Severity.Error, "Unable to load document data.");
                    return null;
                }

                using (var loadOp = new LoadEntityDocumentOperation(null))
                {
                    if (!loadOp.Prepare(docID))
                    {
                        ErrorMessageContextUtil.ReportError(Singleton<CurrentErrorMessageContext>.Instance, Severity.Error, "Unable to load document data.");
                        return null;
                    }

                    // Validation runs on the prepared scene before Execute, so a document that
                    // breaks load-time rules is never fully loaded.
                    var validation = new ValidationRunner(loadOp.Scene, docID, RuleDatabase.LoadTimeRules, Singleton<EntityTypeManager>.Instance.LoadEntityTypes, TypeInfoManager.GetDynamicType);
                    // Validation messages are collected in their own context so they can be
                    // attached to the single "Document contains errors." report.
                    var ctx = new CollectionErrorMessageContext(docID.AsOrigin());

                    if (!validation.IsValid(ctx))
                    {
                        ErrorMessageContextUtil.ReportError(Singleton<CurrentErrorMessageContext>.Instance, Severity.Error, "Document contains errors.", ctx.ErrorMessages);
                        return null;
                    }

                    var document = loadOp.Execute();

                    if (document == null)
                    {
                        ErrorMessageContextUtil.ReportError(Singleton<CurrentErrorMessageContext>.Instance, Severity.Error, "Unable to load document.");
                    }

                    return document;
                }
            }
        }

        /// <summary>
        /// Returns null when the record has no accessible TokenID or its value cannot be read as a
        /// string.
        /// </summary>
        static string ExtractTokenString(Record record)
        {
            var tokenProperty = record.AccessProperty("TokenID");

            if (tokenProperty.HasFailed)
                return null;

            var value = tokenProperty.Payload.ValueAsString();

            if (value.HasSucceeded)
                return value.Payload;

            return null;
        }

        /// <summary>
        /// A null repository gives an empty list, so the mapping built from it is empty.
        /// </summary>
        static IEnumerable<Record> GetItemRecords(Repository repository)
        {
            if (repository == null)
                return new List<Record>();

            var result = repository.Records.Where(e => e.MasterRecordType == "Item");

            return result;
        }

        /// <summary>
        /// The first record per token string wins and later duplicates are skipped. Records without
        /// a readable TokenID are left out.
        /// </summary>
        public static Dictionary<String, Record> GetTokenToRepositoryIdMapping(Repository repository)
        {
            var tokenToRepositoryIdMap = new Dictionary<string, Record>();

            var itemRecords = GetItemRecords(repository);

            foreach (var record in itemRecords)
            {
                var tokenString = ExtractTokenString(record);

                //NOTICE: We only get entities on the ItemKey entity that references
                //the TokenID and not the other way around
                if (tokenString != null && !tokenToRepositoryIdMap.ContainsKey(tokenString))
                    tokenToRepositoryIdMap.Add(tokenString, record);
            }

            return tokenToRepositoryIdMap;
        }

        static string RepositoryFilePath
        {
            get { return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new RENNOTIX.Tools.G2Utility.ResourceID(@"assembly:/Repository/Pro.repo")); }
        }

        /// <summary>
        /// Returns null when reading the repository file fails; callers must check before use.
        /// </summary>
        public static Repository GetRepository()
        {
            var repository = Storage.ReadRepository(RepositoryFilePath);

            if (!repository.HasSucceeded)
                return null;

            return repository.Payload;
        }

        /// <summary>
        /// Returns false when the property is missing, has a null payload, or is not a Vector2
        /// array. Otherwise SequenceEqual needs the same count and order, so [(0,0),(1,2)] does not
        /// match [(1,2),(0,0)].
        /// </summary>
        public static bool CompareVector2Array(Record record, string propertyName, IEnumerable<Vector2> vectors)
        {
            var vectorProperty = record.AccessProperty(propertyName);

            if (vectorProperty.HasFailed)
                return false;

            if (vectorProperty.Payload == null)
                return false;

            var vectorPayload = vectorProperty.Payload.ValueAsArrayOfVector2();

            if (vectorPayload.HasFailed)
                return false;

            var recordVectors = vectorPayload.Payload;

            var same = recordVectors.SequenceEqual(vectors);

            if (same)
                return true;

            return false;
        }

        /// <summary>
        /// Same rules as CompareVector2Array, but for int arrays; {1,2,3} against {1,2} is false
        /// because the counts differ.
        /// </summary>
        public static bool CompareIntArray(Record record, string propertyName, IEnumerable<int> values)
        {
            var intArrayProperty = record.AccessProperty(propertyName);

            if (intArrayProperty.HasFailed)
                return false;

            if (intArrayProperty.Payload == null)
                return false;

            var enumerableInt = intArrayProperty.Payload.ValueAsArrayOfInt();

            if (enumerableInt.HasFailed)
                return false;

            var recordInts = enumerableInt.Payload;

            var same = recordInts.SequenceEqual(values);

            if (same)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false when the property is missing or cannot be converted to T. Otherwise
        /// equality uses the converted value's Equals against the expected value.
        /// </summary>
        public static bool Compare<T>(Record record, string propertyName, T value)
        {
            var property = record.AccessProperty(propertyName);

            if (property.HasFailed)
                return false;
            
            var recordValue = property.Payload.ValueAs<T>();

            if (recordValue.HasFailed)
                return false;

            return recordValue.Payload.Equals(value);
        }
    }
}
