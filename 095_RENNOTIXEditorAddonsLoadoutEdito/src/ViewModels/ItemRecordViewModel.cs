/*
 * Wraps a repository Record for display in the loadout editor and supplies static predicates and
 * text filters that classify and search records. Instance properties read record fields or named
 * properties, and a failed lookup becomes an empty string. The predicates build on each other:
 * IsItemRecord gates IsFirearm, IsContainer and IsProp, and the weapon checks add enum lookups of
 * EquipAbility and HolsterAbility resolved through the type system. Filter and
 * FilterOutfitAndItems split an expression on spaces, tabs or newlines, and every token must match
 * at least one searched field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.Addons.LoadoutEditor.ViewModels
{
    [DebuggerDisplay("{CommonName}")]
    public class ItemRecordViewModel:ViewModelBase<ItemRecordViewModel, Record>
    {

        /// <summary>
        /// record must not be null; the base class holds it as model, which every property reads.
        /// </summary>
        public ItemRecordViewModel(Record record) : base(record) {
            G2Debug.AssertNotNull(record);
        }

        public string RecordType {
            get {
                return model.MasterRecordType;
            }
        }

        public Record Record {
            get {
                return model;
            }
        }

        /// <summary>
        /// Title, Category and CommonName go through GetRecordPropertyOrEmptyString, so a missing
        /// or non-string property shows as an empty string instead of failing.
        /// </summary>
        public string Title {
            get {
                return GetRecordPropertyOrEmptyString(model, "Title");
            }
        }

        public string Category {
            get {
                return GetRecordPropertyOrEmptyString(model, "Category");
            }
        }

        public string CommonName {
            get {
                return GetRecordPropertyOrEmptyString(model, "CommonName");
            }
        }

        public Guid Id {
            get {
                return model.ID_;
            }
        }

        public string Hint {
            get {
                return model.Hint_;
            }
        }

        public string RepositoryIdString {
            get {
                return model.ID_.ToString();
            }
        }

        /// <summary>
        /// Joins the tags with a comma and a space, e.g. the tags Firearm and Pistol give "Firearm,
        /// Pistol".
        /// </summary>
        public string TagsString {
            get {
                return string.Join(", ", this.model.Tags_);
            }
        }

        /// <summary>
        /// Resolves an enum-typed property to its member name: it reads the property, requires enum
        /// metadata and a numeric value, loads the dynamic type named by the first metadata
        /// parameter, and maps the number through NameForValue. Each failing step returns an empty
        /// string, which callers compare against specific names.
        /// </summary>
        private static string GetRecordEnumStringValue(Record model, string propertyName) {
            RENNOTIX.Tools.Base.Result<IProperty> propertyResult = model.AccessProperty(propertyName);
            if (propertyResult.HasFailed) {
                return string.Empty;
            }
            IProperty property = propertyResult.Payload;

            if (!property.MetaData.IsEnum) {
                return string.Empty;
            }
            Result<decimal> valueResult = property.ValueAsNumber();
            if (valueResult.HasFailed) {
                return string.Empty;
            }

            // The type resource path is built from the first metadata parameter; First throws if
            // Parameters is empty.
            string typePath = "[modules:/" + property.MetaData.Parameters.First() + ".class].pc_typeinfo";
            ResourceID typeRid = new ResourceID(typePath);

            RENNOTIX.Tools.TypeSystem.DynamicType type = RENNOTIX.Tools.Editor.Model.TypeInfoManager.GetDynamicType(typeRid);
            var enumType = type as RENNOTIX.Tools.TypeSystem.EnumType;
            if (enumType == null) {
                return string.Empty;
            } else {
                return enumType.NameForValue((uint)propertyResult.Payload.ValueAsNumber().Payload);
            }
        }

        /// <summary>
        /// Two-stage lookup: the property must exist and its value must convert to a string, and
        /// either failure yields an empty string.
        /// </summary>
        private static string GetRecordPropertyOrEmptyString(Record model, string propertyName)
        {
            RENNOTIX.Tools.Base.Result<IProperty> propertyResult = model.AccessProperty(propertyName);
            if (propertyResult.HasFailed)
            {
                return string.Empty;
            }

            var valueResult = propertyResult.Payload.ValueAsString();
            if (valueResult.HasFailed) {
                return string.Empty;
            }

            return valueResult.Payload;
        }

        public IEnumerable<string> Tags {
            get {
                return model.Tags_;
            }
        }

        public bool ModelFiler(object candidate) {
            return false;
        }


        /// <summary>
        /// Token separators for filter expressions; consecutive separators produce empty tokens in
        /// Split.
        /// </summary>
        private static readonly char[] SEPARATORS = {' ', '\t', '\n'};

        /// <summary>
        /// A container is an item record tagged Container that also allows pickup on release, and
        /// all three conditions must hold.
        /// </summary>
        public static bool IsContainer(Record record) {
            if (!IsItemRecord(record))
            {
                return false;
            }

            if (!record.Tags_.Contains("Container")) {
                return false;
            }

            return EnablePickupOnRelease(record);
        }

        /// <summary>
        /// Reads the boolean EnablePickUpOnRelease property; an absent or non-boolean property
        /// counts as false.
        /// </summary>
        public static bool EnablePickupOnRelease(Record record)
        {
            Result<IProperty> pickUpProperty = record.AccessProperty("EnablePickUpOnRelease");
            if (pickUpProperty.HasFailed)
            {
                return false;
            }

            Result<bool> valueResult = pickUpProperty.Payload.ValueAsBool();
            if (valueResult.HasFailed)
            {
                return false;
            }

            return valueResult.Payload;
        }

        /// <summary>
        /// A record is equippable unless EquipAbility resolves to EA_CANNOT_BE_EQUIPPED; an
        /// unresolved lookup gives an empty string and so counts as equippable.
        /// </summary>
        private static bool EquipableItem(Record record) {
            string value = GetRecordEnumStringValue(record, "EquipAbility");
            return value != "EA_CANNOT_BE_EQUIPPED";
        }

        /// <summary>
        /// Carried and concealed weapons split equippable firearms by HolsterAbility: only
        /// eHolsterTemporarilyOnly is carried, and any other value, including an empty lookup
        /// result, is concealed.
        /// </summary>
        public static bool IsCarriedWeapon(Record record)
        {
            if (!IsFirearm(record)) {
                return false;
            }

            if (!EquipableItem(record)) {
                return false;
            }

            string value = GetRecordEnumStringValue(record, "HolsterAbility");
            return value == "eHolsterTemporarilyOnly";
        }

        public static bool IsConcealedWeapon(Record record)
        {
            if (!IsFirearm(record)) {
                return false;
            }

            if (!EquipableItem(record)) {
                return false;
            }

            string value = GetRecordEnumStringValue(record, "HolsterAbility");
            return value != "eHolsterTemporarilyOnly";
        }

        /// <summary>
        /// True only when HolsterAbility resolves exactly to eCanNotBeHolstered; this check does
        /// not require an item record.
        /// </summary>
        public static bool CanNotBeHolstered(Record record) {
            string value = GetRecordEnumStringValue(record, "HolsterAbility");
            return value == "eCanNotBeHolstered";
        }

        /// <summary>
        /// Requires the Item or Firearm master type plus a Firearm tag.
        /// </summary>
        public static bool IsFirearm(Record record) {
            if (!IsItemRecord(record))
            {
                return false;
            }

            return record.Tags_.Contains("Firearm");
        }

        /// <summary>
        /// Every gate must pass: item record, equippable, holsterable, pickup on release, and at
        /// least one class tag. Example: an equippable, holsterable Melee item with pickup enabled
        /// passes, while the same record tagged only Firearm fails the tag check.
        /// </summary>
        public static bool IsProp(Record record) {
            if (!IsItemRecord(record)) {
                return false;
            }
            if (!EquipableItem(record)) {
                return false;
            }
            if (CanNotBeHolstered(record)) {
                return false;
            }
            if (!EnablePickupOnRelease(record)) {
                return false;
            }

            // Intersect keeps the record's tags that appear in this list, and one shared tag is
            // enough.
            IEnumerable<string> classTag = record.Tags_.Intersect(new[] {
                "Ammo",
                "Gadget",
                "Explosives",
                "Melee",
                "Key",
                "Keycard",
                "Poison",
                "QuestItem",
                "Remote",
                "Tool",
                "_PROTO_DONTUSE"
            });
            return !classTag.IsEmpty();
        }

        public static bool IsItemOrOutfit(Record record)
        {
            return IsItemRecord(record) || IsOutfitRecord(record);
        }

        public static bool IsItemRecord(Record record)
        {
            // Firearm counts as an item master type, so firearm records pass every item gate.
            return (record.MasterRecordType == "Item") || (record.MasterRecordType == "Firearm");
        }

        /// <summary>
        /// Outfits count only when HeroDisguiseAvailable reads true; a missing or non-boolean
        /// property excludes them.
        /// </summary>
        public static bool IsOutfitRecord(Record record)
        {
            if (record.MasterRecordType != "Outfit")
            {
                return false;
            }

            RENNOTIX.Tools.Base.Result<IProperty> heroAvailabe = record.AccessProperty("HeroDisguiseAvailable");
            if (heroAvailabe.HasFailed)
            {
                return false;
            }

            Result<bool> heroValue = heroAvailabe.Payload.ValueAsBool();
            if (heroValue.HasFailed)
            {
                return false;
            }

            return heroValue.Payload;
        }

        /// <summary>
        /// Searches CommonName, Hint, each tag and the repository ID; the cast throws if candidate
        /// is not an ItemRecordViewModel. Example: "pistol silenced" matches only if both tokens
        /// appear somewhere, such as "pistol" in CommonName and "silenced" in a tag.
        /// </summary>
        public static bool FilterOutfitAndItems(object candidate, string filterExpression) {
            ItemRecordViewModel typedCandidate = (ItemRecordViewModel)candidate;

            if (filterExpression.IsNullOrEmpty()) {
                return true;
            }

            string[] filters = filterExpression.Split(SEPARATORS);
            IEnumerable<bool> expressionMatchResults = filters.Select(exp =>
                exp.IsContainedIn(typedCandidate.CommonName) ||
                exp.IsContainedIn(typedCandidate.Hint) ||
                typedCandidate.Tags.Any(tag => exp.IsContainedIn(tag)) ||
                exp.IsContainedIn(typedCandidate.RepositoryIdString)
                );
            // All combines the tokens with AND, while the lambda combines the fields with OR.
            bool overallResult = expressionMatchResults.All(hasBeenMatched => hasBeenMatched);
            return overallResult;
        }

        /// <summary>
        /// A narrower search over CommonName and tags only, with the same rule that every token
        /// must match.
        /// </summary>
        public static bool Filter(object candidate, string filterExpression)
        {
            ItemRecordViewModel typedCandidate = (ItemRecordViewModel)candidate;

            if (filterExpression.IsNullOrEmpty()) {
                return true;
            }

            string[] filters = filterExpression.Split(SEPARATORS);
            IEnumerable<bool> expressionMatchResults = filters.Select(exp =>
                exp.IsContainedIn(typedCandidate.CommonName) ||
                typedCandidate.Tags.Any(tag => exp.IsContainedIn(tag))
             );
            bool overallResult = expressionMatchResults.All(hasBeenMatched => hasBeenMatched);
            return overallResult;
        }

    }
}
