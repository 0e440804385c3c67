// Stands in for Actipro WPF Studio's property grid data model (ActiproSoftware.Windows.Controls.PropertyGrid):
// property data accessors over objects, merged accessors for several selected objects, and the
// type-descriptor data factory that builds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
    public enum PropertyGridPropertyExpandability
    {
        None,
        SecondLevel,
        AnyLevel
    }
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid.Primitives
{
    using ActiproSoftware.Windows.Controls.PropertyGrid;

    /// <summary>One row of the property grid: a named, typed value on a target object.</summary>
    public interface IPropertyDataAccessor : INotifyPropertyChanged
    {
        object Target { get; }
        object Value { get; set; }
        string ValueName { get; }
        Type ValueType { get; }
        string Category { get; }
        string Description { get; }
        TypeConverter Converter { get; }
        bool IsReadOnly { get; }
        bool IsModified { get; }
        bool IsMergable { get; }
        bool IsLimitedToStandardValues { get; }
        IEnumerable StandardValues { get; }
        bool CanReset { get; }
        void Reset();
        void Refresh();
    }

    /// <summary>Base accessor: public members forward to the overridable *Internal members.</summary>
    public abstract class CachedPropertyDataAccessorBase : IPropertyDataAccessor
    {
        private bool _hasValue;
        private object _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual object Target { get { return null; } }

        public object Value
        {
            get
            {
                if (!_hasValue)
                {
                    _value = ValueInternal;
                    _hasValue = true;
                }
                return _value;
            }
            set
            {
                ValueInternal = value;
                Refresh();
            }
        }

        public string ValueName { get { return ValueNameInternal; } }
        public Type ValueType { get { return ValueTypeInternal; } }
        public string Category { get { return CategoryInternal; } }
        public string Description { get { return DescriptionInternal; } }
        public virtual TypeConverter Converter { get { return ValueType != null ? TypeDescriptor.GetConverter(ValueType) : null; } }
        public bool IsReadOnly { get { return IsReadOnlyInternal; } }
        public bool IsModified { get { return IsModifiedInternal; } }
        public bool IsMergable { get { return IsMergableInternal; } }
        public virtual bool IsLimitedToStandardValues { get { return IsLimitedToStandardValuesInternal; } }
        public IEnumerable StandardValues { get { return StandardValuesInternal; } }
        public virtual bool CanReset { get { return false; } }

        public virtual void Reset()
        {
        }

        /// <summary>Drops the cached value so that the next read asks the target again.</summary>
        public void Refresh()
        {
            _hasValue = false;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsModified"));
            }
        }

        /// <summary>Whether a change of this value must refresh the parent's rows.</summary>
        protected virtual bool ShouldNotifyParent { get { return false; } }
        protected abstract object ValueInternal { get; set; }
        protected abstract string ValueNameInternal { get; }
        protected abstract Type ValueTypeInternal { get; }
        protected virtual string CategoryInternal { get { return null; } }
        protected virtual string DescriptionInternal { get { return null; } }
        protected virtual bool IsReadOnlyInternal { get { return false; } }
        protected virtual bool IsModifiedInternal { get { return false; } }
        protected virtual bool IsMergableInternal { get { return true; } }
        protected virtual bool IsLimitedToStandardValuesInternal { get { return false; } }
        protected virtual IEnumerable StandardValuesInternal { get { return null; } }
    }

    /// <summary>Accessor for a property of an object, through its PropertyDescriptor.</summary>
    public class PropertyDescriptorDataAccessor : CachedPropertyDataAccessorBase
    {
        private object _target;
        private PropertyDescriptor _propertyDescriptor;

        public PropertyDescriptorDataAccessor(object target, PropertyDescriptor propertyDescriptor)
        {
            _target = target;
            _propertyDescriptor = propertyDescriptor;
        }

        public override object Target { get { return _target; } }
        public PropertyDescriptor PropertyDescriptor { get { return _propertyDescriptor; } }
        public override TypeConverter Converter { get { return _propertyDescriptor.Converter; } }
        public override bool CanReset { get { return _propertyDescriptor.CanResetValue(_target); } }

        public override void Reset()
        {
            _propertyDescriptor.ResetValue(_target);
            Refresh();
        }

        protected override object ValueInternal
        {
            get { return _propertyDescriptor.GetValue(_target); }
            set { _propertyDescriptor.SetValue(_target, value); }
        }

        protected override string ValueNameInternal { get { return _propertyDescriptor.DisplayName; } }
        protected override Type ValueTypeInternal { get { return _propertyDescriptor.PropertyType; } }
        protected override string CategoryInternal { get { return _propertyDescriptor.Category; } }
        protected override string DescriptionInternal { get { return _propertyDescriptor.Description; } }
        protected override bool IsReadOnlyInternal { get { return _propertyDescriptor.IsReadOnly; } }
        protected override bool IsModifiedInternal { get { return _propertyDescriptor.ShouldSerializeValue(_target); } }
    }

    /// <summary>
    /// One row for the same property on several objects: shows the common value (null when they
    /// differ) and sets all of them.
    /// </summary>
    public class MergedPropertyDataAccessor : CachedPropertyDataAccessorBase
    {
        private IPropertyDataAccessor _parent;
        private IList<IPropertyDataAccessor> _accessors;

        public MergedPropertyDataAccessor(IPropertyDataAccessor parent, IList<IPropertyDataAccessor> propertyDataAccessors)
        {
            _parent = parent;
            _accessors = propertyDataAccessors;
        }

        public IPropertyDataAccessor Parent { get { return _parent; } }
        public IList<IPropertyDataAccessor> PropertyDataAccessors { get { return _accessors; } }
        public override object Target { get { return _accessors.Select(a => a.Target).ToArray(); } }
        public override TypeConverter Converter { get { return _accessors[0].Converter; } }

        protected override object ValueInternal
        {
            get
            {
                object first = _accessors[0].Value;
                return _accessors.All(a => Equals(a.Value, first)) ? first : null;
            }
            set
            {
                foreach (var accessor in _accessors)
                    accessor.Value = value;
            }
        }

        protected override string ValueNameInternal { get { return _accessors[0].ValueName; } }
        protected override Type ValueTypeInternal { get { return _accessors[0].ValueType; } }
        protected override string CategoryInternal { get { return _accessors[0].Category; } }
        protected override string DescriptionInternal { get { return _accessors[0].Description; } }
        protected override bool IsReadOnlyInternal { get { return _accessors.Any(a => a.IsReadOnly); } }
        protected override bool IsModifiedInternal { get { return _accessors.Any(a => a.IsModified); } }
        protected override bool IsLimitedToStandardValuesInternal { get { return _accessors[0].IsLimitedToStandardValues; } }
        protected override IEnumerable StandardValuesInternal { get { return _accessors[0].StandardValues; } }
    }

    public class DataFactoryOptions
    {
        public DataFactoryOptions()
        {
            BrowsableAttributes = new Attribute[] { BrowsableAttribute.Yes };
            // This stub stores PropertyExpandability but never reads it, so no expandable
            // sub-property rows are built, unlike Actipro's factory, which uses this option to
            // expand nested properties.
            PropertyExpandability = PropertyGridPropertyExpandability.SecondLevel;
            AreInheritedPropertiesBrowsable = true;
        }

        public object ParentAccessor { get; set; }
        public Attribute[] BrowsableAttributes { get; set; }
        public PropertyGridPropertyExpandability PropertyExpandability { get; set; }
        public bool AreInheritedPropertiesBrowsable { get; set; }
    }

    /// <summary>
    /// Builds the rows for the selected objects from their type descriptors. With several objects,
    /// only mergable properties that all of them have are shown, each as one merged row.
    /// </summary>
    public class TypeDescriptorFactory
    {
        public IList<IPropertyDataAccessor> GetPropertyDataAccessors(IList<object> values, DataFactoryOptions options)
        {
            if (values == null || values.Count == 0)
                return new List<IPropertyDataAccessor>();
            if (values.Count == 1)
                return GetProperties(values[0], options);

            var perObject = values.Select(v => GetProperties(v, options)).ToList();
            var result = new List<IPropertyDataAccessor>();
            foreach (var first in perObject[0].Where(a => a.IsMergable))
            {
                var group = new List<IPropertyDataAccessor> { first };
                foreach (var list in perObject.Skip(1))
                {
                    var match = list.FirstOrDefault(a => a.IsMergable && a.ValueName == first.ValueName && a.ValueType == first.ValueType);
                    if (match == null)
                        break;
                    group.Add(match);
                }
                if (group.Count == perObject.Count)
                    result.Add(CreateMergedPropertyDataAccessor(options.ParentAccessor as IPropertyDataAccessor, group));
            }
            return result;
        }

        protected virtual IList<IPropertyDataAccessor> GetProperties(object value, DataFactoryOptions options)
        {
            var result = new List<IPropertyDataAccessor>();
            if (value == null)
                return result;

            var parent = options.ParentAccessor as IPropertyDataAccessor;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(value, options.BrowsableAttributes))
            {
                if (options.AreInheritedPropertiesBrowsable || descriptor.ComponentType == value.GetType())
                    result.Add(CreatePropertyDataAccessor(parent, value, descriptor));
            }
            return result;
        }

        protected virtual IPropertyDataAccessor CreatePropertyDataAccessor(IPropertyDataAccessor parent, object target, PropertyDescriptor propertyDescriptor)
        {
            return new PropertyDescriptorDataAccessor(target, propertyDescriptor);
        }

        protected virtual IPropertyDataAccessor CreateMergedPropertyDataAccessor(IPropertyDataAccessor parent, IList<IPropertyDataAccessor> propertyDataAccessors)
        {
            return new MergedPropertyDataAccessor(parent, propertyDataAccessors);
        }
    }
}
