/*
 * MasterRecord is a repository entry whose identity is its Guid ID, and which may defer to another
 * master record for its data. Equality and hashing use only that ID, and the hash is cached when
 * the record is built. JSON serialization is opt-in: the serializer passes the ID to the
 * constructor, then fills Name_, Version_ and DefersTo_ through their setters. Version_ is also
 * registered with the inherited property system, so it can be read and written like any other
 * property.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENNOTIX.Tools.Repository.Core
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [System.Diagnostics.DebuggerDisplay("{Name_} : {MasterRecordType} ({ID_})")]
    public class MasterRecord : PropertyHolder, IRepositoryEntry, IEquatable<MasterRecord>
    {
        /// <summary>
        /// Cached from the ID in the constructor; this stays consistent with Equals, which compares
        /// only ID_.
        /// </summary>
        private readonly int hashCode;
        private string name;

        /*
         * NOTE: This constructor will be called by the serializer
         * during deserialization
         */
        [JsonConstructor]
        public MasterRecord(Guid ID_) : base(ID_)
        {
            hashCode = ID_.GetHashCode();

            Version_ = new Version(0, 0, 0, 0);

            // The lambdas route property-system reads and writes straight to the Version_
            // auto-property, so both views share one value.
            RegisterCodeBackedProperties(
                new CodeBackedProperty<Version>(
                    "Version_",
                    v =>
                    {
                        Version_ = v;
                    },
                    () =>
                    {
                        return Version_;
                    })
                );
        }

        /// <summary>
        /// The chained constructor gives this record a fresh random ID, so it is never equal to its
        /// deferee.
        /// </summary>
        public MasterRecord(MasterRecord deferee) : this()
        {
            AssignDeferee(deferee);
        }

        public MasterRecord() : this(Guid.NewGuid())
        {
        }

        [JsonProperty(Required = Required.Always)]
        public string Name_
        {
            get
            {
                return name;
            }
            set
            {
                // Null becomes an empty string. The change notification is raised even when the
                // value is unchanged.
                name = value ?? string.Empty;
                RaisePropertyChanged("Name_");
            }
        }

        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(VersionConverter))]
        public Version Version_ { get; set; } 
        /// <summary>
        /// Json.NET calls this ShouldSerialize method, so Version_ is written only when the
        /// deployment target is STORAGE.
        /// </summary>
        public bool ShouldSerializeVersion_()
        {
            return Storage.Settings.Target == Storage.DeploymentTarget.STORAGE;
        }

        [Obsolete("This property must only be used by JSON.net. Use AssignDeferee() instead.")]
        [JsonProperty(Required = Required.Default)]
        public Guid DefersTo_
        {
            get
            {
                return DefersTo;
            }
            set
            {
                // Writes the inherited DefersTo, then raises a change under this property's name.
                DefersTo = value;
                RaisePropertyChanged("DefersTo_");
            }
        }

        public EntryType Type
        {
            get { return EntryType.TEMPLATE; }
        }

        /// <summary>
        /// Returns the deferee as a master record, or this if there is none
        /// </summary>
        public override MasterRecord Master
        {
            get
            {
                // Falls back to this record when there is no deferee or the deferee is not a
                // MasterRecord.
                return Deferee as MasterRecord ?? this;
            }
        }

        public override MasterRecord FindMaster()
        {
            return Master;
        }

        /// <summary>
        /// Adds the given properties according to the given mode.
        /// </summary>
        /// <param name="properties">The properties to add</param>
        /// <param name="mode">Defaults to <code>PropertyAddMode.ONLY_ADD_NON_EXISTING</code></param>
        public VoidResult<IEnumerable<IDataBackedProperty>> AddProperties(IEnumerable<IDataBackedProperty> properties,
            PropertyAddMode mode = PropertyAddMode.ONLY_ADD_NON_EXISTING)
        {
            G2Debug.AssertNotNull(properties);
            return AddProperties_Internal(properties, mode);
        }

        public VoidResult<IEnumerable<string>> RemoveProperties(IEnumerable<string> propertyNames)
        {
            G2Debug.AssertNotNull(propertyNames);
            return RemoveProperties_Internal(propertyNames);
        }

        public void AssignDeferee(MasterRecord deferee)
        {
            Deferee = deferee;
        }

        public static void AssignDeferee(MasterRecord candidate, MasterRecord deferee)
        {
            // Only the candidate is asserted; the deferee is passed on as is, even if null.
            G2Debug.AssertNoneNull(candidate);
            candidate.AssignDeferee(deferee);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Runtime types must match exactly, so a subclass instance with the same ID is not
            // equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((MasterRecord)obj);
        }

        public bool Equals(MasterRecord other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return ID_.Equals(other.ID_);
        }

        public static bool operator ==(MasterRecord left, MasterRecord right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is; otherwise it calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(MasterRecord left, MasterRecord right)
        {
            return !Equals(left, right);
        }

        public static class Authorized
        {
            public static MasterRecord CreateMasterRecord(Guid id, string name)
            {
                // Unlike the parameterless constructor, this keeps the caller's ID and sets the
                // name in one step.
                return new MasterRecord(id) { Name_ = name };
            }
        }
    }
}
