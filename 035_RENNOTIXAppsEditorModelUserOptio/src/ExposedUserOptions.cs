/*
 * Collects the public properties of registered objects into a name-keyed table, each entry pairing
 * a reflection accessor with a cached value. Loading, saving and the string indexer touch only the
 * cache. Gather copies current property values into the cache, and Apply or Commit writes the
 * cache back to the objects. Callers therefore register objects, gather, then edit or load the
 * cache before applying. Properties whose type implements IObservableProperty<T> are handled
 * through that observable's Value instead of being reassigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.Model.UserOptions {
    internal class ExposedUserOptions : IUserOptionsRegistry, IUserCustomizable, IPropertyValueCache {
        /// <summary>
        /// Keys join the registration prefix to the property name, e.g. prefix "Grid." and property
        /// Size give "Grid.Size".
        /// </summary>
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>();

        public void LoadSettings(string prefix, IUserSettings settings) {
            foreach (var entry in properties) {
                PropertyData propertyData = entry.Value;
                object value;
                // A setting missing from the store leaves the cached value, normally the gathered
                // one, as it was.
                if (settings.TryGetSetting(prefix + entry.Key, out value, propertyData.Accessor.Type)) {
                    propertyData.CachedValue = value;
                }
            }
        }

        public void SaveSettings(string prefix, IUserSettings settings) {
            foreach (var entry in properties) {
                PropertyData propertyData = entry.Value;
                // Every cached value is written under the same prefixed key that LoadSettings
                // reads.
                settings.SetUserSetting(prefix + entry.Key, propertyData.CachedValue);
            }
        }

        public object this[string propertyName] {
            // An unknown name throws KeyNotFoundException; assigning changes only the cache until
            // Commit.
            get { return properties[propertyName].CachedValue; }
            set { properties[propertyName].CachedValue = value; }
        }

        public IEnumerable<string> PropertyNames {
            get { return properties.Keys; }
        }

        public Type GetPropertyType(string propertyName) {
            return properties[propertyName].Accessor.Type;
        }

        public IEnumerable<Attribute> GetPropertyAttributes(string propertyName) {
            return properties[propertyName].Attributes;
        }
        public void Commit() {
            Apply();
        }

        public void AddProperties(string prefix, object target) {
            foreach(var pi in target.GetType().GetProperties()) {
                if(!pi.IsIndexed() && pi.IsBrowsable()) {
                    string name = prefix + pi.Name;
                    IPropertyAccessor accessor = CreatePropertyAccessor(target, pi);
                    // Add throws ArgumentException when a prefixed name repeats, e.g. two objects
                    // registered with one prefix that share a property name.
                    properties.Add(name, new PropertyData(pi.GetCustomAttributes(true).Cast<Attribute>(), accessor));
                }
            }
        }

        internal void Apply() {
            foreach(var entry in properties.Values) {
                entry.Accessor.Value = entry.CachedValue;
            }
        }

        /// <summary>
        /// Call after all registrations; properties added later keep a null cache until gathered.
        /// </summary>
        internal void Gather() {
            foreach(var entry in properties.Values) {
                entry.CachedValue = entry.Accessor.Value;
            }
        }

        private static IPropertyAccessor CreatePropertyAccessor(object target, PropertyInfo propertyInfo) {
            // The observable path is chosen when the property's type implements a constructed
            // IObservableProperty<T>; otherwise the property is set directly.
            var observableInterface = propertyInfo.PropertyType.GetInterfaces().FirstOrDefault(IsObservablePropertyInterface);

            if(observableInterface != null) {
                Type[] parameters = observableInterface.GetGenericArguments();
                // T is known only at run time, so the accessor type is built by reflection;
                // IObservableProperty<int> yields ObservablePropertyAccessor<int>.
                Type constructed = typeof(ObservablePropertyAccessor<>).MakeGenericType(parameters);
                var constructor = constructed.GetConstructor(new[] {typeof(object), typeof(PropertyInfo)});
                return (IPropertyAccessor) constructor.Invoke(new object[] {target, propertyInfo});
            }
            return new DirectPropertyAccessor(target, propertyInfo);
        }

        private static bool IsObservablePropertyInterface(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof (IObservableProperty<>);
        }

        private sealed class PropertyData {
            private readonly List<Attribute> attributes;
            private readonly IPropertyAccessor accessor;

            public PropertyData(IEnumerable<Attribute> attributes, IPropertyAccessor accessor) {
                // Attributes are copied to a list once, when the entry is created.
                this.attributes = attributes.ToList();
                this.accessor = accessor;
            }

            public IPropertyAccessor Accessor {
                get { return accessor; }
            }

            public IEnumerable<Attribute> Attributes {
                get { return attributes; }
            }

            public object CachedValue { get; set; }
        }
        private sealed class DirectPropertyAccessor : IPropertyAccessor {
            private readonly object target;
            private readonly PropertyInfo propertyInfo;

            public DirectPropertyAccessor(object target, PropertyInfo propertyInfo) {
                this.target = target;
                this.propertyInfo = propertyInfo;
            }

            public object Value {
                get { return propertyInfo.GetValue(target, null); }
                set { propertyInfo.SetValue(target, value, null); }
            }

            public Type Type {
                get { return propertyInfo.PropertyType; }
            }
        }
        /// <summary>
        /// Never reassigns the property itself; it fetches the observable object anew on each
        /// access and reads or writes its Value.
        /// </summary>
        private sealed class ObservablePropertyAccessor<T> : IPropertyAccessor {
            private readonly object target;
            private readonly PropertyInfo propertyInfo;

            public object Value {
                get { return ObservableProperty.Value; }
                // A value not of type T, such as a loaded setting of another type, throws
                // InvalidCastException.
                set { ObservableProperty.Value = (T) value; }
            }

            public Type Type {
                // Reports the observable's own Type, which LoadSettings passes to the settings
                // store.
                get { return ObservableProperty.Type; }
            }

            public ObservablePropertyAccessor(object target, PropertyInfo propertyInfo) {
                this.target = target;
                this.propertyInfo = propertyInfo;
            }

            private IObservableProperty<T> ObservableProperty {
                get { return (IObservableProperty<T>) propertyInfo.GetValue(target, null); }
            }
        }
        private interface IPropertyAccessor {
            object Value { get; set; }
            Type Type { get; }
        }
    }
}
