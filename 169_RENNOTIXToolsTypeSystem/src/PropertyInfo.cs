using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Resource;

using Debug = System.Diagnostics.Debug;

namespace RENNOTIX.Tools.TypeSystem
{
	/// Representation of property information in a single Entity.
	/// Properties are never serialized with an Entity.
	[Serializable]
	[DebuggerDisplay ("{Name} {DataTypeID}")]
	[G2Type ("SEntityPropertyDescriptor")]
	public class PropertyInfo
	{
		/// The property name. Must be unique within an entity.
		[G2Name ("sName")]
		private readonly string name;

		/// The resource id of the data type of this property.
		/// The type of this object is the type of any values of this property.
		[G2Name ("type")]
		private readonly ResourceID type;

		/// Attributes, the precise values that are known are documented in PropertyGridEditorHints.cs.
		[G2Name ("attributes")]
		private readonly Dictionary<string, string> attributes;

		/// Default constructor creates an empty property info.
		public PropertyInfo () {
			// Fields are readonly, so an empty info still gets a non-null attribute dictionary.
			// GetAttribute relies on this.
			name = "";
			type = new ResourceID ();
			attributes = new Dictionary<string, string> ();
		}

		/// Constructor that copies a read-only attribute dictionary.
		public PropertyInfo (
			string name, 
			ResourceID type,
			ReadOnlyDictionary<string, string> attributes
			) : this (name, type, new Dictionary<string, string> (attributes)) {
		}

		/// Constructor, null name and type are replaced by empty values.
		/// The attribute dictionary is kept, not copied.
		public PropertyInfo (
			string name, 
			ResourceID type,
			Dictionary<string, string> attributes
			)
		{
			// A null dictionary trips only the debug assert. The attribute getters then fall back
			// to null or false.
			G2Debug.Assert (attributes != null);
			this.name = name != null ? name : "";
			this.type = type != null ? type : new ResourceID ();
			this.attributes = attributes;
		}
		
		/// Deserialize property information from a typeinfo in a pcentitytype file.
		/// Typically not called directly, the Type loading uses this to load a type.
		/// May throw an exception if the file is incorrectly serialized.
		public static PropertyInfo Deserialize(Stream stream)
		{
			var name = SerializationHelper.DeserializeString (stream);

			ResourceID type = SerializationHelper.DeserializeResourceID (stream);

			var attributes = new Dictionary<string, string> ();
			// Each entry is stored as a key string followed by a value string, matching Serialize.
			SerializationHelper.DeserializeIntoCollection (
				stream,
				attributes,
				dummy => {
					var key = SerializationHelper.DeserializeString (stream);
					var value = SerializationHelper.DeserializeString (stream);
					return new KeyValuePair<string, string> (key, value);
				});

			// If this is an enum, use the enum type as the data type.
			{
				string value;
				// An ENUM attribute overrides the serialized type. A round trip therefore writes
				// back the enum type, not the original one.
				if (attributes.TryGetValue ("ENUM", out value))
				{
					type = new ResourceID (value);
				}
			}

			return new PropertyInfo(name, type, attributes);
		}

		/// Serializes a PropertyInfo as a resource.
		public static void Serialize (
			Stream stream,
			PropertyInfo propertyInfo
		) {
			SerializationHelper.SerializeString (stream, propertyInfo.name);
			SerializationHelper.SerializeResourceID (stream, propertyInfo.type);
			// Each pair is written as key then value, the layout Deserialize reads.
			SerializationHelper.SerializeCollection (stream, propertyInfo.attributes, (dummy, kvp) => {
				SerializationHelper.SerializeString (stream, kvp.Key);
				SerializationHelper.SerializeString (stream, kvp.Value);
			});
		}

		/// Returns a property that matches its name in the supplied list.
		/// Returns true/false depending on if we could find the property.
		public static bool TryGetValue (
			IList<PropertyInfo> properties,
			string name,
			out PropertyInfo property
		) {
			foreach (PropertyInfo prop in properties)
			{
				if (prop.Name == name)
				{
					property = prop;
					return true;
				}
			}

			// On a miss, the out value is an empty info rather than null.
			property = new PropertyInfo ();
			return false;
		}

		/// Gets the value of an attribute. If the attribute doesn't exist returns null.
		/// Attributes are only stored as strings in a property.
		public string GetAttribute (string name)
		{
			string ret = null;
			if (attributes == null)
			{
				// This is an invalid property info, the generator is buggy. Should not happen.
				return null;
			}
			attributes.TryGetValue (name, out ret);
			return ret;
		}

		/// Gets the value of an attribute. If the attribute doesn't exist it returns false.
		public bool GetAttributeAsBool (string name)
		{
			if (attributes == null)
			{
				// This is an invalid property info, the generator is buggy. Should not happen.
				return false;
			}
			
			// It's ok to ignore the return value here, if we didn't get the attribute value is null.
			string value;
			// A missing key leaves value null, which reads as false below.
			attributes.TryGetValue (name, out value);

			// Any value other than "False" or "false" counts as true.
			return (
				value != null &&
				value != "False" &&
				value != "false"
				);
		}

		/// Name of property, unique per Entity.
		public String Name
		{
			get { return name; }
		}

		/// Data type ID of the type.
		public ResourceID DataTypeID
		{
			get { return type; }
		}

		/// Returns the property's "displayname", if no displayname exists the Name is returned.
		public String DisplayName
		{
			get
			{
				string dispName = GetAttribute ("DISPLAYNAME");
				if (string.IsNullOrEmpty (dispName))
				{
					return Name;
				}
				return dispName;
			}
		}
		
