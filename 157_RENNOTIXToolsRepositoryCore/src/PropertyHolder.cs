using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// An entry of a repository: an ID, code-backed properties (members such as Hint_ or
    /// DefersTo_, the "hidden" properties) and data-backed properties. A holder may defer to
    /// another holder (its deferee, e.g. a template): every data property it does not set itself
    /// reads the deferee's value. Own data properties are written to JSON as name/value pairs
    /// beside the members.
    /// </summary>
    public abstract class PropertyHolder : INotifyPropertyChanged
    {
        private readonly List<IProperty> codeBackedProperties = new List<IProperty>();
        private readonly List<IDataBackedProperty> dataBackedProperties = new List<IDataBackedProperty>();
        private PropertyHolder deferee;

        public event PropertyChangedEventHandler PropertyChanged;

        protected PropertyHolder(Guid id)
        {
            ID_ = id;

            RegisterCodeBackedProperties(new CodeBackedProperty<Guid>("DefersTo_", v => DefersTo = v, () => DefersTo));
        }

        [JsonProperty(Required = Required.Always)]
        public Guid ID_ { get; private set; }

        /// <summary>
        /// The ID of the deferee; kept when the deferee itself is not known (yet).
        /// </summary>
        public Guid DefersTo { get; set; }

        public PropertyHolder Deferee
        {
            get { return deferee; }
            protected set
            {
                if (deferee != null)
                    deferee.PropertyChanged -= OnDefereePropertyChanged;

                deferee = value;
                if (deferee != null)
                {
                    DefersTo = deferee.ID_;
                    deferee.PropertyChanged += OnDefereePropertyChanged;
                }

                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The first master record up the chain of deferees.
        /// </summary>
        public virtual MasterRecord Master
        {
            get { return deferee as MasterRecord ?? (deferee != null ? deferee.Master : null); }
        }

        public virtual MasterRecord FindMaster()
        {
            return Master;
        }

        /// <summary>
        /// The code-backed properties (members).
        /// </summary>
        public IEnumerable<IProperty> HiddenProperties
        {
            get { return codeBackedProperties.ToList(); }
        }

        /// <summary>
        /// The data-backed properties set on this holder itself.
        /// </summary>
        public IEnumerable<IProperty> NonDefaultProperties
        {
            get { return dataBackedProperties.Cast<IProperty>().ToList(); }
        }

        /// <summary>
        /// All data-backed properties: the own ones, then those read from the deferee.
        /// </summary>
        public IEnumerable<IProperty> Properties
        {
            get
            {
                var result = NonDefaultProperties.ToList();
                if (deferee != null)
                {
                    foreach (var inherited in deferee.Properties)
                    {
                        if (FindOwn(inherited.Name) == null && FindCodeBacked(inherited.Name) == null)
                            result.Add(CreateDefault(inherited));
                    }
                }
                return result;
            }
        }

        private IProperty CreateDefault(IProperty inherited)
        {
            var asDefault = inherited as DefaultProperty;
            return asDefault != null
                ? new DefaultProperty(asDefault, this)
                : new DefaultProperty((IDataBackedProperty)inherited, this);
        }

        private IDataBackedProperty FindOwn(string name)
        {
            return dataBackedProperties.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// The data property that gives this holder the value of a name: its own or a deferee's.
        /// </summary>
        private IDataBackedProperty FindDataBacked(string name)
        {
            return FindOwn(name) ?? (deferee != null ? deferee.FindDataBacked(name) : null);
        }

        private IProperty FindCodeBacked(string name)
        {
            return codeBackedProperties.FirstOrDefault(p => p.Name == name);
        }

        public Result<IProperty> AccessProperty(string name)
        {
            G2Debug.AssertHasValue(name);

            var property = FindCodeBacked(name) ?? FindOwn(name);
            if (property != null)
                return Result.Success(property);

            if (deferee != null)
            {
                var inherited = deferee.AccessProperty(name);
                if (inherited.IsValid && (inherited.Payload is IDataBackedProperty || inherited.Payload is DefaultProperty))
                    return Result.Success(CreateDefault(inherited.Payload));
            }

            return Result.Failure("The property '{0}' does not exist on '{1}'.", name, ID_);
        }

        /// <summary>
        /// Drops the own value of a data property, so that the deferee's value shows again.
        /// </summary>
        public VoidResult ResetPropertyToDefault(string name)
        {
            var own = FindOwn(name);
            if (own == null)
                return Result.Failure("The property '{0}' on '{1}' has no value of its own to reset.", name, ID_);

            RemoveOwn(own);
            RaisePropertyChanged(name);
            return Result.VoidSuccess();
        }

        protected void RegisterCodeBackedProperties(params IProperty[] properties)
        {
            RegisterCodeBackedProperties((IEnumerable<IProperty>)properties);
        }

        protected void RegisterCodeBackedProperties(IEnumerable<IProperty> properties)
        {
            G2Debug.AssertNotNull(properties);

            foreach (var property in properties)
            {
                codeBackedProperties.RemoveAll(p => p.Name == property.Name);
                codeBackedProperties.Add(property);
                property.PropertyChanged += OnPropertyValueChanged;
            }
        }

        /// <summary>
        /// Adds copies of the given properties. The information of a failed result holds the
        /// properties that were not added.
        /// ONLY_ADD_NON_EXISTING skips a property whose name exists (a failure);
        /// OVERWRITE_IF_DIFFERENT_TYPE also replaces one of another type; APPLY_TEMPLATE does the
        /// same but keeps one of the same type without failing; OVERWRITE_ALWAYS replaces any.
        /// Code-backed properties are never replaced.
        /// </summary>
        protected internal VoidResult<IEnumerable<IDataBackedProperty>> AddProperties_Internal(
            IEnumerable<IDataBackedProperty> properties, PropertyAddMode mode)
        {
            G2Debug.AssertNotNull(properties);

            var unadded = new List<IDataBackedProperty>();
            var added = false;
            foreach (var property in properties.ToList())
            {
                var existing = FindOwn(property.Name);
                if (FindCodeBacked(property.Name) != null)
                {
                    unadded.Add(property);
                    continue;
                }

                if (existing != null)
                {
                    var sameType = existing.ValueType == property.ValueType && existing.IsSetOfValues == property.IsSetOfValues;
                    var replace = mode == PropertyAddMode.OVERWRITE_ALWAYS ||
                                  (!sameType && (mode == PropertyAddMode.OVERWRITE_IF_DIFFERENT_TYPE || mode == PropertyAddMode.APPLY_TEMPLATE));
                    if (!replace)
                    {
                        if (mode != PropertyAddMode.APPLY_TEMPLATE)
                            unadded.Add(property);
                        continue;
                    }

                    RemoveOwn(existing);
                }

                var copy = property.CloneTyped();
                dataBackedProperties.Add(copy);
                copy.PropertyChanged += OnPropertyValueChanged;
                added = true;
            }

            if (added)
                RaisePropertyChanged(string.Empty);

            return unadded.Any()
                ? (VoidResult<IEnumerable<IDataBackedProperty>>)Result.Failure<IEnumerable<IDataBackedProperty>>(unadded)
                : Result.VoidSuccess<IEnumerable<IDataBackedProperty>>();
        }

        /// <summary>
        /// Removes own data properties. The information of a failed result holds the names that
        /// were not removed (code-backed or unknown ones).
        /// </summary>
        protected internal VoidResult<IEnumerable<string>> RemoveProperties_Internal(IEnumerable<string> propertyNames)
        {
            G2Debug.AssertNotNull(propertyNames);

            var unremoved = new List<string>();
            var removed = false;
            foreach (var name in propertyNames.ToList())
            {
                var own = FindOwn(name);
                if (own == null)
                {
                    unremoved.Add(name);
                    continue;
                }

                RemoveOwn(own);
                removed = true;
            }

            if (removed)
                RaisePropertyChanged(string.Empty);

            return unremoved.Any()
                ? (VoidResult<IEnumerable<string>>)Result.Failure<IEnumerable<string>>(unremoved)
                : Result.VoidSuccess<IEnumerable<string>>();
        }

        /// <summary>
        /// Makes the data properties follow a template's: properties the template lacks are
        /// removed, missing ones and ones of another type are copied from it, and ones of the same
        /// type keep their value.
        /// </summary>
        protected internal VoidResult ApplyProperties_Internal(PropertyHolder template)
        {
            G2Debug.AssertNotNull(template);

            var templateProperties = template.Properties.ToList();
            var names = new HashSet<string>(templateProperties.Select(p => p.Name));
            var removal = RemoveProperties_Internal(dataBackedProperties.Where(p => !names.Contains(p.Name)).Select(p => p.Name));

            var copies = templateProperties.Select(p => template.FindDataBacked(p.Name));
            var addition = AddProperties_Internal(copies, PropertyAddMode.APPLY_TEMPLATE);

            return removal.HasSucceeded && addition.HasSucceeded
                ? Result.VoidSuccess()
                : (VoidResult)Result.Failure("Applying the properties of '{0}' to '{1}' FAILED.", template.ID_, ID_);
        }

        private void RemoveOwn(IDataBackedProperty property)
        {
            property.PropertyChanged -= OnPropertyValueChanged;
            dataBackedProperties.Remove(property);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnPropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(((IProperty)sender).Name);
        }

        /// <summary>
        /// A change on the deferee shows here unless this holder has its own value.
        /// </summary>
        private void OnDefereePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                RaisePropertyChanged(e.PropertyName);
                return;
            }

            if (FindOwn(e.PropertyName) == null && FindCodeBacked(e.PropertyName) == null)
                RaisePropertyChanged(e.PropertyName);
        }

        #region JSON

        /// <summary>
        /// The data properties as JSON name/value pairs, filled only while (de)serializing.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> JsonDataProperties { get; set; }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            var settings = Storage.Settings;
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = settings.converters });
            var properties = settings.DefaultPropertySerializationMode == Storage.DefaultPropertySerializationMode.INLINE
                ? Properties
                : NonDefaultProperties;

            JsonDataProperties = new Dictionary<string, JToken>();
            foreach (var property in properties)
            {
                object value = property.Value;
                if (property.MetaData.IsResource && settings.ResourceReferenceSerializationMode == Storage.ResourceReferenceSerializationMode.RUNTIME_RESOURCE_ID)
                {
                    var runtimeId = property.ValueAsPlatformSpecificRuntimeResourceID(settings.Platform);
                    if (runtimeId.IsValid)
                        value = runtimeId.Payload.AsULong;
                }

                JsonDataProperties[property.MetaData.NameWithMetaData] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
            }
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            JsonDataProperties = null;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (JsonDataProperties == null)
                return;

            var properties = new List<IDataBackedProperty>();
            foreach (var pair in JsonDataProperties)
            {
                var jsonValue = pair.Value as JValue;
                var property = DataBackedProperty.Create(pair.Key, jsonValue != null ? jsonValue.Value : pair.Value);
                if (property != null)
                    properties.Add(property);
            }

            JsonDataProperties = null;
            AddProperties_Internal(properties, PropertyAddMode.ONLY_ADD_NON_EXISTING);
        }

        #endregion
    }
}
