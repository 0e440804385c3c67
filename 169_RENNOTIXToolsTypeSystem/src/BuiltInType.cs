/*
 * Describes a built-in type by a type-name string that is resolved to a CLR type through
 * TypeManager on each CLRType access. Parsing, formatting, default values and validity checks all
 * work on that CLR type, using its type converter and the neutral culture. The type components are
 * the ResourceIDs that SerializedValueConverter reads to describe generic built-ins.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TypeSystem {
	/// <summary>
	/// A default G2 type - it can either be a base type offered by the serializer
	/// or a runtime type generated from given typename and type components.
	/// </summary>
	[G2TypeAttribute("ZBuiltinType")]
	[Serializable]
	public class BuiltinType : DynamicType {
		private string typeName;
		/// <summary>
		/// Initialized empty, so the constructors that take no components leave an empty list
		/// rather than null.
		/// </summary>
		private List<ResourceID> typeComponents = new List<ResourceID>();

		public BuiltinType(string name, string typeName)
			: base(name) {
			this.typeName = typeName;
			G2Debug.Assert(typeName != "SerializedValue");
			G2Debug.Assert(TypeManager.Instance.GetTypeFromName(typeName) != typeof(SerializedValue));
		}

		public BuiltinType(string name, string typeName, IList<ResourceID> typeComponents)
			: base(name) {
			this.typeName = typeName;
			// Copies the given list, so later changes to the caller's list do not affect this
			// type.
			this.typeComponents = new List<ResourceID>(typeComponents);
			G2Debug.Assert(typeName != "SerializedValue");
			G2Debug.Assert(TypeManager.Instance.GetTypeFromName(typeName) != typeof(SerializedValue));
		}

		/// <summary>
		/// for internal XML deserialization use only!!
		/// </summary>
		public BuiltinType() {
		}

		public string TypeName {
			get { return typeName; }
		}

		public override Type CLRType {
			get {
				G2Debug.Assert(typeName != "SerializedValue");
				return TypeManager.Instance.GetTypeFromName(typeName);
			}
		}

		public override object DefaultValue {
			get { return TypeHelper.GetDefaultValue(CLRType); }
		}

		/// <summary>
		/// Requires an exact type match. A null value, an instance of a subclass, or a boxed int
		/// checked against a long type are all rejected.
		/// </summary>
		public override bool IsValueValid(object o) {
			return o != null && o.GetType() == CLRType;
		}

		/// <summary>
		/// Converter failures marked NotSupportedException are wrapped with a message. For number
		/// converters, a FormatException carried as the inner exception is wrapped with that inner
		/// exception as the cause. Any other exception is rethrown unchanged.
		/// </summary>
		public override object FromString(String str) {
			try {
				return TypeConverters.GetTypeConverter(CLRType).ConvertFrom(null, Culture.NeutralCulture, str);
			}
			catch (NotSupportedException e) {
				throw new ApplicationException(string.Format("Failed to convert string value '{0}' to type '{1}'.", str, CLRType), e);
			}
			catch (Exception e) {
				if ((TypeConverters.GetTypeConverter(CLRType) as System.ComponentModel.BaseNumberConverter != null) && (e.InnerException != null) && (e.InnerException as FormatException != null)) {
					throw new ApplicationException(string.Format("Failed to convert string value '{0}' to type '{1}'.", str, CLRType), e.InnerException);
				} else {
					throw;
				}
			}
		}

		public override String ObjectToString(Object o) {
			try {
				return (string)TypeConverters.GetTypeConverter(CLRType).ConvertTo(null, Culture.NeutralCulture, o, typeof(string));
			}
			catch (NotSupportedException) {
				// A null value that the converter cannot format gets its own message, since
				// o.GetType() cannot be called on it.
				if (o == null) throw new ApplicationException(string.Format("Failed to convert null to string."));
				throw new ApplicationException(string.Format("Failed to convert value of type '{0}' to string.", o.GetType().Name));
			}
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<ResourceID> TypeComponents {
			get { return typeComponents; }
		}
	}
}
