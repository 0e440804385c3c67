using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility.Collections;
using Newtonsoft.Json;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// An item of a repository. It defers to a master record (its template) or to another record
    /// for every property it does not set itself, and has a hint and tags that ignore case.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [System.Diagnostics.DebuggerDisplay("{Hint_} : {MasterRecordType} ({ID_})")]
    public class Record : PropertyHolder, IRepositoryEntry, IEquatable<Record>
    {
        private readonly int hashCode;
        private string hint = string.Empty;
        private bool isAvailableOffline;

        /*
         * NOTE: This constructor will be called by the serializer
         * during deserialization
         */
        [JsonConstructor]
        public Record(Guid ID_) : base(ID_)
        {
            hashCode = ID_.GetHashCode();

            Tags_ = new ObservableSet<string>(StringComparer.OrdinalIgnoreCase);
            Tags_.CollectionChanged += (sender, args) => RaisePropertyChanged("Tags_");

            RegisterCodeBackedProperties(
                new CodeBackedProperty<string>("Hint_", v => Hint_ = v, () => Hint_),
                new CodeBackedProperty<ObservableSet<string>>("Tags_",
                    v =>
                    {
                        var tags = v.ToList();
                        Tags_.Clear();
                        Tags_.AddRange(tags);
                    },
                    () => Tags_),
                new CodeBackedProperty<bool>("IsAvailableOffline_", v => IsAvailableOffline_ = v, () => IsAvailableOffline_));
        }

        public Record(PropertyHolder deferee, string hint, params string[] tags) : this(Guid.NewGuid())
        {
            Hint_ = hint;
            Tags_.AddRange(tags);
            AssignDeferee(deferee);
        }

        [JsonProperty(Required = Required.Default)]
        public string Hint_
        {
            get { return hint; }
            set
            {
                hint = value ?? string.Empty;
                RaisePropertyChanged("Hint_");
            }
        }

        [JsonProperty(Required = Required.Default)]
        public ObservableSet<string> Tags_ { get; private set; }

        [JsonProperty(Required = Required.Default)]
        public Guid DefersTo_
        {
            get { return DefersTo; }
            set
            {
                DefersTo = value;
                RaisePropertyChanged("DefersTo_");
            }
        }

        /// <summary>
        /// Whether the game client keeps the record locally rather than loading it from online
        /// resources.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public bool IsAvailableOffline_
        {
            get { return isAvailableOffline; }
            set
            {
                isAvailableOffline = value;
                RaisePropertyChanged("IsAvailableOffline_");
            }
        }

        public EntryType Type
        {
            get { return EntryType.RECORD; }
        }

        /// <summary>
        /// The name of the master record this record is made from, or null without one.
        /// </summary>
        public string MasterRecordType
        {
            get
            {
                var master = Master;
                return master != null ? master.Name_ : null;
            }
        }

        public void AssignDeferee(PropertyHolder deferee)
        {
            Deferee = deferee;
        }

        /// <summary>
        /// Takes in a record of the same entry made elsewhere: its tags are added, and its own
        /// property values replace those held here.
        /// </summary>
        public void Merge(Record other)
        {
            Tags_.AddRange(other.Tags_);
            IsAvailableOffline_ |= other.IsAvailableOffline_;
            AddProperties_Internal(other.NonDefaultProperties.Cast<IDataBackedProperty>(), PropertyAddMode.OVERWRITE_ALWAYS);
        }

        /// <summary>
        /// The property's value as a string; empty when the property is missing or not readable as one.
        /// </summary>
        public string GetStringValueOrEmptyString(string name)
        {
            var property = AccessProperty(name);
            if (property.HasFailed)
                return string.Empty;
            var value = property.Payload.ValueAsString();
            return value.HasFailed ? string.Empty : value.Payload;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Record)obj);
        }

        public bool Equals(Record other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return ID_.Equals(other.ID_);
        }

        public static bool operator ==(Record left, Record right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Record left, Record right)
        {
            return !Equals(left, right);
        }

        public static class Authorized
        {
            public static Record CreateRecord(Guid id, string hint)
            {
                return new Record(id) { Hint_ = hint };
            }

            public static Record CreateRecord(Guid id, MasterRecord template, string hint)
            {
                var record = new Record(id) { Hint_ = hint };
                record.AssignDeferee(template);
                return record;
            }
        }
    }
}
