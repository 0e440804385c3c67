/*
 * A PropertyGrid can show a PropertyBag as if its specs were real properties. Each time the grid
 * asks for properties, GetProperties builds one PropertySpecDescriptor per spec in Properties, so
 * specs added or removed show up on the next request. The descriptors hold no values. Their
 * GetValue and SetValue raise the bag's GetValue and SetValue events, and the handlers supply or
 * store the value through PropertySpecEventArgs. The other descriptor members defer to
 * TypeDescriptor's view of the class itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// An object for a PropertyGrid whose properties are listed at run time (Properties). The
	/// grid reads and writes their values through the GetValue and SetValue events.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		/// <summary>
		/// Descriptors are built in this order.
		/// </summary>
		private readonly Collection<PropertySpec> properties = new Collection<PropertySpec>();

		public Collection<PropertySpec> Properties
		{
			get { return properties; }
		}

		/// <summary>
		/// Any object the owner wants to keep with the bag.
		/// </summary>
		public object Tag { get; set; }

		public event PropertySpecEventHandler GetValue;

		public event PropertySpecEventHandler SetValue;

		/// <summary>
		/// Raises GetValue; the value is what the handlers leave in the event arguments.
		/// </summary>
		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
			// Copying the handler first means an unsubscribe between the null check and the call
			// cannot make the call fail.
			PropertySpecEventHandler handler = GetValue;
			if (handler != null)
				handler(this, e);
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
			PropertySpecEventHandler handler = SetValue;
			if (handler != null)
				handler(this, e);
		}

		#region ICustomTypeDescriptor

		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			// With noCustomTypeDescriptor set to true, TypeDescriptor reads the class's own
			// metadata instead of calling back into this descriptor. That call-back would recurse.
			return TypeDescriptor.GetAttributes(this, true);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			// No default property, so no property is preselected in the grid.
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			// The overload below does not filter by its attributes argument, so every spec is
			// listed either way.
			return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
		}

		/// <summary>
		/// One descriptor a spec, carrying its category, description, default value, editor,
		/// converter and extra attributes.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			var descriptors = new List<PropertyDescriptor>();
			foreach (PropertySpec spec in properties)
			{
				var attrs = new List<Attribute>();
				if (spec.Category != null)
					attrs.Add(new CategoryAttribute(spec.Category));
				if (spec.Description != null)
					attrs.Add(new DescriptionAttribute(spec.Description));
				if (spec.EditorTypeName != null)
					attrs.Add(new EditorAttribute(spec.EditorTypeName, typeof(UITypeEditor)));
				if (spec.ConverterTypeName != null)
					attrs.Add(new TypeConverterAttribute(spec.ConverterTypeName));
				// Extra attributes come last. For example, ReadOnlyAttribute.Yes here makes the
				// descriptor read-only.
				if (spec.Attributes != null)
					attrs.AddRange(spec.Attributes);
				descriptors.Add(new PropertySpecDescriptor(spec, this, attrs.ToArray()));
			}
			return new PropertyDescriptorCollection(descriptors.ToArray());
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			// Edits go to the bag itself, which passes them on through its events.
			return this;
		}

		#endregion

		private sealed class PropertySpecDescriptor : PropertyDescriptor
		{
			private readonly PropertySpec spec;
			private readonly PropertyBag bag;

			public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, Attribute[] attributes)
				: base(spec.Name, attributes)
			{
				this.spec = spec;
				this.bag = bag;
			}

			public override Type ComponentType
			{
				get { return spec.GetType(); }
			}

			public override bool IsReadOnly
			{
				// True only when the attribute list holds ReadOnly(true), for example from
				// spec.Attributes.
				get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
			}

			public override Type PropertyType
			{
				// TypeName holds the assembly-qualified name that PropertySpec stored.
				get { return Type.GetType(spec.TypeName); }
			}

			public override bool CanResetValue(object component)
			{
				// Reset is offered only when a default exists and the current value differs. With
				// a default of 5 and a handler returning 5, it returns false.
				return spec.DefaultValue != null && !spec.DefaultValue.Equals(GetValue(component));
			}

			public override object GetValue(object component)
			{
				// Value starts as null, so with no handler, or none that sets it, the property
				// reads as null.
				var e = new PropertySpecEventArgs(spec, null);
				bag.OnGetValue(e);
				return e.Value;
			}

			public override void ResetValue(object component)
			{
				// Reset goes through SetValue, so SetValue handlers see it like any edit.
				SetValue(component, spec.DefaultValue);
			}

			public override void SetValue(object component, object value)
			{
				bag.OnSetValue(new PropertySpecEventArgs(spec, value));
			}

			public override bool ShouldSerializeValue(object component)
			{
				object value = GetValue(component);
				// With default null, it serializes any non-null value. With default 0, a value of
				// 3 gives true and a value of 0 gives false.
				return spec.DefaultValue == null ? value != null : !spec.DefaultValue.Equals(value);
			}
		}
	}
}