		/// Returns the default value of the property as a string.
		/// This string must be interpreted according to the property's type.
		/// It is empty if no default value is supplied for the property,
		/// in which case the type can supply a "native" default value.
		public String DefaultValueAsString
		{
			// Missing INIT yields "", which GetDefaultValue treats as "use the type's native
			// default".
			get { return GetAttribute ("INIT") ?? ""; }
		}

		/// Returns the property's help text, or the empty string if the
		/// property doesn't have one.
		public String HelpText
		{
			get { return GetAttribute ("HELPTEXT") ?? ""; }
		}

		/// Returns the property's category, or the empty string if the
		/// property doesn't have one.
		public String Category
		{
			get { return GetAttribute ("CATEGORY") ?? ""; }
		}

		/// Returns true if the property should be hidden in the editor.
		public bool IsEditorHidden
		{
			get { return GetAttributeAsBool ("HIDDEN"); }
		}

		/// Returns true if the property should be included in streams for
		/// streamable entitys.
		public bool IsStreamableInclude
		{
			get { return GetAttributeAsBool ("STREAMABLE_INCLUDE"); }
		}

		/// True if the property is readable.
		public bool IsReadable
		{
			get { return GetAttributeAsBool ("READABLE"); }
		}

		/// True if the property is writeable. I.e. not readonly.
		public bool IsWriteable
		{
			// Inverted: a property is writeable unless READONLY is set to something other than
			// "False" or "false".
			get { return !GetAttributeAsBool ("READONLY"); }
		}

		/// True if the property is init time, else false.
		public bool IsInitTime
		{
			get { return GetAttributeAsBool ("INITTIME"); }
		}

		/// True if the property can be edited at run time / sim time.
		public bool IsRunTimeEditable
		{
			get { return GetAttributeAsBool ("RTEDITABLE"); }
		}

		/// True if the property is const after entity start.
		public bool IsConstAfterStart
		{
			get { return GetAttributeAsBool ("CONSTAFTERSTART"); }
		}

		/// <summary>
		/// True if either RTEDITABLE or CONSTAFTERSTART counts as set.
		/// </summary>
		public bool IsRunTimeEditableOrConstAfterStart
		{
			get
			{
				return (
					GetAttributeAsBool ("RTEDITABLE") ||
					GetAttributeAsBool ("CONSTAFTERSTART")
					);
			}
		}
		
		/// True if the property can only be edited at design time.
		public bool IsDesignOnly
		{
			get { return GetAttributeAsBool ("DESIGNONLY"); }
		}

		/// <summary>
		/// Raw constraint text, or "" when absent. ParsedConstraintText parses it.
		/// </summary>
		public String ConstraintText
		{
			get { return GetAttribute ("CONSTRAINT") ?? ""; }
		}

		public String ReferenceConstraint
		{
			get
			{
				// Missing or empty CONTRACT falls back to "Entity".
				string ret = GetAttribute ("CONTRACT");
				if (!string.IsNullOrEmpty (ret))
				{
					return ret;
				}
				return "Entity";
			}
		}

		/// True if the property is required.
		public bool Required
		{
			get { return GetAttributeAsBool ("REQUIRED"); }
		}

		public Dictionary<string, string> ParsedConstraintText
		{
			// Reparsed on every access. When a key repeats, its last occurrence is kept.
			get { return MultiMapUtil.KeepLastOccurence (ConstraintTextParser.Parse (ConstraintText)); }
		}

		public string CppInterfaceConstraints
		{
			get
			{
				string constraint;
				// Goes through ParsedConstraintText, so each call parses the constraint text
				// again.
				if (ParsedConstraintText.TryGetValue ("CppInterface", out constraint))
				{
					return constraint;
				}
				return "";
			}
		}

		public bool Streamable
		{
			get { return GetAttributeAsBool ("STREAMABLE"); }
		}

		public bool MediaStreamable
		{
			get { return GetAttributeAsBool ("MEDIASTREAMABLE"); }
		}

		public bool WeakReference
		{
			get { return GetAttributeAsBool ("WEAKREFERENCE"); }
		}

		/// Returns all attributes as a dictionary. This may be empty but not null.
		public ReadOnlyDictionary<string, string> Attributes
		{
			get
			{
				// Callers get a read-only view and cannot add or remove attributes through it.
				return new ReadOnlyDictionary<string, string> (attributes);
			}
		}


		/// Returns the default value of the property, for the specified delegate which
		/// produces a type of a particular ResourceID.
		public object GetDefaultValue (DynamicType.TypeGetter getType)
		{
			// If there's no data type we clearly can't retrieve a value.
			if (this.DataTypeID == null || this.DataTypeID.IsEmpty)
			{
				// Without a data type there is nothing to parse INIT against.
				return null;
			}
			
			// Try to retrieve the type, bail if we fail.
			var datatype = getType (this.DataTypeID);
			if (datatype == null)
			{
				// The type getter may fail to resolve the id. Null is returned in that case rather
				// than an exception.
				return null;
			}

			return GetDefaultValue (datatype);
		}

		public object GetDefaultValue (DynamicType propertyType)
		{
			// If no value is specified, use the "native" default value.
			if (string.IsNullOrEmpty (this.DefaultValueAsString))
			{
				return propertyType.DefaultValue;
			}
			try
			{
                // Only a FormatException falls back to the native default. Other exceptions from
                // FromString propagate.
                return propertyType.FromString(this.DefaultValueAsString);
            }
            catch (FormatException)
            {                
                return propertyType.DefaultValue;
            }
		}

		public bool IsDefaultValue (object value, DynamicType.TypeGetter getType)
		{
			// Compares against the resolved default using the property's data type, so serialized
			// values are deserialized first.
			return PropertyValueUtil.PropertyValueEquals (value, this.GetDefaultValue (getType), this.DataTypeID, getType);
		}
	}
}
