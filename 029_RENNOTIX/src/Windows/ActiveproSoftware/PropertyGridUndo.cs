/*
 * Connects the Actipro property grid to the undo system. The factory builds the grid's property
 * list for a value and wraps every descriptor in an accessor that records each edit as a
 * ChangePropertyUndoOperation in the given UndoContext. Merged accessors for multiple selections
 * receive the same context.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.ActiveproSoftware
{
    public class UndoPropertyDataAccessor : PropertyDescriptorDataAccessor
    {
        public UndoPropertyDataAccessor(object target, PropertyDescriptor propDesc, UndoContext undoContext) :
            base(target, propDesc)
        {
            _undoContext = undoContext;
        }

        /// <summary>
        /// The operation is built before the write so it captures the old value. It is added after
        /// the write, so a write that throws leaves nothing recorded.
        /// </summary>
        protected override object ValueInternal
        {
            set
            {
                Undo.UndoOperationBase op = new ChangePropertyUndoOperation(this.Target, this.PropertyDescriptor.Name, ValueInternal, value);
                base.ValueInternal = value;
                _undoContext.AddOperation(op);
            }
        }

        private UndoContext _undoContext;
    }

    public class UndoPropertyDataFactory : TypeDescriptorFactory
    {
        //--------------------------------------------------------------
        public UndoPropertyDataFactory(UndoContext undoContext)
        {
            _undoContext = undoContext;
        }

        //--------------------------------------------------------------
        static private ExpandableObjectConverter _converter = new ExpandableObjectConverter();

        //--------------------------------------------------------------
        /// <summary>
        /// Returns a collection of property data accessors that should be present for the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="options">The data factory options.</param>
        /// <returns>A collection of property data accessors that should be present for the value.</returns>
        protected override IList<IPropertyDataAccessor> GetProperties(object value, DataFactoryOptions options)
        {
            // A null value yields an empty list, so nothing is shown below it.
            IList<IPropertyDataAccessor> result = new List<IPropertyDataAccessor>();
            if (value == null) return result;

            IPropertyDataAccessor parentAccessor = options.ParentAccessor as IPropertyDataAccessor;

            PropertyDescriptorCollection props = null;

            // Top-level values take their properties straight from TypeDescriptor. Nested values
            // go through a type converter chosen by the expandability option.
            if (parentAccessor == null)
            {
                // Root element
                props = TypeDescriptor.GetProperties(value, options.BrowsableAttributes);
            }
            else
            {
                // AttributeCollection's indexer yields the default attribute when none is
                // declared, so this only throws for values marked immutable.
                if (TypeDescriptor.GetAttributes(value)[typeof(ImmutableObjectAttribute)].Equals(ImmutableObjectAttribute.Yes))
                    throw new NotImplementedException("Immutable objects not supported!");

                // Sub-property element
                ITypeDescriptorContext context = parentAccessor as ITypeDescriptorContext;
                TypeConverter converter = parentAccessor.Converter;

                // Primitive values keep the parent accessor's converter. For other values, None
                // removes the converter so nothing expands. SecondLevel substitutes the shared
                // ExpandableObjectConverter when there is no converter or only the base
                // TypeConverter. AnyLevel substitutes it whenever the converter cannot list
                // properties.
                bool doConvert = (value.GetType().IsPrimitive == false);
                if (doConvert)
                {
                    switch (options.PropertyExpandability)
                    {
                        case PropertyGridPropertyExpandability.None:
                            converter = null;
                            break;
                        case PropertyGridPropertyExpandability.SecondLevel:
                            if (converter == null || (converter.GetType() == typeof(TypeConverter)))
                            {
                                converter = _converter;
                                break;
                            }
                            break;
                        case PropertyGridPropertyExpandability.AnyLevel:
                            if ((converter == null) || (!converter.GetPropertiesSupported(context)))
                                converter = _converter;
                            break;
                    }
                }

                // Get the properties
                if ((converter != null) && (converter.GetPropertiesSupported(context)))
                    props = converter.GetProperties(context, value, options.BrowsableAttributes);
            }

            if ((props == null) || (props.Count == 0))
                return result;

            // When inherited properties are hidden, only descriptors whose ComponentType is
            // exactly the value's runtime type pass. For a Derived value, a property reporting
            // Base as its component type is dropped.
            foreach (PropertyDescriptor descriptor in props)
            {
                // Should inherited properties be proportied, and this property is not inherited?
                if ((options.AreInheritedPropertiesBrowsable == true) || (descriptor.ComponentType == value.GetType()))
                    result.Add(new UndoPropertyDataAccessor(value, descriptor, _undoContext));
            }

            return result;
        }

        //--------------------------------------------------------------
        protected override IPropertyDataAccessor CreateMergedPropertyDataAccessor(IPropertyDataAccessor parent,
            IList<IPropertyDataAccessor> propertyDataAccessors)
        {
            return new UndoMergedPropertyDataAccessor(parent, propertyDataAccessors, _undoContext);
        }

        private UndoContext _undoContext;
    }
}
